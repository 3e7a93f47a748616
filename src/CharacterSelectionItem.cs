/*
 * Drives one slot of a character list from a BoxerData. The slot shows a full panel when data
 * holds a character, and an empty panel otherwise, which is either locked or leads to the market.
 * Refreshing waits for Start, because Start looks up the child buttons; RefreshData only refreshes
 * at once if started is set, and Start refreshes if data arrived earlier. The updateInfo and
 * updateStats flags make the info and career refreshes lazy, so each runs once per RefreshData
 * when its panel becomes visible. Button presses go to parent objects through SendMessageUpwards,
 * and the stats toggle is kept on data.statsPressed so a later refresh restores it.
 */
using System;
using UnityEngine;

public class CharacterSelectionItem : MonoBehaviour
{
    /// <summary>
    /// A null character means an empty slot, and statsPressed stored here holds the stats or
    /// description choice across refreshes.
    /// </summary>
    public BoxerData data;

    public Action<GameObject> onCharacterSelected;
    public Action<GameObject> onCharacterEquip;

    /// <summary>
    /// Start finds the buttons, the price object and the boxer_info panel under these two slot
    /// roots.
    /// </summary>
    public Transform fullSlot;
    public Transform emptySlot;
    Transform mainPanel;

    GameObject btnEquip;
    GameObject btnStats;
    GameObject btnTrain;
    GameObject btnEmptyAction;
    GameObject unlockPrice;

    /// <summary>
    /// RefreshState uses objects found in Start, so until this is set RefreshData only records the
    /// data and flags.
    /// </summary>
    bool started = false;
    /// <summary>
    /// RefreshData sets these flags, and each is cleared once the info labels or the career panel
    /// have been refreshed.
    /// </summary>
    bool updateInfo = false;
    bool updateStats = false;

    void Start()
    {
        // setup buttons
        btnEquip = fullSlot.FindChild("ibtn_equip").gameObject;
        btnStats = fullSlot.FindChild("ibtn_stat").gameObject;
        btnTrain = fullSlot.FindChild("ibtn_train").gameObject;
        btnEmptyAction = emptySlot.FindChild("ibtn_action").gameObject;
        unlockPrice = emptySlot.FindChild("price").gameObject;
        mainPanel = fullSlot.FindChild("boxer_info");

        UIEventListener.Get(btnEquip.gameObject).onClick = OnSelect;
        UIEventListener.Get(btnStats).onClick = ToggleStats;
        UIEventListener.Get(btnTrain).onClick = OnTraining;
        UIEventListener.Get(btnEmptyAction).onClick = OnAction;

        started = true;

        // This covers RefreshData having been called before Start ran.
        if (data != null)
        {
            RefreshState();
        }
    }

    public void RefreshData(BoxerData item)
    {
        data = item;
        updateStats = true;
        updateInfo = true;

        if (started)
        {
            RefreshState();
        }
    }

    /// <summary>
    /// Fills the name labels and the belts, stats and level children only when new data arrived
    /// since the last fill, so toggling views does not repeat the work.
    /// </summary>
    private void RefreshInfo()
    {
        if (updateInfo)
        {
            UITools.SetLabelText(mainPanel, "info/txt_name", data.character.Name);
            UITools.SetLabelText(mainPanel, "info/txt_nickname", data.character.Alias);
            UITools.SetLocalizedText(mainPanel, "info/txt_category", data.character.Weight);

            mainPanel.GetComponentInChildren<BeltsList>().RefreshData(data.character);
            mainPanel.GetComponentInChildren<StatsPanel>().RefreshData(data.character);
            mainPanel.GetComponentInChildren<LevelBar>().RefreshData(data.character);
        }
        updateInfo = false;
    }

    public void RefreshNotification()
    {
        // hide notification for locked slots
        if (emptySlot.gameObject.activeSelf || data == null)
        {
            return;
        }

        var activitiesNote = fullSlot.FindChild("activities");
        var trainingNote = fullSlot.FindChild("training_note");

        // An injured boxer shows neither bubble.
        if (data.injured)
        {
            trainingNote.gameObject.SetActive(false);
            activitiesNote.gameObject.SetActive(false);
        }
        else if (data.character != null)
        {
            // normal state training or activities
            if (data.current)
            {
                activitiesNote.gameObject.SetActive(false);
                trainingNote.gameObject.SetActive(true);
                trainingNote.GetComponent<ActivitiesBubble>().RefreshData(data.character);
            }
            else
            {
                trainingNote.gameObject.SetActive(false);
                activitiesNote.gameObject.SetActive(true);
                activitiesNote.GetComponent<ActivitiesBubble>().RefreshData(data.character);
            }
        }
    }

