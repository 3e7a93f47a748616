/*
 * Fills the gym screen with the player's global stats and per-category belt counts, and drives the
 * main tutorial's gym steps. Start registers for tutorial-state events, marks the component as
 * started and builds the page. RefreshContents rebuilds the page only after Start has run. Each
 * rebuild repopulates the panel first and then, while the main tutorial runs, picks a tutorial
 * step from the current phase. The event handler re-enables the Facebook login panel and re-checks
 * button conditions once the tutorial is no longer running.
 */
using DG.Tweening;
using TapjoyUnity;
using UnityEngine;

public class Gym : MonoBehaviour, EventPublisher.Listener {

    public Transform global;
    public Transform flyStats;
    public Transform lightStats;
    public Transform heavyStats;
    public GameObject gymPanel = null;
    public Transform buttons = null;

	/// <summary>
	/// Set in Start so that RefreshContents does nothing until the first registration and page
	/// build have happened.
	/// </summary>
	private bool started;

	// Use this for initialization
    void Start()
    {
		EventPublisher.Register(this, GameEvent.TUTORIAL_STATE_CHANGED);
		started = true;
		RefreshPage();
	}

    void OnDestroy() {
		EventPublisher.Unregister(this);
	}

    /// <summary>
    /// The Facebook login panel is shown only when the main tutorial is not running, so players in
    /// the tutorial cannot reach it from this screen.
    /// </summary>
    public void ShowGymPanel() {
        UIManager.Instance.HideMenuBar(false);
        GameStats stats = Singleton<PlayerData>.Instance.Stats;

        FillGlobalStats(stats);
        // The three stat panels are filled for the categories LIGHT, MIDDLE and HEAVY, in that
        // order.
        FillBeltStats(flyStats, "LIGHT", stats);
        FillBeltStats(lightStats, "MIDDLE", stats);
        FillBeltStats(heavyStats, "HEAVY", stats);

        EnableFbLogin(!SingletonMonobehavior<Tutorial>.Instance.MainTutorial.IsRunning);
		
    }

    public GameObject GetMissionButton() {
        // Relies on a child named ibtn_missions under buttons; the tutorial uses it as the target
        // of the mission arrow.
        return buttons.FindChild("ibtn_missions").gameObject;
    }

	 public void EnableFbLogin(bool enable) {
		var loginPanel = gymPanel.transform.FindChild("LoginFB");
		loginPanel.gameObject.SetActive(enable);
	}

    /// <summary>
    /// The event type and arguments are ignored. Nothing happens while this object is inactive. The
    /// login panel is only ever switched on here, never off.
    /// </summary>
    public void OnPublisherEvent(GameEvent ev, params object[] args) {
        if (gameObject.activeSelf) {
            
            if (!SingletonMonobehavior<Tutorial>.Instance.MainTutorial.IsRunning) {
                EnableFbLogin(true);
                UpdateButtons();
            }

        }
    }

	public void RefreshContents(){
		if(started){
			RefreshPage();
		}
	}

	/// <summary>
	/// The panel is always repopulated before any tutorial check, so the tutorial popups appear
	/// over current stats.
	/// </summary>
	private void RefreshPage(){
		ShowGymPanel();
		Tutorial tutorial = SingletonMonobehavior<Tutorial>.Instance;
		if (!tutorial.MainTutorial.IsRunning) {
			return;
		}

		// In Step3 the tutor text is formatted with the player's name. Closing the popup turns on
		// the market arrow and the market tab, which leads the player to the next screen.
		if (tutorial.MainTutorial.IsPhase(TutorialPhase.Step3_PopupTutGym3)) {
			string text = TextManager.GetFormattedText(TutorText.TUTOR_GYM_STEP_3.ToString(), Singleton<PlayerData>.Instance.Player.playerName);
			tutorial.MainTutorial.DoStep(TutorialPhase.Step3_PopupTutGym3);
			tutorial.ShowTutor(TutorText.TUTOR_GYM_STEP_3, text, () => {
				SingletonMonobehavior<Tutorial>.Instance.EnableTutorialArrow("MarketArrow", true);
				UIManager.Instance.GetMenuBar().EnableTab("tab_market", true);
			}, null);
		} else if (tutorial.MainTutorial.IsPhase(TutorialPhase.Step19_RedeemMission)) {
			tutorial.MainTutorial.DoStep(TutorialPhase.Step20_PopupEndTutorial);
			tutorial.ShowTutor(TutorText.TUTOR_GYM_STEP_20, () => {
				SingletonMonobehavior<Tutorial>.Instance.MainTutorial.Next();
			}, null);
		} else if (tutorial.MainTutorial.IsPhase(TutorialPhase.Step16_Reward) || tutorial.MainTutorial.IsPhase(TutorialPhase.Step17_New_Congratulations)) {
			tutorial.MainTutorial.DoStep(TutorialPhase.Step17_New_Congratulations);
			tutorial.ShowTutor(TutorText.TUTOR_GYM_STEP_17, () => {
				SingletonMonobehavior<Tutorial>.Instance.EnableTutorialArrow("SmallLeftArrow", true);
				SingletonMonobehavior<Tutorial>.Instance.SetArrowTarget("SmallLeftArrow", GetMissionButton());
			}, null);
		} else {
			tutorial.ShowTutor(TutorText.TUTOR_GYM_STEP_20, () => {
				SingletonMonobehavior<Tutorial>.Instance.MainTutorial.Next();
			}, null);
		}
	}
	

