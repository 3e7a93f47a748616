/*
 * Unity panel that lists the matches of the current character's running challenge and lets the
 * player view opponents, fight, or re-roll an opponent. RefreshContents picks the challenge and
 * sets a flag, and the next Update sets the title and builds the list through BuildItemList and
 * UpdateItemList. Steps of the second tutorial decide which buttons are enabled and which arrows
 * or hints are shown. The panel subscribes to the manager's OnOpponentChanged and OnMatchStarted
 * in Awake and unsubscribes in OnDestroy. When a match starts, it clears the arrows, advances the
 * tutorials and hands the challenge to MatchLoader.
 */
using System.Collections;

using UnityEngine;

public class ChallengeMatchListController : MonoBehaviour {
    public BasicList    listView;
    public GameObject   opponentView;

    private Challenge _challenge;
    /// <summary>
    /// Set by RefreshContents and cleared by Update after the list has been rebuilt, so the rebuild
    /// happens on the next frame.
    /// </summary>
    private bool refresh;

    /// <summary>
    /// Length in seconds of the flash animations and of the input block that goes with them.
    /// </summary>
    public float        animDuration                = 1.5f;

    //------------------------------------------------------------------------
    // monobehavior
    private void Awake() {
        ChallengeManager.Instance.OnOpponentChanged += this.OnChallengeMatchChanged;
        ChallengeManager.Instance.OnMatchStarted += this.OnChallengeMatchStarted;
    }

    private void OnDestroy() {
        ChallengeManager.Instance.OnOpponentChanged -= this.OnChallengeMatchChanged;
        ChallengeManager.Instance.OnMatchStarted -= this.OnChallengeMatchStarted;
    }

    void Update() {
        if (refresh) {
            transform.GetComponent<ChallengePageTitle>().SetTitle(_challenge);
            BuildItemList();
            refresh = false;
        }
    }

    //------------------------------------------------------------------------
    public void EnableCloseButton(bool enable) {
        // Disabling is shown by tinting the button, so the flag is set before the button's enabled
        // state.
        transform.FindChild("SubMenuBtnRow/ibtn_close").GetComponent<UIImageButtonEx>().emulateDisableWithColor = true;
        transform.FindChild("SubMenuBtnRow/ibtn_close").GetComponent<UIImageButtonEx>().isEnabled = enable;
    }

    //------------------------------------------------------------------------
    //  Show the arrow to the focus matches
    //  Tutorial
    public void ShowCurrentMatchInfoArrow() {
        // List items are created one per match in match order, so NextMatch doubles as the item
        // index.
        GameObject go = listView.GetItem(_challenge.NextMatch);
        ChallengeMatchListItem item = go.GetComponent<ChallengeMatchListItem>();

        Tutorial.Instance.EnableTutorialArrow("SmallRightArrow", true);
        GameObject btnStatsImage = item.btnStats.transform.FindChild("image").gameObject;
        Tutorial.Instance.SetArrowTarget("SmallRightArrow", btnStatsImage);
    }

    //------------------------------------------------------------------------
    //  Show the arrow to the focus matches
    //  Tutorial
    public void ShowCurrentMatchSelectArrow() {
        GameObject go = listView.GetItem(_challenge.NextMatch);
        ChallengeMatchListItem item = go.GetComponent<ChallengeMatchListItem>();

        Tutorial.Instance.EnableTutorialArrow("ItemArrow", true);
        Tutorial.Instance.SetArrowTarget("ItemArrow", item.btnFight);
    }

    public void ShowHintArrow() {
        GameObject go = listView.GetItem(_challenge.NextMatch);

        Tutorial.Instance.EnableTutorialArrow("BoostHintArrow", true);
        Tutorial.Instance.SetArrowTarget("BoostHintArrow", go);
    }

