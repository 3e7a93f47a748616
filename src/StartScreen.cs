/*
 * Runs the start screen's sign-in flow as a small state machine. Start wires the buttons and
 * subscriptions, then either waits for services or shows the UI at once. Pressing Start sends a
 * register, link or login request chosen from the saved profile and the Facebook state. The
 * ChallengeClient success and failure events then move the state on.
 */
using UnityEngine;
using FSA;

public class StartScreen: MonoBehaviour, EventPublisher.Listener {

	public GameObject btnFbLogin;
	public GameObject btnStart;
	public GameObject fbPicture;
	public GameObject fbLoginIncentive;
	public GameObject fbLoginBonus;
	public GameObject txtLoading;

	private UISpinner spinner;

    #region start state operation
	/// <summary>
	/// INIT_SERVICES is 0, so it is also the default. In CHECK_GAME_VERSION, REGISTER_ACCOUNT,
	/// LINK_ACCOUNT and SIGNIN a request is pending, and Update does nothing.
	/// </summary>
	enum InternalState {
		INIT_SERVICES = 0,
		CHECK_GAME_VERSION,
		REGISTER_ACCOUNT,
		SIGNIN,
		LINK_ACCOUNT,
		SIGNED_IN,
		END
    }

	InternalState currentState;
    #endregion

	#region UIReactions
	private void Start () {
		btnStart.AddComponent<UIEventListener>().onClick = OnStartClicked;
		btnFbLogin.AddComponent<UIEventListener>().onClick = OnFbLoginClicked;

		ChallengeClient.Instance.SigninFailed += HandleSigninFailed;
		ChallengeClient.Instance.SigninSuccess += HandleSigninSuccess;		
		EventPublisher.Register(this, GameEvent.FB_LOGINEVENT, GameEvent.FB_LOGOUTEVENT);

		spinner = new UISpinner();

		// When services are already up, the version check is skipped and the flow goes straight to
		// END with the UI shown.
		if (!GameManager.Instance.serviceInitialized) {
			ShowUI(false);
			InitServices();
		}
		else {
            ShowUI(true);
			ChangeState(InternalState.END);
		}
	}

	/// <summary>
	/// Removes the handlers Start added to the singletons, and hides a spinner that a pending
	/// request left showing.
	/// </summary>
	void OnDestroy() {
		if (ChallengeClient.Instance != null) {
			ChallengeClient.Instance.SigninFailed -= HandleSigninFailed;
			ChallengeClient.Instance.SigninSuccess -= HandleSigninSuccess;
		}
		if (Singleton<EventPublisher>.Instance != null) {
			EventPublisher.Unregister(this);
		}

		if (spinner != null) {
			spinner.Hide();
		}
	}

	void OnFbLoginClicked(GameObject btn) {
		if (!FacebookWrapper.isLoggedIn) {
			Singleton<FacebookWrapper>.Instance.Login();
		}
		else {
			Singleton<FacebookWrapper>.Instance.Logout();
		}
	}

	void ShowUI(bool show) {

		if (!show) {
			btnStart.SetActive(false);
			btnFbLogin.SetActive(false);
			txtLoading.SetActive(true);
			fbLoginIncentive.SetActive(false);
		}
		else {
			btnStart.SetActive(true);
			txtLoading.SetActive(false);
			UpdateFbButton();
		}
	}

	void UpdateFbButton() {
		btnFbLogin.SetActive(true);

		if (!FacebookWrapper.isLoggedIn) {
			UITools.SetLocalizedText(btnFbLogin, "TXT_fb_connect");
			fbPicture.SetActive(false);
			fbLoginIncentive.SetActive(true);
			fbLoginBonus.SetActive(false);
		}
		else {
			fbPicture.SetActive(true);
			fbPicture.GetComponent<FbPicture>().SetPictureForProfile(FacebookWrapper.CurrentUser);
			fbLoginBonus.SetActive(false);
			fbLoginIncentive.SetActive(false);
			UITools.SetLocalizedText(btnFbLogin, "TXT_fb_change");
		}

	}
	#endregion

	public void OnPublisherEvent(GameEvent mask, params object[] args) {
		if (mask == GameEvent.FB_LOGINEVENT) {
			UpdateFbButton();
		}
		else if (mask == GameEvent.FB_LOGOUTEVENT) {
			UpdateFbButton();
		}
	}


    private void OnStartClicked(GameObject go)
	{
		// currentState is not checked here, so each press shows the spinner and sends a new
		// request.
		spinner.Show();
		SigninUser();
	}

	#region StateMachine
	private void Update () {
		switch(currentState) {
		case InternalState.INIT_SERVICES:
			// Polled every frame until services are ready. The version check then runs once,
			// because it moves the state out of INIT_SERVICES.
			if (GameManager.Instance.serviceInitialized) {
				spinner.Hide();
				CheckGameVersion();				
			}
			break;
        case InternalState.CHECK_GAME_VERSION:
            break;
        case InternalState.REGISTER_ACCOUNT:
            break;
        case InternalState.LINK_ACCOUNT:
            break;
        case InternalState.SIGNIN:
            break;
        // Reached after HandleSigninSuccess, so PlayerSignedIn runs on the next Update and runs
        // only once, since the state becomes END right after.
        case InternalState.SIGNED_IN:
            GameManager.Instance.PlayerSignedIn();
            ChangeState(InternalState.END);
            break;
        default:
			break;
		}
	}
    
