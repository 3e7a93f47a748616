/*
 * Drives the main menu. Start registers for publisher, UI and tournament events, then either runs
 * the first-entry flow or reopens results for the scene the player came from. A small state
 * machine keeps a requested state and an entered currentState. Update calls EnterState one frame
 * after the two differ. The start flow shows pending rewards one at a time, then placements,
 * tournament results and feature unlock tutors, re-entering ShowHintStartFlow through callbacks
 * until nothing is left and the menu settles into IDLE.
 */
using UnityEngine;
using System.Collections;


public class MainMenu : MonoBehaviour, EventPublisher.Listener {
    public GameObject uiRoot;
    public Menubar menubar;
    public GameObject challengeController;
    public GameObject dailyReward;
    public GameObject friendReward;
    public GameObject firstInstallReward;
    public GameObject firstAccess;
    /// <summary>
    /// state is what was last requested; currentState is what EnterState last handled. SetState
    /// writes state unconditionally, while ChangeState only writes it once IDLE has been entered.
    /// </summary>
    State state;
    State currentState;

    enum State
    {
        INVALID,
        IDLE,
        CHECK_REWARDS,
        CHECK_HINTS,
        START_FLOW,
        START_FLOW_HINTS
    }
    [SerializeField]
    MenuGoTo missionGoto;

    /// <summary>
    /// Falls back to the object tagged UI_Root only when nothing was assigned. The methods that
    /// look up child paths call this first.
    /// </summary>
    void GetUIRoot() {
        if (uiRoot == null) {
            uiRoot = GameObject.FindGameObjectWithTag("UI_Root");
        }
    }

    public static MainMenu GetInstance()
    {
        // Looks up the GameObject named MainMenu on every call and returns null when it is not
        // found.
        var main = GameObject.Find("MainMenu");

        if (main != null)
        {
            return main.GetComponent<MainMenu>();
        }
        return null;
    }
		
	void Awake () {
	}
	
	// Use this for initialization
	void Start () {
        EventPublisher.Register(this, GameEvent.REWARDS_AVAILABLE, GameEvent.MENU_TOP, GameEvent.TUTORIAL_STATE_CHANGED);


        // The UI manager is created on demand so the UIManager.Instance uses that follow have an
        // instance.
        if (UIManager.Instance == null)
        {
            UIManager.CreateInstance();
        }

        UIManager.Instance.AddEvenListener(gameObject);
        Singleton<TournamentManager>.Instance.tournamentOver.RegisterHandler(OnTournamentOver, false);

        // With both fields INVALID, Update does nothing until one of the paths below requests a
        // state.
        state = State.INVALID;
        currentState = State.INVALID;

        menubar.gameObject.SetActive(true);

        AdsManager.Prefetch(AdsManager.TAG_PREMATCH);

        var last = GameManager.Instance.LastState;
        // With no recorded last state the first-time flow runs; otherwise EnterFrom reopens the
        // results for the scene named by it.
        if (last == null)
        {
            EnterFirstTime();
        }
        else
        {
            EnterFrom(last);
        }
	}

	void OnDestroy() {
		if(Singleton<EventPublisher>.Instance!=null){ 
			EventPublisher.Unregister(this);
		}
        UIManager.Instance.RemoveEvenListener(gameObject);
        Singleton<TournamentManager>.Instance.tournamentOver.UnRegisterHandler(OnTournamentOver);
    } 

    /// <summary>
    /// Shows at most one pending reward per call, checked in the order FbReward, daily chain,
    /// friends chain. DailyBonusClosed, FriendBonusClosed and InstallBonusClosed call back here,
    /// and once no reward is left the hint stage begins.
    /// </summary>
    private void StartFlowAdvance()
    {
        SetState(State.START_FLOW);
        if (Singleton<RewardManager>.Instance.FbReward != null)
        {
            ShowFbReward();
            return;
        }
        if (Singleton<RewardManager>.Instance.ShowDailyChain)
        {
            ShowDailyReward();
            return;
        }
        if (Singleton<RewardManager>.Instance.ShowFriendsChain)
        {
            ShowFriendReward();
            return;
        }
        ShowHintStartFlow();
    }