    //------------------------------------------------------------------------
    //  Function: RefreshContents
    //------------------------------------------------------------------------
    void RefreshContents() {
        // Three cases: a tutorial already running locks the close button; otherwise, with fewer
        // than 2 arena matches (for example 1) and no match in progress, the second tutorial
        // starts at step 4 with the button locked; in every other case random items are generated
        // and the button is enabled.
        _challenge = ChallengeManager.Instance.GetRunningChallenge(CharacterManager.CurrentCharacter());

        if (Tutorial.Instance.TutorialInProgress) {
            EnableCloseButton(false);
        }
        else if (Singleton<PlayerData>.Instance.Stats[GameStats.Field.totalMatchArena] < 2 && !_challenge.in_progress) {
            Tutorial.Instance.SecondTutorial.Start();
            Tutorial.Instance.SecondTutorial.SetStep(4);
            EnableCloseButton(false);
        }
        else {
            this._challenge.GenerateRandomItems();
            EnableCloseButton(true);
        }

        // The list is kept when the panel is disabled, and UpdateItemList refreshes existing items
        // instead of adding new ones whenever the list is not empty.
        listView.clearOnDisable = false;
        listView.destroyItemsOnClear = false;

        refresh = true;

        AdsManager.PrefetchNextMatchIfNeeded();
    }

    //------------------------------------------------------------------------
    void OnClosing() {
        Tutorial.Instance.DisableAllArrows();
    }

    //------------------------------------------------------------------------
    void OnChangePanel() {
        this.listView.Clear(false);
    }

    //------------------------------------------------------------------------
    void BuildItemList() {
        // Step-by-step gating applies only while the second tutorial runs and the boxer has no
        // fight items and no match in progress; otherwise every control is enabled.
        if (Tutorial.Instance.SecondTutorial.IsRunning) {
            if (!_challenge.in_progress && _challenge.CurrentCharacter.fightItems.Count == 0)  {
                // At step 5 only the opponent-info buttons are enabled; the tutorial moves to step
                // 6 and points at the info button once its text is dismissed.
                if (Tutorial.Instance.SecondTutorial.IsPhase(FightTutorSteps.Fight_Step5_ConfirmChallenge)) {
                    // Goto 6
                    // Arrow info
                    UpdateItemList(true, false, false);

                    Tutorial.Instance.SecondTutorial.DoStep(FightTutorSteps.Fight_Step6_PopupInfoOpponent);
                    Tutorial.Instance.ShowTutor(TutorText.TUTOR_FIGHT_STEP_3, () => { ShowCurrentMatchInfoArrow(); });

                }
                else if (Tutorial.Instance.SecondTutorial.IsPhase(FightTutorSteps.Fight_Step7_ConfirmInfoOpponent)) {
                    // Goto 8
                    // Arrow item
                    UpdateItemList(false, true, false);

                    Tutorial.Instance.SecondTutorial.DoStep(FightTutorSteps.Fight_Step8_PopupFightItem);
                    Tutorial.Instance.ShowTutor(TutorText.TUTOR_FIGHT_STEP_4, () => { ShowHintArrow(); });
                }
                else {  // other step
                    UpdateItemList(true, true, true);
                    ShowCurrentMatchSelectArrow();
                }
            }
            else {    // Step 5 confirmed
                UpdateItemList(true, true, true);
                ShowCurrentMatchSelectArrow();
            }
        }
        else {  // Normal fight
            UpdateItemList(true, true, true);
            ShowCurrentMatchHint();
        }
    }

    //------------------------------------------------------------------------
    void UpdateItemList(bool enableInfo, bool enableItems, bool enableSelect) {
        // The first build adds num_matches items and wires their buttons once; later builds update
        // the existing items by index, so the list must still hold that many items.
        if (listView.Count == 0) {
            for (int idx = 0; idx < _challenge.Description.num_matches; ++idx) {
                GameObject item = listView.Add();
                ChallengeMatchListItem listItem = item.GetComponentInChildren<ChallengeMatchListItem>();
                UIEventListener.Get(listItem.btnStats).onClick = this.OnViewOpponents;
                UIEventListener.Get(listItem.btnFight).onClick = this.OnMatchSelected;
                listItem.SetMatchData(_challenge, idx, enableInfo, enableItems, enableSelect);
            }
            listView.ResetPosition(false);

        }
        else {
            for (int idx = 0; idx < _challenge.Description.num_matches; ++idx) {
                GameObject item = listView.GetItem(idx);
                ChallengeMatchListItem listItem = item.GetComponent<ChallengeMatchListItem>();
                listItem.SetMatchData(_challenge, idx, enableInfo, enableItems, enableSelect);
            }
        }
        // The view centers on the match being fought, or otherwise on the next one.
        if (_challenge.in_progress) {
            listView.CenterTo(_challenge.CurrentMatch);
        }
        else {
            listView.CenterTo(_challenge.NextMatch);
        }
    }