    /// <summary>
    /// data must be non-null here, because it is dereferenced straight away; the character alone
    /// decides full or empty.
    /// </summary>
    public void RefreshState()
    {
        // verify if slot is empty
        if (data.character != null)
        {
            fullSlot.gameObject.SetActive(true);
            emptySlot.gameObject.SetActive(false);
            RefreshFullSlot();
        }
        else
        {
            fullSlot.gameObject.SetActive(false);
            emptySlot.gameObject.SetActive(true);
            RefreshEmptySlot();
        }
    }

    /// <summary>
    /// Handles three cases: a locked slot that is next to unlock shows a buy button with the price;
    /// any other locked slot hides the price and the action button; an unlocked slot offers the
    /// market, with its button enabled or disabled by the MARKET feature.
    /// </summary>
    void RefreshEmptySlot()
    {
        // verify if slot is locked
        if (data.slotLocked)
        {
            UITools.SetLocalizedText(emptySlot, "txt_empty", "TXT_locked_slot");
            UITools.SetActive(emptySlot, "img_plus", false);
            UITools.SetActive(emptySlot, "img_lock", true);
            UITools.SetActive(emptySlot, "img_lock2", false);

            if (data.nextToUnlock)
            {
                // slot to unlock, can buy and unlock
                unlockPrice.SetActive(true);
                btnEmptyAction.GetComponent<UIImageButtonEx>().SetNormal();
                UITools.SetLocalizedText(btnEmptyAction, "TXT_buy");
                UITools.FillSinglePrice(unlockPrice, data.unlockPrice);
            }
            else
            {
                // just locked, can't do anything
                unlockPrice.SetActive(false);
                btnEmptyAction.SetActive(false);
            }
        }
        else
        {
            // just empty, can go to the market
            bool isMarketOn = Singleton<PlayerData>.Instance.Features.IsUnlocked(GameFeature.MARKET);

            unlockPrice.SetActive(false);
            UITools.SetActive(emptySlot, "img_lock", false);
            UITools.SetLocalizedText(btnEmptyAction, "text", "TXT_goto_market");
            UITools.SetLocalizedText(emptySlot, "txt_empty", "TXT_empty_slot");

            if (isMarketOn)
            {
                UITools.SetActive(emptySlot, "img_plus", true);
                UITools.SetActive(emptySlot, "img_lock2", false);
                btnEmptyAction.GetComponent<UIImageButtonEx>().SetNormal();
            }
            else
            {
                // market is lock
                UITools.SetActive(emptySlot, "img_plus", false);
                UITools.SetActive(emptySlot, "img_lock2", true);
                btnEmptyAction.GetComponent<UIImageButtonEx>().SetDisabled();
            }
        }
    }

    /// <summary>
    /// Sets the equip button label by state. A current injured boxer gets heal, with stats and
    /// train hidden. A current healthy boxer gets equip, with stats shown and train set by
    /// RefreshTrainButton. Any other boxer gets select, with stats and train hidden.
    /// </summary>
    void RefreshFullSlot()
    {
        if (data.current)
        {
            // current boxer, can heal, train and view details
            if (data.injured)
            {
                btnStats.SetActive(false);
                btnTrain.SetActive(false);
                UITools.SetLocalizedText(btnEquip, "TXT_heal");
            }
            else
            {
                btnStats.SetActive(true);
                RefreshTrainButton();
                UITools.SetLocalizedText(btnEquip, "TXT_equip");
            }
        }
        else
        {
            // normal boxer, just select and view details
            btnStats.SetActive(false);
            btnTrain.SetActive(false);
            UITools.SetLocalizedText(btnEquip, "TXT_select");
        }

        // special case to disable selection button on early tutorial step
        if (Singleton<PlayerData>.Instance.Tutorial.Completed)
            btnEquip.GetComponent<UIImageButtonEx>().isEnabled = true;
        else
            btnEquip.GetComponent<UIImageButtonEx>().isEnabled = false;

        // status panel state
        if (data.statsPressed)
        {
            ShowStatsPanel(true);
            ShowDescriptionPanel(false);
        }
        else
        {
            ShowStatsPanel(false);
            ShowDescriptionPanel(true);
        }

        // This runs last because RefreshNotification returns early while the empty slot is active,
        // so the slot visibility must already be set.
        RefreshNotification();
    }