    /// <summary>
    /// Each step that shows something returns and is resumed later, through the callback it was
    /// given or through CheckNextHint and FeatureUnlockedAnim while state is START_FLOW_HINTS.
    /// Every call starts again from the top and handles the next pending item.
    /// </summary>
    private void ShowHintStartFlow()
    {
        SetState(State.START_FLOW_HINTS);

        // A true result ends this pass, leaving the passed callback to resume the chain.
        if (Placements.ShowMainMenu(this.ShowHintStartFlow))
            return;

        if (Placements.ShowAnnoucement(this.ShowHintStartFlow))
            return;

        if (Singleton<TournamentManager>.Instance.IsTournamentOver())
        {
            GameEventsTrigger.AddEvent(new TournamentCompletedEvent(ShowHintStartFlow));
            return;
        }

        if (Singleton<PlayerData>.Instance.Features.ShouldNotifyUnlockedFeature(GameFeature.MARKET))
        {
            GameEventsTrigger.ShowFeatureUnlockedTutor(GameFeature.MARKET);
            AdsManager.PrecacheOffers();
            return;
        }

        if (Singleton<PlayerData>.Instance.Features.ShouldNotifyUnlockedFeature(GameFeature.BETTING))
        {
            GameEventsTrigger.ShowFeatureUnlockedTutor(GameFeature.BETTING);
            return;
        }

        // Only when nothing was pending does the menu reach IDLE, which lets ChangeState requests
        // through, and queue the offers action.
        SetState(State.IDLE);
        GameEventsTrigger.AddEvent(new ShowOffersAction());
    }


    /// <summary>
    /// Copies state into currentState before acting, so a SetState inside a case is picked up by
    /// Update on the next frame. A menu-top therefore goes CHECK_REWARDS, then CHECK_HINTS, then
    /// IDLE over three frames when no FbReward is pending.
    /// </summary>
    private void EnterState()
    {
        currentState = state;
        switch (state)
        {
            case State.CHECK_HINTS:
                CheckForHint();
                SetState(State.IDLE);
                break;
            // START_FLOW only records currentState, since StartFlowAdvance already did the work.
            // InstallBonusClosed reads currentState to decide whether to continue the start flow.
            case State.START_FLOW:
                break;
            case State.CHECK_REWARDS:
                if (Singleton<RewardManager>.Instance.FbReward != null)
                {
                    // While the FbReward popup is shown, state stays CHECK_REWARDS.
                    // InstallBonusClosed later moves it to CHECK_HINTS.
                    ShowFbReward();
                }
                else
                {
                    SetState(State.CHECK_HINTS);
                }
                break;

            default:
                break;
        }
    }

    // Update is called once per frame
    void Update () {
        if (currentState != state)
        {
            EnterState();
        }
    }

    private void SetState(State wantedState)
    {
        state = wantedState;
    }

    /// <summary>
    /// Requests are ignored unless IDLE was the last entered state, so events that arrive mid-flow,
    /// or while the tutorial keeps the state INVALID, change nothing.
    /// </summary>
    private void ChangeState(State wantedState)
    {
        if (currentState == State.IDLE)
        {
            state = wantedState;
        }
    }

    private void CheckForHint()
    {
        GameEventsTrigger.CheckForEvents();
    }

    public void OnFeatureUnlocked(GameFeature feature)
    {
        StartCoroutine(this.FeatureUnlockedAnim(feature));
    }

    /// <summary>
    /// During the start flow's hint stage this resumes that chain directly; otherwise it requests a
    /// hint check, which only takes effect from IDLE.
    /// </summary>
    public void CheckNextHint()
    {
        if (state == State.START_FLOW_HINTS)
        {
            this.ShowHintStartFlow();
            return;
        }
        ChangeState(State.CHECK_HINTS);
    }

    public void OnPublisherEvent(GameEvent mask, params object[] args) {

        if(mask == GameEvent.REWARDS_AVAILABLE) {
            ChangeState(State.CHECK_REWARDS);
        }
        else if(mask == GameEvent.MENU_TOP) {
            OnMenuTop();
        }
        else if(mask == GameEvent.TUTORIAL_STATE_CHANGED) {
            // A tutorial change requests a reward check only once the tutorial is completed.
            if(Singleton<PlayerData>.Instance.Tutorial.Completed)
            {
                this.ChangeState(State.CHECK_REWARDS);
            }
        }
    }