    //------------------------------------------------------------------------
    void ShowCurrentMatchHint() {
        Character challenger = _challenge.CurrentCharacter;

        // priority 1: Decrease Item
        if (GameManager.Instance.Events.GetEventForCharacter(GameEvents.BoxerEvent.SLOTS_INCREASED, challenger)) {
            GameManager.Instance.Events.ConsumeEvent(GameEvents.BoxerEvent.SLOTS_INCREASED, challenger);
            Tutorial.Instance.ShowHint(TutorText.HINT_SLOT_UNLOCKED, () => { StartCoroutine(FlashItemSlots()); });
        }
        else {      // priority 2: Decrease Opponent
            Character challenge_opponent = _challenge.GetMatch(_challenge.NextMatch);

            // The boost hints apply only to a boxer with no fight items, and hint_shown, which is
            // set when a hint's callback runs, limits them to once per challenge.
            if (challenger.fightItems != null && challenger.fightItems.Count == 0) {
                if (_challenge.IsRematch(_challenge.NextMatch) && !_challenge.hint_shown) {
                    // When the match can be changed, the replay animation also flashes the
                    // change-match control; otherwise only the hint arrow is shown.
                    if (_challenge.CanChangeMatch) {
                        Tutorial.Instance.ShowHint(TutorText.HINT_BOOST_2, () => { _challenge.hint_shown = true; StartCoroutine(ShowHintReplay()); });
                    }
                    else {
                        Tutorial.Instance.ShowHint(TutorText.HINT_BOOST_2, () => { _challenge.hint_shown = true; ShowHintArrow(); });
                    }
                }
                else if (GameActivities.IsStrongOpponent(challenger, challenge_opponent) && !_challenge.hint_shown) {
                    Tutorial.Instance.ShowHint(TutorText.HINT_BOOST_1, () => { _challenge.hint_shown = true; ShowHintArrow(); });
                }
            }
        }
    }

    IEnumerator ShowHintReplay() {
        // Input stays blocked while the flash runs; the Pop after the wait must pair with this
        // Push.
        UIManager.Instance.InputControl.Push();

        GameObject go = listView.GetItem(_challenge.NextMatch);
        ChallengeMatchListItem item = go.GetComponent<ChallengeMatchListItem>();
        item.FlashItemBar(animDuration);
        item.FlashChangeMatch     (animDuration);
        yield return new WaitForSeconds(animDuration);

        item.StopFlash();
        item.StopChangeMatchFlash();
        UIManager.Instance.InputControl.Pop();
    }

    IEnumerator FlashItemSlots() {
        UIManager.Instance.InputControl.Push();

        GameObject go = listView.GetItem(_challenge.NextMatch);
        ChallengeMatchListItem item = go.GetComponent<ChallengeMatchListItem>();
        item.FlashItemBar(animDuration);
        yield return new WaitForSeconds(animDuration);

        item.StopFlash();
        UIManager.Instance.InputControl.Pop();
    }





    //------------------------------------------------------------------------
    //  OnMatchSelected
    //------------------------------------------------------------------------
    void OnMatchSelected(GameObject go) {
        // A fresh match asks the server for its seed first through StartMatch, while one already
        // in progress is resumed directly.
        if (!_challenge.in_progress) {
            ChallengeManager.Instance.StartMatch(_challenge, Tutorial.Instance.TutorialInProgress);
        }
        else {
            ChallengeManager.Instance.StartResumeMatch(_challenge, Tutorial.Instance.TutorialInProgress);
        }

        // Career analytics are sent only once the tutorial is completed.
        if (Singleton<PlayerData>.Instance.Tutorial.Completed) {
            Analytics.SendDesignEvent(Analytics.EventArea.GP, "FIGHT_CAREER", new object[] { "MatchStart" });
        }
    }