    void RefreshTrainButton()
    {
        // no training available while doing the tutorial
        if (SingletonMonobehavior<Tutorial>.Instance.MainTutorial.IsRunning)
        {
            btnTrain.SetActive(false);
        }
        else
        {
            // enable/disable button
            bool trainingDisabled = Singleton<ChallengeManager>.Instance.HasRunningChallenge(data.character) || data.character.HasTrainingLocked();

            btnTrain.SetActive(true);
            if (trainingDisabled)
            {
                btnTrain.GetComponent<UIImageButtonEx>().SetDisabled();
            }
            else
            {
                btnTrain.GetComponent<UIImageButtonEx>().SetNormal();
            }
        }
    }

    void ToggleStats(GameObject go)
    {
        // The flip is written to data, so RefreshFullSlot shows the same view after a later
        // refresh.
        data.statsPressed = !data.statsPressed;

        ShowStatsPanel(data.statsPressed);
        ShowDescriptionPanel(!data.statsPressed);

        // Analytics fire only when the stats view opens, not when it closes.
        if (data.statsPressed)
        {
            if (SingletonMonobehavior<Tutorial>.Instance.MainTutorial.IsRunning)
            {
                Analytics.SendOptionalEvent(Analytics.EventArea.NULL, "TUTORIAL", "Step7.1_op_BoxerStat");
            }
            else
            {
                Analytics.SendDesignEvent(Analytics.EventArea.GP, "BOXER", "Stats");
            }
        }
    }

    private void ShowStatsPanel(bool show)
    {
        if (show)
            mainPanel.transform.FindChild("statistics").gameObject.SetActive(true);
        else
            mainPanel.transform.FindChild("statistics").gameObject.SetActive(false);

        // alway update stats on demand
        if (show && updateStats)
        {
            mainPanel.GetComponentInChildren<CharacterCareerPanel>().RefreshData(data.character);
            updateStats = false;
        }
    }

    private void ShowDescriptionPanel(bool show)
    {
        mainPanel.transform.FindChild("info").gameObject.SetActive(show);
        mainPanel.transform.FindChild("level").gameObject.SetActive(show);
        mainPanel.transform.FindChild("belts").gameObject.SetActive(show);

        // RefreshInfo does work only when updateInfo is still set.
        if (show)
            RefreshInfo();
    }

    private void OnSelect(GameObject go)
    {
        // The message sent matches the label set by RefreshFullSlot: heal, equip or select.
        if (data.current)
        {
            if (data.injured)
            {
                SendMessageUpwards("OnHealNow", gameObject);
            }
            else
            {
                SendMessageUpwards("OnCharacterEquip", gameObject);
            }
        }
        else
            SendMessageUpwards("OnCharacterSelected", gameObject);
    }

    private void OnTraining(GameObject go)
    {
        SendMessageUpwards("OnCharacterTraining", gameObject);
    }

    /// <summary>
    /// A slot next to unlock asks the parents to buy it. Otherwise a locked market shows an alert,
    /// and an unlocked market sends the parents to it.
    /// </summary>
    private void OnAction(GameObject go)
    {
        if (data.nextToUnlock)
        {
            // unlock next available
            SendMessageUpwards("OnBuySlot", gameObject);
            return;
        }
        else
        {
            // verify if market is unlocked
            if (Singleton<PlayerData>.Instance.Features.IsLocked(GameFeature.MARKET))
            {
                // This is the number of arena wins still missing; for example, 10 required and 7
                // won gives 3.
                int victories = Singleton<GameDatabase>.Instance.Configuration.marketUnlockVictories - Singleton<PlayerData>.Instance.Stats.GetTotalArenaWins();
                UIManager.ShowAlert(TextManager.GetFormattedText("TXT_feature_locked", victories), null, "OnDialogClosed");
                return;
            }
            else
            {
                SendMessageUpwards("OnGotoMarket", gameObject);
            }
        }
    }
}
