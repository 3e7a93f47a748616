/*
 * Drives the in-match boxing HUD: energy bars, stats, item slots, score panels, the round timer
 * and the named flyer overlays, reading fighter state from the simulation. Start indexes the flyer
 * children by name and hides them, and InitBattle fills the per-fighter widgets. RoundStart,
 * RoundEnd, Knockout and MatchEnd switch visibility and start coroutines that show flyers and then
 * call sim.OnFlyerOut. The arrays energybar, items, statsbar and scoreInfo are parallel and use
 * the same fighter index passed to sim.Logic.GetFighter. HUDCountdown shows the referee's
 * knockdown count on the knockdown flyer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class HUDController : MonoBehaviour
{
    //progress bar
    public GameObject[] energybar;

    //player stats
    public GameObject[] statsbar;
    
    //player items
    public GameObject[] items;
    
    //score
    public GameObject[] scoreInfo;
    
    //skip button
    public GameObject skipBtn;

    //timer
    public UILabel roundTimer;

    //round detail
    public UILabel roundDetail;
    
    //flyers container
    public GameObject flyersGroup;
    
    //recovery window
    public HUDRecovery recoveryHUD;

    //activate the strategy bar
    public GameObject strategyBar;
    
    public HUDBoxerEvents events;

    public BoxingSimulation sim;

    public UIPanel bloodSplats;
    
    
    //flyers
    private Dictionary<string, GameObject> flyers;
    
    /// <summary>
    /// Last whole second written to roundTimer. It is set to -1 at battle and round start so that
    /// the first Update afterwards writes the label.
    /// </summary>
    private int lastTime;
    /// <summary>
    /// True between RoundStart and RoundEnd. It gates the timer and round detail in ShowHUD and the
    /// timer refresh in Update.
    /// </summary>
    private bool roundStarted;
    /// <summary>
    /// Set by ShowHUD. Update refreshes bars and scores only while this is true.
    /// </summary>
    private bool hudIsVisible;

   
    /// <summary>
    /// Flyers are looked up by child name, such as "round", "result", "knockdown" and "knockout".
    /// Every child of flyersGroup therefore needs a distinct name, or Dictionary.Add throws. Each
    /// flyer starts hidden.
    /// </summary>
    void Start()
    {
        flyers = new Dictionary<string, GameObject>();

        foreach(Transform t in flyersGroup.transform)
        {
            flyers.Add(t.name, t.gameObject);
            t.gameObject.SetActive(false);
        }

        // Clicks on the skip button reach OnSkipPressed through a UIEventListener added here.
        skipBtn.AddComponent<UIEventListener>().onClick = OnSkipPressed;

        recoveryHUD.Hide();
    }

    /// <summary>
    /// Toggles every HUD group together and records the visibility for Update. disableSkip only
    /// matters when hiding: the skip button is hidden only for enable=false with disableSkip=true,
    /// and otherwise it is turned on. So hiding for the intro keeps skip available.
    /// </summary>
    public void ShowHUD(bool enable, bool disableSkip = false)
    {
        //timer and detail round are shown only while a round is running
        roundTimer.gameObject.SetActive(enable && roundStarted);
        roundDetail.gameObject.SetActive(enable && roundStarted);

        foreach (var item in items)
        {
            item.SetActive(enable);
        }

        foreach (GameObject stat in statsbar)
        {
            stat.SetActive(enable);
        }

        foreach (GameObject bar in energybar)
        {
            bar.SetActive(enable);
        }

        foreach (GameObject score in scoreInfo)
        {
            score.SetActive(enable);
        }

        events.gameObject.SetActive(enable);
        flyersGroup.SetActive(enable);
        // The strategy bar also needs non-betting, interactive mode; see ActivateStrategyBar.
        ActivateStrategyBar(enable);

        //disable skip button
        if (!enable && disableSkip)
            skipBtn.SetActive(false);
        else
            skipBtn.SetActive(true);

        hudIsVisible = enable;
    }


    /// <summary>
    /// Resets timer tracking and fills each fighter's name, items, energy bar, stats, portrait and
    /// score from the simulation. items, statsbar and scoreInfo are indexed with the same i as
    /// energybar, so they need at least as many entries.
    /// </summary>
    public void InitBattle()
    {
        lastTime = -1;
        roundStarted = false;
        //initialize custom bars
        for(int i=0; i<energybar.Length; i++)
        {
            FillBoxerName(energybar[i], sim.Logic.GetFighter(i));
            FillPlayerItems(items[i], sim.Logic.GetFighter(i).Items);
            // SetValue gives the bar its starting value. RoundStart and Update later call
            // UpdateValue.
            SetBoxerEnergyAndKo(energybar[i], sim.GetFighterController(i));
            statsbar[i].GetComponent<HUDStats>().RefreshData(sim.Logic.GetFighter(i));
            energybar[i].GetComponentInChildren<SnapTexture>().SetBoxer(sim.Logic.GetFighter(i).Model);
            scoreInfo[i].GetComponent<HUDScore>().Reset();
            
        }
    }

    /// <summary>
    /// Hides the HUD but keeps the skip button visible (disableSkip is false) with the skip icon,
    /// so the intro can be skipped.
    /// </summary>
    public void StartIntro()
    {
        ShowHUD(false, false);
        UITools.ChangeSprite(skipBtn, "skip_icon");
    }  

    public void FlashStat(string stat, int index)
    {
        statsbar[index].GetComponent<HUDStats>().FlashStat(stat);
    }

    public HUDStrategyBar GetStrategyBar()
    {
        return strategyBar.GetComponentInChildren<HUDStrategyBar>();
    }

    public void ActivateStrategyBar(bool activate)
    {
        // Shown only when requested, the match is interactive and betting mode is off. For
        // example, in betting mode the bar stays hidden even at RoundStart.
        strategyBar.SetActive(activate && !sim.Logic.bettingMode && sim.Logic.interactiveSim);
    }

    #region Row 1 widgets

    private void FillBoxerName(GameObject bar, Fighter player)
    {
        UITools.SetCharacterName1Row(bar.transform, "txt_name", player.Name, player.Alias);
        // img_focus is shown only on the bar of the fighter whose index is 0.
        UITools.SetActive(bar, "img_focus", player.index == 0);
    }
    #endregion
    
    #region Row 2 widgets
    private void SetBoxerEnergyAndKo(GameObject bar, FighterController boxer)
    {
        bar.transform.FindChild("boxer_ko").GetComponent<HUDEnergyBar>().SetValue(boxer.hp, boxer.hpPercent);
    }

    private void UpdateBoxerEnergyAndKo(GameObject bar, FighterController boxer)
    {
        bar.transform.FindChild("boxer_ko").GetComponent<HUDEnergyBar>().UpdateValue(boxer.hp, boxer.hpPercent);
    }

    #endregion


    #region Item widgets

    //fill the items slot according to player gear loadout
    private void FillPlayerItems(GameObject fighterItems, List<string> items)
    {
        // Each loadout id fills the next slot child in order, so the loadout must not hold more
        // items than fighterItems has children.
        ShopCatalog shopDB = Singleton<GameDatabase>.Instance.ShopDB;
        int itemCount = 0;
        foreach (string item in items)
        {
            ShopProductProxy product = shopDB.GetProductById(item);
            ShopItem itemInfo = product.Details;
            Transform slot = fighterItems.transform.GetChild(itemCount);
            slot.GetComponent<ChallengeEquipIcon>().SetItem(itemInfo);
            slot.gameObject.SetActive(true);
            itemCount++;
        }

        // Slots past the loadout size are hidden, e.g. 2 items in 4 slots hides slots 2 and 3;
        // filled slots are turned back on above.
        for (int i = items.Count; i < fighterItems.transform.childCount; i++)
        {
            fighterItems.transform.GetChild(i).gameObject.SetActive(false);
        }
    }
    #endregion

        #region Visual Effects

    /// <summary>
    /// UseItemCoro plays the slot icon's use effect and hides the slot 0.9 s later.
    /// </summary>
    public void UseItem(int fighter, int slot)
    {
        StartCoroutine(UseItemCoro(fighter, slot));
    }
    #endregion



    #region Challenge widgets

    public void ShowSplats()
    {
        // Restarts the splat fade from full opacity: alpha goes to 1 and the TweenAlpha is reset
        // before playing forward.
        bloodSplats.alpha = 1;
        TweenAlpha tw = bloodSplats.GetComponent<TweenAlpha>();
        tw.Reset();
        tw.Play(true);
    }

    #endregion

     /// <summary>
     /// Sets the round label, zeroes the timer and starts the ShowRoundStart flyer sequence.
     /// Setting lastTime to -1 and roundStarted to true lets Update begin writing the countdown.
     /// Energy bars are pushed at once instead of waiting for Update.
     /// </summary>
     public void RoundStart(int roundNum)
    {
        UITools.SetLocalizedFormattedText(roundDetail.gameObject, "TXT_round_num", roundNum);
        UITools.SetLabelValue(roundTimer, 0);
        StartCoroutine(ShowRoundStart(roundNum));
        lastTime = -1;
        roundStarted = true;
        ActivateStrategyBar(true);
        for (int i = 0; i < energybar.Length; i++)
        {            
            UpdateBoxerEnergyAndKo(energybar[i], sim.GetFighterController(i));
        }
    }

    /// <summary>
    /// Hides the round widgets and the knockdown flyer, pushes scores and rounds won for both
    /// fighters, then announces the winner. The winner comes from roundResults[roundNum - 1], so
    /// roundNum is 1-based: round 1 reads entry 0.
    /// </summary>
    public void RoundEnd(int roundNum)
    {
        roundTimer.gameObject.SetActive(false);
        roundDetail.gameObject.SetActive(false);
        flyers["knockdown"].SetActive(false);
        roundStarted = false;
        ActivateStrategyBar(false);
        for (int i = 0; i < 2; i++)
        {
            HUDScore score = scoreInfo[i].GetComponent<HUDScore>();
            score.UpdateScore(sim.Logic.GetFighter(i).score);
            score.UpdateRounds(sim.Logic.GetFighter(i).numRoundWon);
        }

        StartCoroutine(AnnounceRoundWinner(roundNum, sim.Results.roundResults[roundNum - 1].winner));
    }

    /// <summary>
    /// Shows the knockdown flyer and resets its HUDCountdown so the referee's count is redrawn from
    /// empty.
    /// </summary>
    public void StartKnockoutCount()
    {
        GameObject koFlyer = flyers["knockdown"];
        koFlyer.SetActive(true);

        HUDCountdown countdown = koFlyer.GetComponent<HUDCountdown>();
        countdown.Init();
    }

    /// <summary>
    /// Hides the knockdown count and the timer. ShowKnockout is started by a name string, so that
    /// string must match the coroutine's method name.
    /// </summary>
    public void Knockout()
    {
        GameObject koFlyer = flyers["knockdown"];
        koFlyer.SetActive(false);

        roundTimer.gameObject.SetActive(false);
        StartCoroutine("ShowKnockout");
    }


    public void KnockoutRecovery()
    {
        // Recovering from a knockdown only hides the count flyer.
        GameObject koFlyer = flyers["knockdown"];
        koFlyer.SetActive(false);
    }

    /// <summary>
    /// Shows the HUD and sets the skip button to a skip icon in betting mode or a pause icon
    /// otherwise, then zeroes both score panels.
    /// </summary>
    public void MatchStart()
    {
        ShowHUD(true);

        if (sim.Logic.bettingMode)
        {
            UITools.ChangeSprite(skipBtn, "skip_icon");
        }
        else
        {
            UITools.ChangeSprite(skipBtn, "pause_icon");
        }

        for (int i = 0; i < 2; i++)
        {
            HUDScore score = scoreInfo[i].GetComponent<HUDScore>();
            score.UpdateScore(0);
            score.UpdateRounds(0);
        }

        
    }

    /// <summary>
    /// Hides the HUD, including the skip button, and disables this component so Update stops
    /// refreshing. AnnounceMatchWinner still runs, because disabling a MonoBehaviour does not stop
    /// its coroutines.
    /// </summary>
    public void MatchEnd()
    {
        ShowHUD(false, true);
        enabled = false;
        StartCoroutine(AnnounceMatchWinner(sim.Results.winner));
    }

    #region Critical KO widget

    /// <summary>
    /// Hides the round flyer and the strategy bar before showing the recovery panel for the offered
    /// KO item.
    /// </summary>
    public void ShowRecoveryGUI(ShopItem koItem, bool sponsored)
    {
        GameObject roundFlyer = flyers["round"];
        roundFlyer.SetActive(false);
        ActivateStrategyBar(false);
        //show ko recovery GUI
        recoveryHUD.Show(koItem, sponsored);
    }

    public void HideRecoveryGUI()
    {
        // Re-requests the strategy bar, which still passes through the mode checks in
        // ActivateStrategyBar.
        ActivateStrategyBar(true);
        recoveryHUD.Hide();
        
    }

    #endregion

    #region button Callbacks
    /// <summary>
    /// Does nothing without a simulation or when skipping is not allowed. When confirmation is
    /// needed, a dialog is shown whose answers reach OnSkipMatchConfirm or OnSkipCancel by method
    /// name on this GameObject. The simulation is then paused if running, or resumed if already
    /// paused. Without confirmation the match is skipped at once.
    /// </summary>
    private void OnSkipPressed(GameObject btn)
    {
        if (sim == null) return;

        if (sim.canSkipMatch)
        {
            if (sim.needConfirmToSkip)
            {
                if (UIManager.Instance != null)
                {
                    UIManager.ShowDialogMessage(TextManager.GetText("HUD_skip_match_confirm"), gameObject, "OnSkipMatchConfirm", "OnSkipCancel");
                    CombatAnalytics.OnPause(sim.simConfig.mode);
                }

                if (!sim.simPaused)
                {
                sim.Pause();
            }
            else
            {
                    sim.Resume();
                }
            }
            else
            {
                sim.SkipSim();
            }
        }
    }

    private void OnSkipCancel(GameObject go)
    {
        sim.Resume();
    }

    /// <summary>
    /// The simulation is resumed first because the skip press paused it.
    /// </summary>
    private void OnSkipMatchConfirm(GameObject go)
    {
        sim.Resume();
        sim.SkipSim();
    }

    #endregion

    /// <summary>
    /// Runs only while the HUD is visible. It redraws the timer when the floored countdown reaches
    /// a new second, clamping negatives to 0 (e.g. -0.4 floors to -1 and shows 0). It also pushes
    /// energy and scores every frame; HUDScore.UpdateScore skips unchanged values.
    /// </summary>
    void Update()
    {
        if (hudIsVisible)
        {
            if (roundStarted && roundTimer.gameObject.activeSelf)
            {
                int seconds = Mathf.FloorToInt(sim.simCountdown);
                if (seconds != lastTime)
                {
                    lastTime = seconds;
                    if (seconds < 0) seconds = 0;
                    roundTimer.text = seconds.ToString();
                }
            }

            for (int i = 0; i < energybar.Length; i++)
            {
                UpdateBoxerEnergyAndKo(energybar[i], sim.GetFighterController(i));
            }
            
            for (int i=0; i < scoreInfo.Length; i++)
            {
                HUDScore score = scoreInfo[i].GetComponent<HUDScore>();
                score.UpdateScore(sim.Logic.GetFighter(i).score);
            }
        }
        
    }

     #region Callbacks

    /// <summary>
    /// Waits 0.25 s, then shows the result flyer with the winner's name for 1.5 s. It then hides
    /// the flyer and calls sim.OnFlyerOut.
    /// </summary>
    IEnumerator AnnounceRoundWinner(int roundNum, int winner)
    {
        yield return new WaitForSeconds(0.25f);
        GameObject resultFlyer = flyers["result"];
        resultFlyer.SetActive(true);
        UITools.SetLocalizedFormattedText(resultFlyer.transform, "txt_event", "HUD_end_round", sim.Logic.GetFighter(winner).Name);
        yield return new WaitForSeconds(1.5f);
        resultFlyer.SetActive(false);
        sim.OnFlyerOut();
    }

    /// <summary>
    /// Uses the same timing as AnnounceRoundWinner. The text and the referee call depend on whether
    /// winner equals MatchWinner.Player.
    /// </summary>
    IEnumerator AnnounceMatchWinner(int winner)
    {
        yield return new WaitForSeconds(0.25f);
        GameObject resultFlyer = flyers["result"];
        resultFlyer.SetActive(true);
        if (winner == MatchWinner.Player)
        {
            UITools.SetLocalizedText(resultFlyer, "txt_event", "TXT_win");
            sim.referee.YouWin();
        }
        else
        {
            UITools.SetLocalizedText(resultFlyer, "txt_event", "TXT_lose");
            sim.referee.YouLose();
        }
        yield return new WaitForSeconds(1.5f);
        resultFlyer.SetActive(false);
        sim.OnFlyerOut();
    }

    /// <summary>
    /// After 0.5 s, shows the round flyer with the end-of-round text and the round number, and
    /// leaves it visible.
    /// </summary>
    IEnumerator ShowRoundEnd(int roundNum, bool matchEnd)
    {
        yield return new WaitForSeconds(0.5f);        
        GameObject roundFlyer = flyers["round"];
        roundFlyer.SetActive(true);
        UITools.SetLocalizedText(roundFlyer, "txt_event", "HUD_end_round");
        UITools.SetLabelValue(roundFlyer, "txt_detail", roundNum);
    }

    /// <summary>
    /// Shows the start flyer and the timer, then cues the referee: RoundStart after 0.5 s and
    /// RoundNo after another 1 s. After 1 s more it hides the flyer and calls sim.OnFlyerOut, 2.5 s
    /// in total.
    /// </summary>
    IEnumerator ShowRoundStart(int roundNo)
    {
        GameObject roundFlyer = flyers["round"];
        roundFlyer.SetActive(true);
        UITools.SetLocalizedText(roundFlyer, "txt_event", "HUD_start_round");
        UITools.SetLabelValue(roundFlyer, "txt_detail", roundNo);
        roundTimer.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.5f);        
        sim.referee.RoundStart();
        yield return new WaitForSeconds(1f);
        sim.referee.RoundNo(roundNo);
        yield return new WaitForSeconds(1f);
        roundFlyer.SetActive(false);
        sim.OnFlyerOut();
    }

    /// <summary>
    /// Shows the knockout flyer 0.25 s after Knockout, together with the referee's KO call, and
    /// leaves it up.
    /// </summary>
    IEnumerator ShowKnockout()
    {
        yield return new WaitForSeconds(0.25f);
        GameObject koFlyer = flyers["knockout"];
        koFlyer.SetActive(true);
        UITools.SetLocalizedText(koFlyer, "txt_event", "HUD_knockout");
        sim.referee.KO();
    }


    /// <summary>
    /// slot is the child index that FillPlayerItems filled for this fighter's loadout.
    /// </summary>
    IEnumerator UseItemCoro(int fighter, int slot)
    {
        Transform item = items[fighter].transform.GetChild(slot);
        item.GetComponent<ChallengeEquipIcon>().UsetItem();
        yield return new WaitForSeconds(0.9f);
        item.gameObject.SetActive(false);
    }

     #endregion

}

/// <summary>
/// Writes the referee's KO count, floored, to its label whenever the whole number changes. Init
/// clears the label and sets the previous count to 0, so a count of 0 is not drawn; the label first
/// shows 1.
/// </summary>
public class HUDCountdown : MonoBehaviour
{
    public BoxingSimulation _sim;
    public UILabel timer;

    private int _prevCount;

    public void Init()
    {
        _prevCount = 0;
        timer.text = string.Empty;
    }

    void Update()
    {
        int currentCount = Mathf.FloorToInt(_sim.referee.koCount);
        if (currentCount != _prevCount)
        {
            UITools.SetLabelValue(timer, currentCount);
            _prevCount = currentCount;
        }
    }
}
