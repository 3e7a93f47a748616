/*
 * Runs the app's startup and scene flow through one persistent manager that owns a string-keyed
 * state machine. Awake creates the machine. Start creates the service singletons, registers the
 * states and transitions, and enters "Init". Each nested state does its work in OnEnter or
 * OnUpdate and then raises an event ("Proceed", "LoginSuccess", "LoadData", "SyncState") to move
 * on: Init, StartScreen, CheckForUpdate, LoadGameData, IAPInit, IAPRestore, SyncGameState,
 * SyncTournament, and finally LoadingGame, which loads the main menu. The scene load and unload
 * coroutines share the levelLoaded flag, which ShowLoadingScreen clears and OnLevelWasLoaded sets.
 * Server error codes become dialogs whose buttons call handler methods on this object by name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Net;

/// <summary>
/// Awake stores this object in _instance, and the nested states reach the manager's private members
/// through it.
/// </summary>
public class GameManager : MonoBehaviour {
	FSMSystem _gameFsm;
	ChallengeClient _client;
	
	SimulationConfig _simulationConfig;
	MinigameConfiguration _minigameConfig;
	/// <summary>
	/// Set at the end of InitCoroutine's Facebook wait. InitState polls it to proceed, and
	/// OnApplicationPause ignores events until it is true.
	/// </summary>
	bool _initialized = false;	
	/// <summary>
	/// Makes CheckVersion send its request at most once per run.
	/// </summary>
	bool _versionChecked = false;
	/// <summary>
	/// Set true in Awake. When it is false, CheckForUpdates skips the data download and raises
	/// SyncState instead of LoadData.
	/// </summary>
	bool _checkForUpdates = true;
	AppNotifications _notifications;
	GameEvents _gameEvents;
	/// <summary>
	/// Holds the state or scene being left. The load and unload coroutines set it, and LoadMainMenu
	/// clears it to null.
	/// </summary>
	string _lastState;
	static GameManager _instance;
	
	public GameObject hostSelectionPrefab;
	
	public AtlasDatabase AtlasDB;
	
	float lastSaveTime;
	
	/// <summary>
	/// On non-Android platforms this returns Unity's device identifier. On Android it tries the
	/// advertising ID first, then Settings.Secure "android_id", and finally Unity's identifier.
	/// Each bridge call sits in a try block that swallows exceptions, so any failure falls through
	/// to the next source.
	/// </summary>
	public static string GetDeviceID() 
	{
		if(Application.platform != RuntimePlatform.Android)
			return SystemInfo.deviceUniqueIdentifier;
		
		AndroidJavaClass  unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
		
		try 
		{		
	  		AndroidJavaClass info = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
	  		AndroidJavaObject adInfo = info.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", activity);
			
			// When the user has limited ad tracking, the advertising ID is skipped and the method
			// moves on to android_id.
			if(!adInfo.Call<bool>("isLimitAdTrackingEnabled"))
		    	return adInfo.Call<string>("getId").ToString();
		}
		catch(Exception) 
		{ }
		
		try 
		{		
			AndroidJavaObject cr = activity.Call<AndroidJavaObject>("getContentResolver");
			
			AndroidJavaClass secCl = new AndroidJavaClass("android.provider.Settings$Secure");
			
			return secCl.CallStatic<string>("getString", cr, "android_id");
		}
		catch(Exception) 
		{ }
		
		return SystemInfo.deviceUniqueIdentifier;
	}	
	
	public static GameManager Instance {
		get { return _instance; }
	}
	
	public SimulationConfig BattleConfig {
		get { return _simulationConfig; }
	}
	
	public MinigameConfiguration MinigameConfig {
		get { return _minigameConfig; }
	}
	
	public FSMSystem FSM {
		get { return _gameFsm; }
	}
	
	public GameEvents Events {
		get {return _gameEvents;}
	}
	
	public string LastState {
		get { return _lastState; }
	}
	
	/// <summary>
	/// Set false in Start. It becomes true at the end of InitCoroutine, or when
	/// CheckServerConnection completes.
	/// </summary>
	public bool serviceInitialized {
		get;
		set;
	}	
	
	public AppNotifications Notifications {
		get { return _notifications; }
	}
	
	/// <summary>
	/// The loading screen is shown without tips and with hideOnLevelLoaded false, so it stays up
	/// after the arena scene loads. LoadMatchCommand.IsCompleted reads that screen's active flag.
	/// </summary>
	public void LoadSimulation (SimulationConfig config)
	{	
		JukeBox.Get().FadeOutMusic(true);
		ShowLoadingScreen(false, false);
		StartCoroutine(LoadSimulationCoroutine(config));
	}
	
	public void LoadMinigame(MinigameConfiguration configuration)
	{
		JukeBox.Get().FadeOutMusic(true);
		ShowLoadingScreen(false, false);
		StartCoroutine(LoadMinigameCoroutine(configuration));
	}
	
	/// <summary>
	/// Restores normal time scale and the system sleep setting. It stores that setting in
	/// sleepTimeout so a later resume restores the same value. Audio is muted here, and
	/// UnloadMinigameCoroutine sets the volume back to 1 once the main menu has loaded.
	/// </summary>
	public void UnloadMinigame ()
	{
		Time.timeScale = 1.0f;
		ShowLoadingScreen(false, false);
		sleepTimeout = SleepTimeout.SystemSetting;
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		
		StartCoroutine("UnloadMinigameCoroutine");
		AudioListener.volume = 0f;
	}
	
	public void UnloadLoadSimulation ()
	{
		Time.timeScale = 1.0f;
		ShowLoadingScreen(false, false);
		sleepTimeout = SleepTimeout.SystemSetting;
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		
		StartCoroutine("UnloadSimulationCoroutine");
		AudioListener.volume = 0f;
	}

	/// <summary>
	/// Awake runs before any Start, so other objects' Start methods can already use Instance.
	/// DontDestroyOnLoad keeps this object and its state machine alive across every scene load.
	/// </summary>
	void Awake()
	{	
		EventPublisher.CreateInstance();
		ClientConfig.Load();
		DontDestroyOnLoad(gameObject);
		_gameFsm = new FSMSystem(this);
		_gameEvents = new GameEvents();
		_notifications = new AppNotifications();
		_checkForUpdates = true;	
		_lastState = null;
		
		_instance = this;
	}
	
	/// <summary>
	/// The server error handler is hooked up before InitServices. The state machine is built before
	/// StartGame so that the "Init" state it starts in is already registered.
	/// </summary>
	void Start ()
	{	
		serviceInitialized = false;
		
		// Needs a scene object named "ChallengeClient". If Find returns null, GetComponent throws
		// a NullReferenceException.
		_client = GameObject.Find("ChallengeClient").GetComponent<ChallengeClient>();
		_client.ServerError += OnServerError;
		
		InitServices();
		BuildStateMachine();
		
		StartGame();
	}
	
	/// <summary>
	/// Ticks the state machine and then the singletons that are updated from here. Dirty local
	/// player data is saved on the same frame it becomes dirty.
	/// </summary>
	void Update () {
		if (_gameFsm != null)
			_gameFsm.Update ();
		
		PlayerData playerData = PlayerData.Instance;
		UIManager uiMan = UIManager.Instance;
		TrainingManager training = TrainingManager.Instance;
		CharacterManager cm = CharacterManager.Instance;
		FacebookWrapper fb = FacebookWrapper.Instance;
		EventPublisher ep = EventPublisher.Instance;
		TimerManager tm = TimerManager.Instance;
		
		if ((playerData != null) && playerData.LocalData.IsDirty()) {
			playerData.SaveLocalData();
		}
			
		// GetKey stays true for every frame the key is held. RequestExitApplication's
		// exitingApplication guard is what keeps this to a single quit dialog.
		if (uiMan != null && !uiMan.IsLoadingScreenActive && Input.GetKey (KeyCode.Escape) && !uiMan.PopupShown()) {
			RequestExitApplication();
		}
		
		if (training != null) training.Update ();
		
		if (cm != null) cm.Update ();
		
		if (fb != null) fb.Update ();
		
		if (ep != null) ep.Update ();
		
		if (tm != null) tm.Update ();
	}
	
	/// <summary>
	/// The sleep mode last chosen by the unload methods, reapplied when the app resumes from pause.
	/// </summary>
	private int sleepTimeout = SleepTimeout.SystemSetting;
	//Buffer for actions that need to be executed during the next update call, needed because
	//and action could queue other actions
	CircularQueue<Action> mActionQueue = new CircularQueue<Action> (128);
	
	public void ExecuteLate(Action action)
	{
		mActionQueue.Enqueue(action);
	}
	
	/// <summary>
	/// Delegates compare equal when they share target and method. A method group on the same object
	/// is therefore queued once, but two separately created lambdas are not treated as duplicates.
	/// </summary>
	public void ExecuteLateOnlyOnce(Action action)
	{
		if (!mActionQueue.Contains(action))
			mActionQueue.Enqueue(action);
	}
	
	/// <summary>
	/// The loop checks Empty before each dequeue. Actions queued by an action running here
	/// therefore run in this same drain, and null entries are skipped.
	/// </summary>
	void LateUpdate ()
	{
		while (!mActionQueue.Empty()) 
		{
			Action action = mActionQueue.Dequeue();
			if (action != null)
				action();
		}
	}
	
	/// <summary>
	/// PlayerData is created and loaded from prefs first. All other singletons are then created,
	/// and only after that are GameDatabase, SocialServices and the input filter initialized.
	/// </summary>
	void InitServices()
	{	
		PlayerData.CreateInstance ();
		PlayerData.Instance.Player.LoadFromPrefs(null);
		
		TextManager.CreateInstance ();
		GameDatabase.CreateInstance ();
		CharacterManager.CreateInstance ();
		MiniGameManager.CreateInstance ();
		ChallengeManager.CreateInstance ();
		TournamentManager.CreateInstance ();
		MissionManager.CreateInstance ();
		BettingManager.CreateInstance ();
		RewardManager.CreateInstance ();
		Reachability.CreateInstance ();
		AdsManager.CreateInstance ();
		TimerManager.CreateInstance ();
		TrainingManager.CreateInstance();
		InAppPurchase.CreateInstance();
		Placements.CreateInstance();
		RateUs.CreateInstance ();
		FacebookWrapper.CreateInstance ();
		
		GameDatabase.Instance.Init();
		SocialServices.Init();
		UIInputFilter.InitFilter();
	}
	
	public void StartGame()
	{
		_gameFsm.Start("Init");
	}
	
	/// <summary>
	/// On pause, the two reminders are cancelled and rescheduled at 3 and 7 days from now, but only
	/// if notification permission was asked. On resume, the stored sleepTimeout is reapplied. In
	/// both cases dirty local data is saved and the pause is forwarded to AdsManager.
	/// </summary>
	void OnApplicationPause(bool paused) {		
		if (!_initialized) return;
		
		if (paused) {			
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			if (AppNotifications.HasAskedPermission())
			{
				// Cancelling before scheduling means each pause replaces the pending reminders
				// instead of adding more.
				AppNotifications.CancelLocal("DayReminder3");
				AppNotifications.CancelLocal("DayReminder5");
				
				AppNotifications.ScheduleLocal("DayReminder3", TextManager.GetText("TXT_local_notif_title"),
			               					TextManager.GetText("TXT_local_notif_body_reminder"),
			                    				DateTime.UtcNow.AddDays(3));
				AppNotifications.ScheduleLocal("DayReminder5", TextManager.GetText("TXT_local_notif_title"),
			               					TextManager.GetText("TXT_local_notif_body_reminder"),
			                    				DateTime.UtcNow.AddDays(7));
			}
		} else {
			// Restores the value last set by the unload methods.
			Screen.sleepTimeout = sleepTimeout;
		}
		
		if ((PlayerData.Instance != null) && PlayerData.Instance.LocalData.IsDirty()) {
			PlayerData.Instance.SaveLocalData();
		}
		
		AdsManager.OnApplicationPause(paused);
	}
	
	/// <summary>
	/// "LoginSuccess" moves StartScreen or Signin on to CheckForUpdate.
	/// </summary>
	public void PlayerSignedIn() {
		_gameFsm.OnEvent("LoginSuccess");
	}
	
	/// <summary>
	/// Pings the main server URL and then the alternative one. When a finished request carries no
	/// error, the server at currentServer becomes ServerUrl. The HTTP callback runs off the main
	/// thread and only writes status fields; OnUpdate polls those fields and raises state machine
	/// events. requestObject and the server list are static, so they are shared by every instance.
	/// </summary>
	public class CheckServerConnection : FSMState
	{
		internal class RequestStatus
		{
			public HttpWebRequest request;
			public int currentServer;
			public int status; // 0 - done / 1 - in progress
			public string error = null;
			
			/// <summary>
			/// Index 0 gets the first label and any other index the second. The labels are used
			/// only in analytics events.
			/// </summary>
			public string GetServerName()
			{
				if (currentServer == 0) return "GOOGLE";
				else return "AWS";
			}
			
			public bool done {
				get {
					return status == 0;
				}
			}
			
			/// <summary>
			/// Moves to the next server. With two servers, a failure on index 0 makes currentServer
			/// 1, which is less than 2, so a new ping is sent. A failure on index 1 makes it 2,
			/// which sets the index to -1, clears the shared requestObject and returns false so
			/// OnUpdate calls CheckFailed. If starting the ping throws, the request is marked done
			/// with an error and the method returns false.
			/// </summary>
			public bool ProcessNextInQueue()
			{
				currentServer++;
				if (currentServer < cascadeServerTest.Count) {
					Analytics.SendDesignEvent (Analytics.EventArea.GP, "CHECKCONN", GetServerName(), "TRY");
					try {
						return SendPing ();
					} catch (Exception) {						
						DbgUtil.Error ("unable to start ping request");
						status = 0;
						error = "unable to start ping";
						currentServer = -1;
						return false;
					}
				} else {
					currentServer = -1;
					requestObject = null;
					DbgUtil.Error ("---CHECKCONN CANNOT CONTACT SERVERS---");
					return false;
				}
			}

			public bool SendPing()
			{
				String url;
				// Nothing is inserted between the list entry and API_VERSION, so any separator
				// must come from one of those two strings.
				url = "http://" + cascadeServerTest[currentServer] + ClientConfig.Instance.API_VERSION + "/ping";
				Analytics.SendDesignEvent(Analytics.EventArea.GP, "CHECKCONN", GetServerName(), "PING");
				request = WebRequest.Create (url) as HttpWebRequest;
				request.AllowAutoRedirect = false;
				request.ContentType = HttpUtility.ContentTypeToWeb (HttpContentType.Form);
				request.AutomaticDecompression = DecompressionMethods.None;
				request.Method = HttpUtility.GetMethodName (HttpVerb.Get);
				// The callback receives this RequestStatus as its async state and runs on a
				// thread-pool thread.
				request.BeginGetResponse(new AsyncCallback (CheckServerConnection.AsyncResponseCallback), this);
				status = 1;
				return true;
			}
		}
		
		/// <summary>
		/// StartCheck refills this list with two entries on every check: the main URL at index 0
		/// and the alternative at index 1.
		/// </summary>
		static readonly List<string> cascadeServerTest = new List<string>(4);

		/// <summary>
		/// Any handled outcome sets status to 0 so OnUpdate sees the request as done. A 200
		/// response leaves error untouched. A non-200 response or a WebException sets error.
		/// </summary>
		static void AsyncResponseCallback(IAsyncResult ar)
		{
			RequestStatus status = ar.AsyncState as RequestStatus;
			try
			{
				HttpWebResponse response = status.request.EndGetResponse(ar) as HttpWebResponse;
				if (response != null)
				{
					if (response.StatusCode == HttpStatusCode.OK) {
						Analytics.SendDesignEvent(Analytics.EventArea.GP, "CHECKCONN", status.GetServerName(), "SUCCESS");
						status.status = 0;
					} else {
						if ((response.StatusCode == HttpStatusCode.NotFound) ||
						    (response.StatusCode == HttpStatusCode.RequestTimeout) ||
						    (response.StatusCode == HttpStatusCode.ServiceUnavailable)||
						    (response.StatusCode == HttpStatusCode.BadGateway)) {
							DbgUtil.Error("---CHECKCONN Unable to contact or service unavailable: {0}",  response.StatusCode);
						} else {
							DbgUtil.Error("---CHECKCONN Unknow failure status code: {0}",  response.StatusCode);
						}
						Analytics.SendDesignEvent(Analytics.EventArea.GP, "CHECKCONN", status.GetServerName(), "FAIL");
						status.error = "unable to contact host";
						status.status = 0;
					}
				}
			}
			catch(WebException exception)
			{
				DbgUtil.Error ("WebException: {0}", exception.Message);
				// A WebException carrying a response means the server answered with an error
				// status. It is still counted as a failure.
				if (exception.Response != null) {
						DbgUtil.Warning("Got exception but server contacted... hmm what to do?");
				}
				Analytics.SendDesignEvent(Analytics.EventArea.GP, "CHECKCONN", status.GetServerName(), "FAIL");
				status.error = "got exception";
				status.status = 0;
			}
		}

		/// <summary>
		/// Without an alternative URL there is nothing to choose between, so the check completes at
		/// once and no ping is sent. Without internet, the NoConnection state is pushed, and OnPop
		/// restarts the check after a successful retry.
		/// </summary>
		private void StartCheck()
		{
			if (ChallengeClient.Instance.AlternativeUrl == null) {
				CheckCompleted();
				return;
			}
			if (!Reachability.hasInternetConnection()) {
				GameManager.Instance.NoInternetConnection();
				return;
			}
			
			cascadeServerTest.Clear ();
			cascadeServerTest.Add(ChallengeClient.Instance.ServerUrl);
			cascadeServerTest.Add(ChallengeClient.Instance.AlternativeUrl);

			requestObject = new RequestStatus();
			requestObject.SendPing();
		}		
		
		/// <summary>
		/// Runs when the NoConnection state pushed above it is popped, so the check starts over.
		/// </summary>
		public override void OnPop ()
		{
			StartCheck ();
		}
		
		public override void OnEnter ()
		{
			StartCheck();
		}
		
		/// <summary>
		/// Waits until a request exists, has been started and has finished.
		/// </summary>
		public override void OnUpdate ()
		{
			if (requestObject == null) return;
			if (requestObject.request == null) return;
			if (!requestObject.done) return;
			
				if(string.IsNullOrEmpty(requestObject.error)) {
					ChallengeClient.Instance.ServerUrl = cascadeServerTest[requestObject.currentServer];
					CheckCompleted();
				} else {
					// if we have another server in the queue of server to try, sent request to it
					if (!requestObject.ProcessNextInQueue()) {
						CheckFailed();
					}
				}
		}
		
		void CheckCompleted()
		{
			GameManager._instance.serviceInitialized = true;
			if (requestObject != null) {
				Analytics.SendDesignEvent(Analytics.EventArea.GP, "CHECKCONN", "USE_SERVER", requestObject.GetServerName());
			}
			requestObject = null;
			FSM.OnEvent("Proceed");
		}
		
		/// <summary>
		/// Clears ServerUrl and shows the 503 dialog through OnServerError, but still raises
		/// "Proceed".
		/// </summary>
		void CheckFailed()
		{
			ChallengeClient.Instance.ServerUrl = null;
			requestObject = null;
			GameManager._instance.OnServerError(503);
			Analytics.SendDesignEvent(Analytics.EventArea.GP, "CHECKCONN", "NO_SERVERS");
			FSM.OnEvent("Proceed");
		}
		
		private static RequestStatus requestObject = null;				
	}
	
	/// <summary>
	/// Starts a simulation load. IsCompleted reports whether the loading screen is active, and
	/// LoadSimulation shows that screen before its coroutine starts.
	/// </summary>
	public sealed class LoadMatchCommand : GameEventAction
	{
		private SimulationConfig mConfig;
		
		public LoadMatchCommand(SimulationConfig config) {
			mConfig = config;
		}
		
		public override void Execute(GameEventsTrigger trigger) {
			GameManager.Instance.LoadSimulation(mConfig);
		}

		public override bool IsCompleted ()
		{
			return UIManager.Instance.IsLoadingScreenActive;
		}
	}
	
	public sealed class LoadMinigameCommand : GameEventAction
	{
		private MinigameConfiguration mConfig;
		
		public LoadMinigameCommand(MinigameConfiguration config) {
			mConfig = config;
		}
		
		public override void Execute(GameEventsTrigger trigger) {
			GameManager.Instance.LoadMinigame(mConfig);
		}

		public override bool IsCompleted ()
		{
			return UIManager.Instance.IsLoadingScreenActive;
		}
	}
	
	/// <summary>
	/// Shows the loading screen with tips and keeps it up across scene loads. When the update
	/// check's callback fires, "LoadData" moves to LoadGameData.
	/// </summary>
	class CheckForUpdates : FSMState
	{
		public override void OnEnter ()
		{
			GameManager._instance.ShowLoadingScreen(true, false);
			if (_instance._checkForUpdates) {
				GameDatabase.CheckForUpdates (OnFilesLoaded);
			} else {
				FSM.OnEvent ("SyncState");
			}
		}
		
		void OnFilesLoaded ()
		{
			FSM.OnEvent ("LoadData");
		}
	}
	
	/// <summary>
	/// Runs entirely inside OnEnter. The database loads first because the currency ratio below
	/// reads its Configuration. Localization dictionaries are loaded next, then unused assets are
	/// released before "Proceed" moves to IAPInit.
	/// </summary>
	class LoadGameData : FSMState
	{
		public override void OnEnter ()
		{		
			GameDatabase.Instance.Load ();
			AdsManager.Instance.LoadConf();
			CharacterManager.Instance.Initialize();
			ChallengeManager.Instance.Initialize();
			TournamentManager.Instance.Initialize();
			TrainingManager.Instance.Initialize();
			RewardManager.Instance.Initialize();
			MissionManager.Instance.Initialize();
			RateUs.Instance.Initialize(PlayerData.Instance);
			TimerHelper.InitTimeFormats();
			VirtualCurrency.SetConversionRatio (GameDatabase.Instance.Configuration.coinsBucksRatio);
			
			TextManager.Instance.LoadDictionary ("LOC_Generic.txt");
			TextManager.Instance.LoadDictionary ("LOC_ItemsCategories.txt");
			TextManager.Instance.LoadDictionary ("LOC_Items.txt");
			TextManager.Instance.LoadDictionary ("LOC_TrainingCategories.txt");
			TextManager.Instance.LoadDictionary ("LOC_ChallengeCategories.txt");
			TextManager.Instance.LoadDictionary ("LOC_Training.txt");
			TextManager.Instance.LoadDictionary ("LOC_Minigames.txt");
			TextManager.Instance.LoadDictionary ("LOC_Challenges.txt");
			TextManager.Instance.LoadDictionary ("LOC_Missions.txt");
			TextManager.Instance.LoadDictionary ("LOC_Nations.txt");
			TextManager.Instance.LoadDictionary ("LOC_Feedbacks.txt");
			TextManager.Instance.LoadDictionary ("LOC_Tournaments.txt");
			
			Resources.UnloadUnusedAssets();
			
			FSM.OnEvent ("Proceed");
		}
	}
	
	/// <summary>
	/// Batches the server sync commands into one composite command posted through the client. The
	/// client is looked up with FindObjectOfType rather than read from the cached _client.
	/// </summary>
	class SyncGameState : FSMState
	{	
		public override void OnEnter ()
		{
			ChallengeClient challengeClient = (ChallengeClient)FindObjectOfType(typeof (ChallengeClient));
			AsyncCompositeCommand syncStateCommand = new AsyncCompositeCommand ();			
			syncStateCommand.AddCommand (PlayerData.Instance.Syncronize ());
			syncStateCommand.AddCommand (RewardManager.Instance.Syncronize ());
			syncStateCommand.AddCommand (CharacterManager.Instance.SynchronizeCharacters ());
			syncStateCommand.AddCommand (CharacterManager.Instance.SynchronizeMarket());
			syncStateCommand.AddCommand (ChallengeManager.Instance.Syncronize ());
			syncStateCommand.AddCommand (BettingManager.Instance.Synchronize ());
			syncStateCommand.AddCommand (Placements.Instance.RequestContents());
			syncStateCommand.OnComplete += HandleGameDataSyncOnComplete;
			challengeClient.Post (syncStateCommand);
		}
		
		/// <summary>
		/// Local data and the character selection are applied only after the server sync finishes.
		/// Facebook analytics are sent only on the first Facebook login, and "Proceed" moves to
		/// SyncTournament.
		/// </summary>
		void HandleGameDataSyncOnComplete (AsyncCommand command)
		{
			PlayerData.Instance.LoadLocalData();
			CharacterManager.Instance.LoadSelection();
			PlayerData.Instance.Tutorial.SyncState();
			PlayerData.Instance.CheckFeatureUnlocked();
			Analytics.SetCustomData ();
			if (_instance._client.FirstFBLogin) {
				Analytics.SendFTE ("FBLogin", false);
				if (PlayerData.Instance.Player.invitedByUser != null) {
					Analytics.SendDesignEvent (Analytics.EventArea.GP, "FRIENDS", "InviteNew", "Accepted");
				}
			}
			AdsManager.PrecacheOffers();
			FSM.OnEvent ("Proceed");
		}
	}
	
	/// <summary>
	/// Stays in this state until the tournament status callback arrives.
	/// </summary>
	class FetchTournament : FSMState
	{

		public override void OnEnter ()
		{		
			TournamentManager.Instance.Status (OnStatusRetrieved);
		}
		
		void OnStatusRetrieved () {
			FSM.OnEvent ("Proceed");
		}
	}
	
	/// <summary>
	/// The main menu load runs as a coroutine on the manager, and LoadMainMenu sets the MainMenu
	/// state once the scene has loaded.
	/// </summary>
	class LoadGameState : FSMState
	{
		public override void OnEnter ()
		{		
			_instance.StartCoroutine (_instance.LoadMainMenu ());			
		}
	}
	
	/// <summary>
	/// Clears UI history and loads the Signin scene. From there, "LoginSuccess" moves to
	/// CheckForUpdate.
	/// </summary>
	class SigninState : FSMState
	{		
		public override void OnEnter ()
		{
			UIManager.Instance.ResetHistory();			
			Application.LoadLevelAsync ("Signin");			
		}
	}
	
	/// <summary>
	/// NoInternetConnection pushes this state and pauses the client. Leaving the state resumes the
	/// client.
	/// </summary>
	class NoConnection : FSMState
	{
		public override void OnEnter ()
		{
		}
		
		public override void OnExit ()
		{
			_instance._client.Resume();
		}
	}
	
	/// <summary>
	/// Requires a "UIRoot" object with a "BC_StartScreen" child; a missing object throws a
	/// NullReferenceException. OnUpdate raises "Proceed" once InitCoroutine sets _initialized.
	/// </summary>
	class InitState : FSMState
	{	
		public override void OnEnter ()
		{
			TextManager.Instance.Initialize();

			GameObject uiRoot = GameObject.Find ("UIRoot");
			Transform bcLoadingAnim = uiRoot.transform.FindChild ("BC_StartScreen");
			bcLoadingAnim.gameObject.SetActive(true);
			
			_instance.StartCoroutine (_instance.InitCoroutine ());
		}
		
		public override void OnUpdate ()
		{
			if (GameManager._instance._initialized)
				FSM.OnEvent ("Proceed");
		}
	}
	
	/// <summary>
	/// Resets with the loading screen set to hide on the next level load. Waiting for the end of
	/// the frame lets the screen render before the state reset. The machine then jumps to Signin
	/// with SetState instead of a transition.
	/// </summary>
	class ResetState : FSMState
	{
		public override void OnEnter ()
		{
			Time.timeScale = 1f;
			_instance.ShowLoadingScreen(false, true);
			_instance.StartCoroutine (ResetCoro());
		}
		
		IEnumerator ResetCoro ()
		{
			yield return new WaitForEndOfFrame();
			_instance.Reset ();
			FSM.SetState ("Signin");
		}
	}
	
	/// <summary>
	/// Raises "Proceed" at once if purchasing is already initialized. Otherwise it starts
	/// initialization and polls for it each update.
	/// </summary>
	class InitIAP : FSMState
	{
		public override void OnEnter ()
		{
			if (!InAppPurchase.Instance.isInitialized) {
				InAppPurchase.Instance.Initialize();
			} else {
				FSM.OnEvent ("Proceed");
			}
		}
		
		public override void OnUpdate ()
		{
			if (InAppPurchase.Instance.isInitialized) {
				FSM.OnEvent("Proceed");
			}
		}
	}
	
	/// <summary>
	/// Fulfils pending purchases one at a time, from the end of the list. Each consumed callback
	/// starts the next, and a failure drops the rest. A null or empty list proceeds immediately,
	/// and OnPurchaseSuccess does not advance.
	/// </summary>
	class IAPCheckPendingTransactions : FSMState, PurchaseProductDelegate
	{
		List<OnePF.Purchase> purchasesToRestore;
		
		public override void OnEnter ()
		{
			purchasesToRestore = InAppPurchase.Instance.GetPurchasedSkus ();
			
			if (purchasesToRestore != null) {
				ProcessNext ();
			} else {
				RestoreCompleted ();
			}
		}
		
		void ProcessNext ()
		{
			if (purchasesToRestore.Count > 0) {
				// Taking the last item means RemoveAt shifts no elements.
				var purchase = purchasesToRestore[purchasesToRestore.Count-1];
				purchasesToRestore.RemoveAt (purchasesToRestore.Count-1);
				InAppPurchase.Instance.FullFillPurchase (purchase, "moneyshop", this);
			} else {
				RestoreCompleted ();
			}
		}
		
		void StopRestore()
		{
			purchasesToRestore.Clear();
			FSM.OnEvent("Proceed");
		}

		void RestoreCompleted ()
		{
			FSM.OnEvent ("Proceed");
		}
		
		public void OnPurchaseFailed (OnePF.SkuDetails skuDetails, InAppPurchaseResult result)
		{
			StopRestore ();	
		}

		public void OnPurchaseConsumed (OnePF.SkuDetails skuDetails)
		{
			ProcessNext();	
		}

		public void OnPurchaseSuccess (OnePF.SkuDetails skuDetails, BC_Json.JsonObject response)
		{
			
		}
	}
	
	public void ShowServerErrorDialog()
	{
		UIManager.ShowErrorDialog (TextManager.GetText("ERR_server_generic"), null, gameObject, "OnExitApplication");
	}
	
	/// <summary>
	/// The state is pushed only when it is not already current, so repeated connection errors show
	/// one retry dialog. The client is paused on every call.
	/// </summary>
	public void NoInternetConnection ()
	{
		if (_gameFsm.CurrentStateID != "NoConnection") {
			_gameFsm.Push ("NoConnection");		
			UIManager.ShowErrorDialog (TextManager.GetText ("ERR_no_connection"), TextManager.GetText("TXT_retry"), _instance.gameObject, "OnExitApplication", "OnRetryConnection");
		}
		_instance._client.Pause();
	}
	
	/// <summary>
	/// While still offline, the same dialog is shown again. Otherwise, popping leaves NoConnection,
	/// whose OnExit resumes the client.
	/// </summary>
	void OnRetryConnection (GameObject btn)
	{
		if (!Reachability.hasInternetConnection())
			UIManager.ShowErrorDialog (TextManager.GetText ("ERR_no_connection"), TextManager.GetText("TXT_retry"), _instance.gameObject, "OnExitApplication", "OnRetryConnection");
		else
			_gameFsm.Pop();
	}
	
	/// <summary>
	/// -100, 600 and 601 are app-specific codes, and the rest are HTTP statuses. For example, 502
	/// falls to the default case: it logs "ERROR:ERROR_502" and shows the generic dialog, whose
	/// button exits the app. Only 600 leads to a reset instead of an exit.
	/// </summary>
	void OnServerError(int error)
	{
		switch (error){
		//No Connection
		case -100:
			Analytics.SendDesignEvent(Analytics.EventArea.NULL,"ERROR:NO_CONNECTION");			
			NoInternetConnection();
			break;
		//Data changed
		case 600:
			Analytics.SendDesignEvent(Analytics.EventArea.NULL,"ERROR:DATA_CHANGED");
			UIManager.ShowErrorDialog (TextManager.GetText("ERR_data_changed"), null, gameObject, "OnDataChanged");
			break;
		//Version changed
		case 601:
			Analytics.SendDesignEvent(Analytics.EventArea.NULL,"ERROR:VERSION_CHANGED");
			UIManager.ShowDialogMessage (TextManager.GetText("TXT_version_update"), gameObject, "DownloadNewVersion", "OnExitApplication");
			break;
		//Server Unavailable
		case 503:
			Analytics.SendDesignEvent(Analytics.EventArea.NULL,"ERROR:SERVER_UNAVAILABLE");
			UIManager.ShowErrorDialog (TextManager.GetText("ERR_service_not_avail"), null, gameObject, "OnExitApplication");
			break;
		//Request Timeout
		case 408:
			Analytics.SendDesignEvent(Analytics.EventArea.NULL,"ERROR:TIMEOUT");
			UIManager.ShowErrorDialog (TextManager.GetText("ERR_service_not_avail"), null, gameObject, "OnExitApplication");			
			break;
		//Unauthorized Connection
		case 401:
		case 403:
			Analytics.SendDesignEvent(Analytics.EventArea.NULL,"ERROR:AUTH_ERROR");
			UIManager.ShowErrorDialog (TextManager.GetText("ERR_samefbexpired"), null, gameObject, "OnExitApplication");			
			break;
		//Bad request or not found
		case 400:
		case 404:
			Analytics.SendDesignEvent(Analytics.EventArea.NULL,"ERROR:ERROR_400");
			UIManager.ShowErrorDialog (TextManager.GetText("ERR_server_generic"), null, gameObject, "OnExitApplication");			
			break;
		//General Error
		default:
			Analytics.SendDesignEvent(Analytics.EventArea.NULL,"ERROR:ERROR_"+error.ToString());
			UIManager.ShowErrorDialog (TextManager.GetText("ERR_server_generic"), null, gameObject, "OnExitApplication");
			break;
		}
	}
	
	/// <summary>
	/// The first call sends GET /check_version with the callback attached and returns true. Every
	/// later call sends nothing and returns false.
	/// </summary>
	public bool CheckVersion (Action<AsyncCommand> onVersionUpToDate)
	{
		if (!_versionChecked) {
			_versionChecked = true;
			ChallengeCommand comm = new ChallengeCommand (HttpVerb.Get, "/check_version");
			comm.OnComplete += onVersionUpToDate;
			comm.Send ();
			return true;
		}
		return false;
	}
	
	private void DownloadNewVersion (GameObject dlg)
	{
		exitingApplication = true;
		Application.Quit();
		Application.OpenURL (ClientConfig.GetStoreLink());
	}

	/// <summary>
	/// Shared by RequestExitApplication, Exit and DownloadNewVersion so that quitting starts once.
	/// Only OnExitCancel clears it.
	/// </summary>
	bool exitingApplication = false;
	
	public void RequestExitApplication ()
	{
		if (!exitingApplication) {
			exitingApplication = true;
			UIManager.ShowDialogMessage(TextManager.GetText("TXT_quit_application"), gameObject, "OnExitConfirm", "OnExitCancel");
		}
	}
	
	void OnExitCancel(GameObject dlg)
	{
		exitingApplication = false;		
	}
	
	void OnExitConfirm(GameObject dlg)
	{
		Application.Quit ();
	}
	
	public void Exit()
	{
		if (!exitingApplication) {
			exitingApplication = true;
		    Application.Quit ();
		}
	}
	
	/// <summary>
	/// Last chance to save dirty local data before the process ends.
	/// </summary>
	void OnApplicationQuit()
	{
		if ((PlayerData.Instance != null) && PlayerData.Instance.LocalData.IsDirty()) {
			PlayerData.Instance.SaveLocalData();
		}
	}
	
	void OnExitApplication(GameObject dlg)
	{
		Exit();
	}
	
	/// <summary>
	/// Pushes the Reset state. OnDataChanged calls this from the 600 error dialog.
	/// </summary>
	public void ResetGame()
	{
		FSM.Push ("Reset");	
	}
	
	void OnDataChanged(GameObject dlg)
	{
		ResetGame();	
	}

	/// <summary>
	/// Stores the config for BattleConfig and prefetches an ad. It sets the Simulation state once
	/// the async load finishes, then waits for OnLevelWasLoaded.
	/// </summary>
	IEnumerator LoadSimulationCoroutine (SimulationConfig config)
	{
		_simulationConfig = config;
		AdsManager.Prefetch (AdsManager.TAG_KORECOVERY);
		UIManager.Instance.ResetHistory();
		_lastState = "MainMenu";
		yield return Application.LoadLevelAsync ("Arena");
		_gameFsm.SetState ("Simulation");
		while (!levelLoaded) yield return null;
	}
	
	IEnumerator LoadMinigameCoroutine (MinigameConfiguration config)
	{
		_minigameConfig = config;
		UIManager.Instance.ResetHistory();
		_lastState = "MainMenu";
		// The scene name comes from the configuration's minigameType.
		yield return Application.LoadLevelAsync(config.gameInfo.miniParams.minigameType);
		_gameFsm.SetState ("Minigame");
		while (!levelLoaded) yield return null;
	}

	/// <summary>
	/// MainMenu is set only after OnLevelWasLoaded, so the state starts in a fully loaded scene.
	/// </summary>
	IEnumerator LoadMainMenu ()
	{
		UIManager.Instance.ResetHistory();
		_lastState = null;
		yield return Application.LoadLevelAsync("MainMenu");
		while (!levelLoaded) yield return null;
		_gameFsm.SetState ("MainMenu");
	}
	
	/// <summary>
	/// Waits one extra frame after the scene load before restoring audio and entering MainMenu.
	/// </summary>
	IEnumerator UnloadSimulationCoroutine ()
	{
		UIManager.Instance.ResetHistory();
		_lastState = "Arena";
		yield return Application.LoadLevelAsync ("MainMenu");
		while (!levelLoaded) yield return null;
		yield return null;
		AudioListener.volume = 1f;
		_gameFsm.SetState ("MainMenu");
	}	
	
	IEnumerator UnloadMinigameCoroutine ()
	{
		UIManager.Instance.ResetHistory();
		_lastState = "Minigame";
		yield return Application.LoadLevelAsync ("MainMenu");
		while (!levelLoaded) yield return null;
		AudioListener.volume = 1f;
		_gameFsm.SetState ("MainMenu");
	}
	
	void OnLevelLoaded ()
	{}
	
	bool hideLoadingOnLevelLoaded = true;
	bool levelLoaded = false;

	/// <summary>
	/// Unity calls this after each scene load. It releases the load coroutines' wait, hides the
	/// loading screen unless the last ShowLoadingScreen call asked to keep it, and forces a garbage
	/// collection.
	/// </summary>
	void OnLevelWasLoaded()
	{
		levelLoaded = true;
		if (hideLoadingOnLevelLoaded) {
			UIManager.Instance.HideLoadingScreen ();
		}
		GC.Collect ();
	}
	
	/// <summary>
	/// Clears levelLoaded, so it must run before each LoadLevelAsync, or a coroutine could pass its
	/// wait on an earlier load's flag.
	/// </summary>
	void ShowLoadingScreen (bool enableTips, bool hideOnLevelLoaded = true)
	{
		UIManager.Instance.ShowLoadingScreen(enableTips);
		hideLoadingOnLevelLoaded = hideOnLevelLoaded;
		levelLoaded = false;
	}	
	
	/// <summary>
	/// Clears every manager's session state, pending client commands, timers and game events.
	/// ResetState calls this before returning to Signin.
	/// </summary>
	void Reset()
	{
		UIManager.Instance.ResetHistory();
		TrainingManager.Instance.ResetState();
		MiniGameManager.Instance.ResetState();
		MissionManager.Instance.ResetState();
		CharacterManager.Instance.ResetState();
		RewardManager.Instance.ResetState();
		PlayerData.Instance.ResetState();
		ChallengeManager.Instance.ResetState();
		BettingManager.Instance.ResetState();
		FacebookWrapper.FriendsCache.ResetState ();
		RateUs.Instance.ResetState();
		ChallengeClient.Instance.ResetCommandQueue();
		TimerManager.Instance.ResetTimers();
		TournamentManager.Instance.Reset();
		_gameEvents.Clear();
	}
	
	/// <summary>
	/// Waits up to 5 seconds of real time for Facebook to become ready. If it is ready after 2
	/// seconds, the loop exits then; at 5 seconds it logs an error and continues anyway.
	/// FBInitComplete is called in both cases. _initialized is set before the remaining steps so
	/// InitState can proceed on its next update.
	/// </summary>
	IEnumerator InitCoroutine ()
	{	
		// realtimeSinceStartup ignores timeScale, so the timeout holds even if time is scaled.
		float fbTimer = Time.realtimeSinceStartup;
		if (FacebookWrapper.Instance != null)
		{
			while (!FacebookWrapper.Instance.IsReady)
			{
				if (Time.realtimeSinceStartup - fbTimer >= 5f)
				{
					DbgUtil.Error ("INIT_ERROR - FB");
					break;
				}
				
				yield return null;
			}
			FacebookWrapper.Instance.FBInitComplete ();
		}		

		_instance._initialized = true;

		CheckForObb();		
		
		yield return null;

		if (!SocialServices.Authenticated)
			SocialServices.Authenticate (null);
		
		UIDrawCall.PrecacheCommonShaders();
		
		yield return null;
		
		_instance.serviceInitialized = true;
	}	

	/// <summary>
	/// Android only. If either the main or the patch expansion file path is missing, a download is
	/// started.
	/// </summary>
	void CheckForObb()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			string path = GooglePlayDownloader.GetExpansionFilePath();			
			
			if( path == null )
				Debug.LogError("External storage not available!");
			else 
			{
				string mainFile = GooglePlayDownloader.GetMainOBBPath(path);
				string patchFile = GooglePlayDownloader.GetPatchOBBPath(path);
				
				if( (mainFile == null) || (patchFile == null) )
				{	
					GooglePlayDownloader.FetchOBB();
				}
			}
		}
	}
	
	/// <summary>
	/// Transitions are registered as source, event, unused argument and target. MainMenu,
	/// Simulation and Minigame have no transitions and are entered through SetState from the
	/// coroutines. Reset and NoConnection are pushed. StartScreen is a plain state that waits for
	/// "LoginSuccess".
	/// </summary>
	void BuildStateMachine ()
	{		
		_gameFsm.AddState ("Init", new InitState ());
		_gameFsm.AddState ("StartScreen", new FSMState ());
		_gameFsm.AddState ("Signin", new SigninState ());
		_gameFsm.AddState ("CheckForUpdate", new CheckForUpdates ());
		_gameFsm.AddState ("IAPInit", new InitIAP ());
		_gameFsm.AddState ("IAPRestore", new IAPCheckPendingTransactions ());
		_gameFsm.AddState ("SyncGameState", new SyncGameState ());
		_gameFsm.AddState ("SyncTournament", new FetchTournament ());
		_gameFsm.AddState ("LoadGameData", new LoadGameData ());
		_gameFsm.AddState ("LoadingGame", new LoadGameState ());
		_gameFsm.AddState ("NoConnection", new NoConnection ());
		_gameFsm.AddState ("Reset", new ResetState ());		
		
		_gameFsm.AddState ("MainMenu", FSMState.Empty);
		_gameFsm.AddState ("Simulation", FSMState.Empty);
		_gameFsm.AddState ("Minigame", FSMState.Empty);
		
		_gameFsm.AddTransition ("Init", "Proceed", null, "StartScreen");
		_gameFsm.AddTransition ("StartScreen", "LoginSuccess", null, "CheckForUpdate");
		_gameFsm.AddTransition ("Signin", "LoginSuccess", null, "CheckForUpdate");
		_gameFsm.AddTransition ("CheckForUpdate", "LoadData", null, "LoadGameData");
		_gameFsm.AddTransition ("CheckForUpdate", "SyncState", null, "SyncGameState");
		_gameFsm.AddTransition ("LoadGameData", "Proceed", null, "IAPInit");
		_gameFsm.AddTransition ("IAPInit", "Proceed", null, "IAPRestore");
		_gameFsm.AddTransition ("IAPRestore", "Proceed", null, "SyncGameState");
		_gameFsm.AddTransition ("SyncGameState", "Proceed", null, "SyncTournament");
		_gameFsm.AddTransition ("SyncTournament", "Proceed", null, "LoadingGame");
		
	}
}