    /// <summary>
    /// Reached both from the MENU_TOP event and by direct calls. It notifies GameEventsTrigger
    /// before requesting the reward check.
    /// </summary>
    public void OnMenuTop() {
        GameEventsTrigger.TriggeredTop();
        ChangeState(State.CHECK_REWARDS);
    }

    public void OnPanelOpened(GameObject panel) {
        // While the loading screen is up, an opened panel only hides it, and the tournament check
        // is skipped on that call.
        if (UIManager.Instance.loadingScreen.activeSelf) {
            UIManager.Instance.HideLoadingScreen();
            return;
        }

        if (Singleton<TournamentManager>.Instance.IsTournamentOver()) {

            this.OnTournamentOver();
        }
    }

    public void EnterFrom(string fromLevel) {
        GetUIRoot();

        // IDLE lets event-driven ChangeState requests work after returning from another scene.
        // Scene names other than Arena and Minigame get only this setup.
        SetState(State.IDLE);

        Singleton<TournamentManager>.Instance.NotificationEnabled = true;

        if (fromLevel == "Arena") {
            SimulationConfig config = GameManager.Instance.BattleConfig;
            OpenMatchResults(config);
        } else if(fromLevel == "Minigame") {
            OpenMiniGameResults();
        }
    }

    public void EnterFirstTime() {
        GetUIRoot();
        UIManager.Instance.HideLoadingScreen();
        StartMenuFlow();
    }

    void StartMenuFlow() {
        Singleton<TournamentManager>.Instance.NotificationEnabled = true;

        // While the main tutorial runs, the start flow is skipped and state stays INVALID. Once
        // IsPhaseGTE reports Step8_ArrowFight, the screen matching the running challenge is
        // reopened instead of the first-access panel.
        if (SingletonMonobehavior<Tutorial>.Instance.MainTutorial.IsRunning)
        {
            if(SingletonMonobehavior<Tutorial>.Instance.MainTutorial.IsPhaseGTE(TutorialPhase.Step8_ArrowFight)) {
                OpenNextTutorialScreen();
            } else {
                UIManager.ShowView(firstAccess, UIManager.OpenMode.Panel);
            }
        }
        else
        {
            GoToMainPage();
            StartFlowAdvance();
        }
    }

    void OpenNextTutorialScreen() {
        // Chooses by challenge progress: pending match results first, then battle results,
        // otherwise the boxers tab. With no running challenge, IsPhaseGTE at Step16_Reward leads
        // to the main page.
        Challenge activeChallenge = Singleton<ChallengeManager>.Instance.GetRunningChallenge(CharacterManager.CurrentCharacter());


        if(activeChallenge != null) {
            if (activeChallenge.NeedShowResults) {
                // SendMessage finds the method by name, so a renamed receiver is only caught at
                // run time.
                challengeController.SendMessage("ShowMatchResults");
                menubar.SetTabActive("tab_fight");
            }
            else if(activeChallenge.HasCurrentBattleResults() ){
                challengeController.SendMessage("ShowChallengeResults");
                menubar.SetTabActive("tab_fight");
            }
            else {
                GoToBoxers();
            }
        } else if(SingletonMonobehavior<Tutorial>.Instance.MainTutorial.IsPhaseGTE(TutorialPhase.Step16_Reward)) {
            GoToMainPage();
        } else {
            GoToBoxers();
        }
    }

    public void ShowDailyReward() {
        // The flag is cleared before showing so that the next StartFlowAdvance pass moves on to
        // the following reward; ShowFriendReward does the same.
        Singleton<RewardManager>.Instance.ShowDailyChain = false;
        UIManager.ShowView(dailyReward, UIManager.OpenMode.View);
    }

    public void ShowFriendReward() {
        Singleton<RewardManager>.Instance.ShowFriendsChain = false;
        UIManager.ShowView(friendReward, UIManager.OpenMode.View);
    }

    public void ShowFbReward() {
        UIManager.ShowPopup(firstInstallReward);
    }

    public void OpenMatchResults(SimulationConfig config) {
        GetUIRoot();

        // The child paths are relative to uiRoot. Simulation modes other than betting and arena
        // open nothing.
        if (config.mode == SimulationConfig.SimulationMode.BettingMode) {
            GameObject betList = uiRoot.transform.FindChild("betting/BetList").gameObject;
            GameObject betResults = uiRoot.transform.FindChild("betting/BetResults").gameObject;

            UIManager.ShowStack(betResults, betList);

            menubar.SetTabActive("tab_betting");
        }
        else if(config.mode == SimulationConfig.SimulationMode.ArenaMode) {
            challengeController.SendMessage("ShowMatchResults");
            menubar.SetTabActive("tab_fight");
        }
    }