    /// <summary>
    /// Only direct children of buttons are checked, and only those with a TutorialDisabledCondition
    /// re-evaluate their state.
    /// </summary>
    private void UpdateButtons() {
        foreach (Transform b in buttons.transform) {
            var condition = b.GetComponent<TutorialDisabledCondition>();
            if (condition != null) {
                condition.QueryConditon();
            }
        }
    }

    #region events
    /// <summary>
    /// While the tutorial runs, closing the gym removes every tutorial arrow and disables the gym
    /// tab.
    /// </summary>
    void OnClosing() {
        if (SingletonMonobehavior<Tutorial>.Instance.MainTutorial.IsRunning) {
            SingletonMonobehavior<Tutorial>.Instance.DisableAllArrows();
            UIManager.Instance.GetMenuBar().EnableTab("tab_gym", false);
        }
    }
    #endregion

    #region local stats
    /// <summary>
    /// Missions appear as a completed/total ratio through the TXT_ratio format. The other values
    /// are read straight from the stats indexer. Gym power is written under gymPanel rather than
    /// under global.
    /// </summary>
    private void FillGlobalStats(GameStats stats) {
        int completedMissions = Singleton<MissionManager>.Instance.GetCompletedMissionCount();

        UITools.SetLocalizedFormattedText(global, "Missions/txt_value", "TXT_ratio", completedMissions, Singleton<MissionManager>.Instance.TotalMissions);
        UITools.SetLabelValue(global, "Bettings/txt_value", stats[GameStats.Field.totalBettingWins]);
        UITools.SetLabelValue(global, "TotalBelts/txt_value", stats[GameStats.Field.totalBelts]);
        UITools.SetLabelValue(global, "MatchesWon/txt_value", stats[GameStats.Field.totalWins]);
        UITools.SetLabelValue(global, "MatchesLost/txt_value", stats[GameStats.Field.totalLosses]);
        UITools.SetLabelValue(global, "WonByKO/txt_value", stats[GameStats.Field.totalWinsKO]);
        UITools.SetLabelValue(global, "LostByKO/txt_value", stats[GameStats.Field.totalLossesKO]);
        UITools.SetLabelValue(global, "TotalRounds/txt_value", stats[GameStats.Field.totalRounds]);

        UITools.SetLabelText(gymPanel.transform, "GymPower/txt_value", Singleton<PlayerData>.Instance.gymPower.ToString(), false);
    }

    /// <summary>
    /// Shows the number of owned characters in the category next to that category's bronze, silver
    /// and gold belt totals.
    /// </summary>
    private void FillBeltStats(Transform child, string category, GameStats stats) {
        int total_characters = Singleton<CharacterManager>.Instance.Characters.CountByCategory(category);
               
        UITools.SetLabelValue(child, "txt_total", total_characters);
        UITools.SetLabelValue(child, "belts_counters/bronze", stats.getTotalBronzeBelts(category));
        UITools.SetLabelValue(child, "belts_counters/silver", stats.getTotalSilverBelts(category));
        UITools.SetLabelValue(child, "belts_counters/gold", stats.getTotalGoldBelts(category));
    }
    #endregion

}