    private void ChangeState(InternalState state) {
		currentState = state;
	}
    #endregion

    #region Flow steps
    private void InitServices() {
		ChangeState(InternalState.INIT_SERVICES);
		spinner.Show();
	}

	private void SigninUser() {
        // An invalid saved player registers a new account. If Facebook is logged in, a profile
        // with no Facebook ID links, the same ID logs in without an invitation, and a different ID
        // logs in with the accepted invitation. Otherwise the saved user ID and nonce sign in
        // anonymously.
        if (!Singleton<PlayerData>.Instance.Player.IsValid)
        {
			string invitation = Singleton<FacebookWrapper>.Instance.GetAcceptedInvitation();
			ChallengeClient.Instance.RegisterNewUser(FacebookWrapper.CurrentUser, FacebookWrapper.accessToken, invitation);
			ChangeState(InternalState.REGISTER_ACCOUNT);
        }
        else if (FacebookWrapper.isLoggedIn)
        {
			if (string.IsNullOrEmpty(Singleton<PlayerData>.Instance.Player.fbUserID)) {
				UserProfile prof = Singleton<PlayerData>.Instance.Player;
				string invitation = Singleton<FacebookWrapper>.Instance.GetAcceptedInvitation();
				ChallengeClient.Instance.LinkWithFB(FacebookWrapper.CurrentUser, FacebookWrapper.accessToken, prof.userID, prof.nonce, invitation);
				ChangeState(InternalState.LINK_ACCOUNT);
            }
			else if (FacebookWrapper.CurrentUser == Singleton<PlayerData>.Instance.Player.fbUserID)
            {
				ChallengeClient.Instance.LoginWithFB(FacebookWrapper.CurrentUser, FacebookWrapper.accessToken, null);
				ChangeState(InternalState.SIGNIN);
            }
            else
            {
				string invitation = Singleton<FacebookWrapper>.Instance.GetAcceptedInvitation();
				ChallengeClient.Instance.LoginWithFB(FacebookWrapper.CurrentUser, FacebookWrapper.accessToken, invitation);
				ChangeState(InternalState.SIGNIN);
            }
        }
        else
        {
			// user is anonymous
			ChallengeClient.Instance.LoginWithUserId(Singleton<PlayerData>.Instance.Player.userID, Singleton<PlayerData>.Instance.Player.nonce);
			ChangeState(InternalState.SIGNIN);
        }
	}

	private void CheckGameVersion() {
		ChangeState(InternalState.CHECK_GAME_VERSION);
		// VersionUpToDate is passed as the callback. When CheckVersion returns false, it is called
		// at once with null, so the UI is shown either way.
		if (!GameManager.Instance.CheckVersion(VersionUpToDate)) {
			VersionUpToDate(null);
		}
	}

	private void VersionUpToDate(AsyncCommand cmd) {
		// Update Ui if necessary
		ShowUI(true);
		ChangeState(InternalState.END);
	}
	#endregion
	
	#region Callbacks
	private void HandleSigninFailed(int result)
	{
		spinner.Hide();
		// Every result except FB_USER_MISMATCH shows the same alert and ends the flow. A mismatch
		// leaves the state at SIGNIN and asks whether to switch profile.
		switch(result) {
		case ChallengeClient.Result.INVALID_SERVER_RESPONSE:
		case ChallengeClient.Result.INVALID_XTOKEN:
		case ChallengeClient.Result.USER_ASSOCIATED_WITH_FB:
		case ChallengeClient.Result.FAILED:
			UIManager.ShowLocalizedAlert("ERR_fb_connect", null, "OnDialogClosed");
			EndFlow();
			break;
		case ChallengeClient.Result.FB_USER_MISMATCH:
			// Your profile is associated with another facebook account
			UIManager.ShowDialogMessage(TextManager.GetText("WRN_profile_change"), this.gameObject, "OnChangeProfileConfirm", "OnChangeProfileCancel");
			break;
		default:
			UIManager.ShowLocalizedAlert("ERR_fb_connect", null, "OnDialogClosed");
			EndFlow();
			break;

		}
	}

	private void HandleSigninSuccess()
	{
		spinner.Hide();
		ChangeState(InternalState.SIGNED_IN);
	}

	void EndFlow() {
		btnFbLogin.SetActive(true);
		spinner.Hide();
		ChangeState(InternalState.END);
	}

	void OnChangeProfileCancel(GameObject go) {
		Singleton<FacebookWrapper>.Instance.Logout();
	}

	void OnChangeProfileConfirm(GameObject go) {
		string invitation = Singleton<FacebookWrapper>.Instance.GetAcceptedInvitation();
		// Retries the Facebook login with the accepted invitation, and the result comes back
		// through the same sign-in events.
		ChallengeClient.Instance.LoginWithFB(FacebookWrapper.CurrentUser, FacebookWrapper.accessToken, invitation);
		ChangeState(InternalState.SIGNIN);
	}

	#endregion
}