    public void OpenMiniGameResults() {
        GetUIRoot();

        GameObject bossel = uiRoot.transform.FindChild("main/BoxerSelection").gameObject;
        GameObject training = uiRoot.transform.FindChild("training/Trainings").gameObject;
        GameObject details = uiRoot.transform.FindChild("training/TrainingDetails").gameObject;
        GameObject mini = uiRoot.transform.FindChild("training/MinigameResults").gameObject;

        MinigameConfiguration minigameConfig = Singleton<MiniGameManager>.Instance.MiniConfig;
        // A skipped minigame leaves the results panel out of the stack, keeping details, trainings
        // and boxer selection.
        if (minigameConfig.skipped) {
            UIManager.ShowStack(details, training, bossel);
        } else {
            UIManager.ShowStack(mini, details, training, bossel);
        }

        menubar.SetTabActive("tab_boxers");
    }

    public void DailyBonusClosed() {
        UIManager.CloseView(dailyReward);
        StartFlowAdvance();
    }

    public void FriendBonusClosed() {
        UIManager.CloseView(friendReward);
        StartFlowAdvance();
    }

    public void InstallBonusClosed()
    {
        UIManager.ClosePopup();
        // The install popup can come from the start flow or from a CHECK_REWARDS pass;
        // currentState tells which case applies.
        if (this.currentState == State.START_FLOW)
        {
            StartFlowAdvance();
        }
        else
        {
            this.SetState(State.CHECK_HINTS);
        }
    }

    public void GoToFriends() {
        // Closing the friend reward also resumes the start flow before the tab switch.
        FriendBonusClosed();
        menubar.ActivateTab("tab_friends");
    }

    public void GoToMainPage() {
        menubar.ActivateTab("tab_gym");
    }

    public void GoToBoxers(Character toFocus = null) {
        // The focus character is handed over through UIManager.Context; with null, no key is set.
        if (toFocus != null) UIManager.Context.SetObject("BoxerSeleFocus", toFocus);

        menubar.ActivateTab("tab_boxers");
    }

    public void GoToMarket() {
        menubar.ActivateTab("tab_market");
    }

    public void GoToMissions() {
        missionGoto.Open(menubar);
    }

    /// <summary>
    /// Defers func by one frame through a coroutine, so it does not run if this object is
    /// deactivated or destroyed before then.
    /// </summary>
    public void InvokeLater(System.Action func) {
        StartCoroutine(InvokeLaterCoro(func));
    }

    IEnumerator InvokeLaterCoro(System.Action func) {
        yield return null;
        func();
    }

    /// <summary>
    /// Plays the tab unlock animation and waits 1.25 s of scaled time before continuing the hint
    /// chain; any feature other than MARKET is treated as betting. The MARKET offers action is
    /// queued only outside the start flow, because the start-flow branch exits early.
    /// </summary>
    IEnumerator FeatureUnlockedAnim(GameFeature feature)
    {
        string tab;

        if (feature == GameFeature.MARKET)
        {
            tab = "tab_market";
        }
        else
        {
            tab = "tab_betting";
        }
        menubar.PlayUnlockTabAnim(tab);

		yield return new WaitForSeconds(1.25f);

		menubar.SetNormalMode();
        if (state == State.START_FLOW_HINTS)
        {
            this.ShowHintStartFlow();
            yield break;
        }
        CheckNextHint();

		if(feature == GameFeature.MARKET){
			GameEventsTrigger.AddEvent(new ShowOffersAction());
		}
	}

    /// <summary>
    /// Returns false without acting while the loading screen is active or tournament notifications
    /// are off; EnterFrom and StartMenuFlow switch those notifications on. Otherwise it advances
    /// the hints and returns true.
    /// </summary>
    private bool OnTournamentOver()
    {
        if (UIManager.Instance.IsLoadingScreenActive)
            return false;

        if (!Singleton<TournamentManager>.Instance.NotificationEnabled)
            return false;

        this.CheckNextHint();
        return true;
    }
}
