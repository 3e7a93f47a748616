/*
 * Wraps the Tapjoy SDK to show an offer wall placement and polls the game server for rewards
 * earned there. Initialize must run first: it subscribes handlers that track connection, user ID
 * registration and placement requests, creating the "OfferWall" placement on the first successful
 * connect. ShowOfferWall shows content only when connected, the user ID is set and content is
 * ready, otherwise starting a reconnect. After the wall is dismissed, RewardQueryCoro polls
 * "/rewards/me/ads" with growing waits and passes any coins or gems to RewardManager; if none
 * arrive, needCheckRewardOnResume lets the next app resume query once more through CheckTapPoints.
 */
using UnityEngine;
using System.Collections;
using TapjoyUnity;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Plugins;
using SimpleJSON;

public class TapjoyProvider {

	/// <summary>
	/// With these defaults RewardQueryCoro makes up to 3 requests, waiting 1, 2 and then 4 seconds
	/// before each.
	/// </summary>
	public int MAX_RETRY = 3;
	public float BACK_OFF_MULITPLIER = 2;
	public float START_QUERY_INTERVAL = 1;

	/// <summary>
	/// Keeps a second polling coroutine from starting while one runs.
	/// </summary>
	private bool queryingForRewad = false;
	private bool needCheckRewardOnResume;

	private TJPlacement offerWall;
	private bool offerWallRequested = false;
	private bool customUserIsSet = false;
	private VirtualCurrency.Credits tapPoints;

	private UISpinner spinner;

	public TapjoyProvider() {
	}

	public void Initialize(){

		tapPoints = new VirtualCurrency.Credits (0, 0);
		needCheckRewardOnResume = true;
		spinner = new UISpinner ();
		queryingForRewad = false;
		needCheckRewardOnResume = false;
		customUserIsSet = false;

		// The handlers are added with +=, so each call to Initialize subscribes them again.
		Tapjoy.OnSetUserIDFailure += (string errorMessage) =>
		{
			Debug.LogError(errorMessage);
			customUserIsSet = false;
		};

		Tapjoy.OnSetUserIDSuccess += () =>
		{
			Debug.LogWarning("SetUserID success");
			customUserIsSet = true;
		};

		// The user ID is registered and content requested only when the game client is logged in;
		// otherwise that waits for a later RegisterUser or Reconnect.
		Tapjoy.OnConnectSuccess += () =>
		{
			Tapjoy.SetDebugEnabled(true);
			if (offerWall == null)
				offerWall = TJPlacement.CreatePlacement("OfferWall");
			Debug.LogWarning("Tapjoy Connected");
			if (ChallengeClient.Instance != null && ChallengeClient.Instance.LoggedIn)
			{
				RegisterUser();
				Precache();
			}
		};

		Tapjoy.OnConnectFailure += () =>
		{
			Debug.LogError("Tapjoy connection failed");
			customUserIsSet = false;
		};

		TJPlacement.OnRequestSuccess += (TJPlacement placement) =>
		{
			offerWallRequested = true;
		};

		// The class is not a MonoBehaviour, so the poll runs on GameManager; content is requested
		// again so the wall can be shown next time.
		TJPlacement.OnContentDismiss += (TJPlacement placement) =>
		{
			AudioListener.pause = false;
			
			if (!queryingForRewad)
			{
				GameManager.Instance.StartCoroutine(RewardQueryCoro());
			}
			
			offerWall.RequestContent();
		};
		
		TJPlacement.OnContentShow += (TJPlacement placement) =>
		{
			AudioListener.pause = true;
		};

		TJPlacement.OnRequestFailure += (TJPlacement placement, string error) =>
		{
			Debug.LogErrorFormat("Unable to request offerwall. {0}", error);
			offerWallRequested = false;
		};
	}

	public bool isConnected {
		get {
			return Tapjoy.IsConnected;
		}
	}

	public bool ShouldCheckForReward {
		get 
		{
			return Tapjoy.IsConnected && needCheckRewardOnResume && !queryingForRewad;
		}
	}