    //------------------------------------------------------------------------
    void OnChangeOpponent() {
        // The opponent cannot be changed while a match is in progress.
        if (_challenge.in_progress)
            return;

        UIManager.ShowPopup (Shorcuts.GetQuickActionDialog(), false, (GameObject obj) => {
            var dialog = obj.GetComponent<CompleteActivityDialog>();
            // Confirming the popup runs QuickChangeOpponent at the challenge's quick-change cost.
            dialog.SetPopupData(TextManager.GetText("HINT_CHANGEOPPONENT"), _challenge.QuickChangeCost, QuickChangeOpponent, null);
        });
        Analytics.SendDesignEvent(Analytics.EventArea.GP, "FIGHT_REMATCH", new object[] {"RematchView", this._challenge.CurrentCharacter.Weight, this._challenge.Description.stars});
    }

    void ShowLoading() {
        Transform blackScreen = UIManager.Instance.Top_UI.transform.FindChild("BlackScreen");
        blackScreen.gameObject.SetActive(true);
        blackScreen.GetComponent<UIBlackScreen>().Show("HINT_SEARCHINGOPPONENT");
    }

    void HideLoading() {
        Transform blackScreen = UIManager.Instance.Top_UI.transform.FindChild("BlackScreen");
        blackScreen.GetComponent<UIBlackScreen>().OnNotifyClose();
    }

    void QuickChangeOpponent() {
        // The change request is sent, and the loading screen shown, only in the purchase callback;
        // OnChallengeMatchChanged hides the screen when the manager reports the new opponent.
        GameActivities.BeginPurchase(_challenge.QuickChangeCost, () => {
            ChallengeManager.Instance.ChangeChallengeOpponent(_challenge);
            ShowLoading();
        });
    }

    void OnChallengeMatchChanged(Challenge challenge) {
        HideLoading();
        // Rebuilds every row with all controls enabled to show the re-rolled opponent.
        UpdateItemList(true, true, true);
        Analytics.SendValueEvent(Analytics.EventArea.GP, "FIGHT_REMATCH", new object[]{"RematchBuy", this._challenge.CurrentCharacter.Weight, this._challenge.Description.stars});
    }

    void OnChallengeMatchStarted(Challenge challenge) {
        // Tutorial arrows are cleared before the tutorial step advances; the second tutorial is
        // marked completed when its final step is accepted.
        OnClosing();
        if (Tutorial.Instance.MainTutorial.IsRunning) {
            Tutorial.Instance.MainTutorial.DoStep(TutorialPhase.Step13_ArrowFight);
        }
        else if (Tutorial.Instance.SecondTutorial.IsRunning) {
            if (Tutorial.Instance.SecondTutorial.DoStep(FightTutorSteps.Fight_Step10_ConfirmFight))
                Tutorial.Instance.SecondTutorial.Completed();
        }
        GetComponent<MatchLoader>().StartChallengeMatch(challenge);
    }

    void OnViewOpponents(GameObject go) {
        // The opponent is put into the UI context under CharacterViewData before the view opens.
        UIManager.Context.SetObject("CharacterViewData", this._challenge.NextOpponent);
        UIManager.ShowView(this.opponentView, UIManager.OpenMode.SubPanel, null);
        if (Tutorial.Instance.MainTutorial.IsRunning) {
            Analytics.SendOptionalEvent(Analytics.EventArea.NULL, "TUTORIAL", "Step12.1_op_InfoOpponent", true);
        }
        else if (Tutorial.Instance.SecondTutorial.IsRunning) {
            Tutorial.Instance.SecondTutorial.DoStep(FightTutorSteps.Fight_Step7_ConfirmInfoOpponent);
        }
        else {
            Analytics.SendDesignEvent(Analytics.EventArea.GP, "FIGHT_OPPONENT_INFO", new object[] { "View" });
        }
    }
}