	/// <summary>
	/// When disconnected the user flag is cleared, because OnConnectSuccess sets the ID again after
	/// connecting; when connected, content is re-requested only if available but not yet ready.
	/// </summary>
	public void Reconnect() {
		if (!Tapjoy.IsConnected) {
			customUserIsSet = false;
			Tapjoy.Connect();
		} else {
			RegisterUser ();
			if (offerWall != null && offerWall.IsContentAvailable () && !offerWall.IsContentReady ())
				offerWall.RequestContent ();
		}
	}

	public bool CanShowOfferwall() {
		if (Tapjoy.IsConnected
			&& this.offerWall != null 
			&& this.offerWall.IsContentAvailable() 
			&& this.customUserIsSet)
		{
			return true;
		}
		else
			return false;
	}

	/// <summary>
	/// The result arrives through OnSetUserIDSuccess or OnSetUserIDFailure, which set
	/// customUserIsSet.
	/// </summary>
	public void RegisterUser() {
		if (!customUserIsSet)
			Tapjoy.SetUserID(PlayerData.Instance.Player.userID.ToString());
	}

	public void Precache() {
		if (offerWall != null)
			offerWall.RequestContent();
	}

	public bool ShowOfferWall() {
		if (Tapjoy.IsConnected) {
			if (offerWall != null 
				&& customUserIsSet
				&& offerWall.IsContentAvailable() 
				&& offerWall.IsContentReady()) {
				offerWall.ShowContent();
				return true;
			}
			Reconnect();
			return false;
		}

		DbgUtil.Error("Tapjoy not connected. Retry connection");
		Tapjoy.Connect();
		return false;
	}

	/// <summary>
	/// A single request; a reward with coins or gems clears the resume check and is granted at
	/// once.
	/// </summary>
	public void CheckTapPoints() {
		ChallengeCommand cmd = new ChallengeCommand(HttpVerb.Get,"/rewards/me/ads");
		cmd.background = true;
		cmd.OnComplete += (obj) => {
			tapPoints.ParseFromJSON(cmd.Result);
			if (tapPoints.coins > 0 || tapPoints.gems > 0) {
				needCheckRewardOnResume = false;
				Singleton<RewardManager>.Instance.AddAdsReward(tapPoints);
			}
		};
		cmd.Send();
	}

	public void OnApplicationPause(bool paused) {
		if (!paused && Reachability.hasInternetConnection() && ShouldCheckForReward) {
			CheckTapPoints();
		}
	}

	/// <summary>
	/// tapPoints is reset first so a stale reward is not granted again. Each attempt waits, then
	/// yields every frame until the request completes; the loop stops on a reward or a failed
	/// request, and the wait doubles only after a successful empty reply.
	/// </summary>
	private IEnumerator RewardQueryCoro() {
		queryingForRewad = true;
		tapPoints = new VirtualCurrency.Credits (0, 0);
		float queryTimer = START_QUERY_INTERVAL;
		int numRetry = MAX_RETRY;

		yield return new WaitForEndOfFrame();
		
		spinner.Show();

		while (--numRetry >=0) {
			yield return new WaitForSeconds(queryTimer);
			ChallengeCommand cmd = new ChallengeCommand(HttpVerb.Get,"/rewards/me/ads");
			cmd.background = true;
			cmd.Send();
			while (!cmd.IsCompleted)
			{
				yield return null;
			}
			
			if (cmd.IsSuccess)
			{
				tapPoints.ParseFromJSON(cmd.Result);
				if (tapPoints.coins > 0 || tapPoints.gems > 0) break;
				queryTimer *=BACK_OFF_MULITPLIER;
			}
			else
				break;
		}
		
		if (tapPoints.coins > 0 || tapPoints.gems > 0)
		{
			needCheckRewardOnResume = false;
			Singleton<RewardManager>.Instance.AddAdsReward(tapPoints);
		}
		else 
			needCheckRewardOnResume = true;
		spinner.Hide();
		queryingForRewad = false;
	}
}
