/*
 * Shows ads through FuseSDK and an offer wall through TapjoyProvider, with a tag object per ad
 * zone that decides whether that zone may show. Start builds the Fuse object, the Tapjoy provider
 * and the tags, registers the tags in tagList, then subscribes to FuseSDK events; LoadConf must
 * come after Start because ParseConfiguration fills tags created there. ShowTag records currentTag
 * and resets the outcome flags, and the Fuse callbacks later update isShowingAd,
 * lastVideoCompleted and lastAdFailed, which callers read through IsVideoCompleted and IsFailed.
 * In the editor no Fuse call is made and every shown ad ends in a simulated failure one frame
 * later.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using OnePF;
using FuseMisc;
using TapjoyUnity;
using SimpleJSON;

public class AdsManager : SingletonMonobehavior<AdsManager> {
	//tags
	public const string TAG_BOOSTS = "49b2e88e";
	public const string TAG_ENERGY = "7f241354";
	public const string TAG_FIGHTITEMS = "67dfb22f";
	public const string TAG_KORECOVERY = "672f7c6";
	public const string TAG_PREMATCH = "57112c30";
	public const string TAG_QUICKSKIP = "34664ccd";

	TapjoyProvider tapjoy;
	Offers offers;

	/// <summary>
	/// Outcome of the latest ShowTag; currentTag is set by ShowTag and cleared by the close or
	/// failure callback, and callbacks arriving with a null currentTag only update isShowingAd and
	/// audio.
	/// </summary>
	bool lastVideoCompleted;
	bool lastAdFailed;
	string currentTag;

	/// <summary>
	/// Set by Prefetch and cleared by the availability response or a session login error; while
	/// set, further Prefetch calls return without preloading.
	/// </summary>
	bool cachingAd;
	bool sessionStarted;

	public GameObject fusePrefab;
	public event Action onAdOpened;
	public event Action onAdClosed;

	RechargableTag energyTag;
	RechargableTag boostsTag;
	RechargableTag fightItemsTag;
	RechargableTag koRecoveryTag;
	RechargableTag quickSkipTag;

	EventBasedTag matchTag;

	private bool isShowingAd;
	/// <summary>
	/// Passed to every ShowAdForZoneID call, disabling pre-roll and post-roll; the values are the
	/// strings produced by bool.ToString.
	/// </summary>
	private readonly Dictionary<String, String> defaultOpt =
		new Dictionary<String, String> { 
			{ Constants.RewardedAdOptionKey_ShowPreRoll, false.ToString() }, 
			{ Constants.RewardedAdOptionKey_ShowPostRoll, false.ToString() } 
	};

	/// <summary>
	/// Keyed by the tag constants, which double as the Fuse zone IDs; Add throws on a duplicate
	/// name, and the indexer in GetTag throws for a name not added in Start.
	/// </summary>
	private SortedList<string, AdsTag> tagList = new SortedList<string, AdsTag>(10);

	//------- Init methods ------
	void Start () {
		// fusePrefab must be assigned before Start runs.
		GameObject fuseGO = (GameObject)Instantiate(fusePrefab);

		//getReferenceToFuse and turn Notification off on Facebook
		FuseSDK fuseSDK = fuseGO.GetComponent<FuseSDK>();
		if (Application.platform == RuntimePlatform.Android) {
			fuseSDK.registerForPushNotifications = true;
		} else {
			fuseSDK.registerForPushNotifications = false;
		}

		tapjoy = new TapjoyProvider();
		offers = new Offers();

		tapjoy.Initialize();

		lastVideoCompleted = false;
		isShowingAd = false;


		energyTag = new RechargableTag(TAG_ENERGY, true);
		koRecoveryTag = new RechargableTag(TAG_KORECOVERY, true);
		boostsTag = new RechargableTag(TAG_BOOSTS, true);
		fightItemsTag = new RechargableTag(TAG_FIGHTITEMS, true);
		quickSkipTag = new RechargableTag(TAG_QUICKSKIP, true);

		matchTag = new EventBasedTag(TAG_PREMATCH, false);

		offers.MaxTimeToShowPerSession = 1;

		tagList.Add(energyTag.name, energyTag);
		tagList.Add(koRecoveryTag.name,koRecoveryTag);
		tagList.Add(boostsTag.name, boostsTag);
		tagList.Add(fightItemsTag.name, fightItemsTag);
		tagList.Add(matchTag.name, matchTag);
		tagList.Add(quickSkipTag.name, quickSkipTag);

		lastAdFailed = false;
		currentTag = null;

		// Subscribing last means no Fuse callback can reach GetTag before tagList is filled.
		InitAdsSDK();
	}

	/// <summary>
	/// Must run after Start, since ParseConfiguration calls AddConf on the tags Start creates.
	/// </summary>
	public void LoadConf() {
		string conf = Singleton<GameDatabase>.Instance.LoadText("DB_AdsConfig.txt");
		ParseConfiguration(conf);
	}

	public static bool IsShowingAd {
		get {
			return Instance.isShowingAd;
		}
	}

	public static Offers GetOffers() {

		return Instance.offers;
	}

	/// <summary>
	/// The first row is skipped as a header; each later row up to the "Prefight" row gives a
	/// percentage in column 0 (25 becomes 0.25) and an int pair for each of five tags in columns 1
	/// to 10, with missing ints read as 0.
	/// </summary>
	private void ParseConfiguration(string data) {
		SimpleImporter reader = new SimpleImporter(data);
		reader.MoveNext();

		while (reader.MoveNext()) {
			string tag = reader.GetString(0);
			if (tag == "Prefight")
				break;

			float rate = reader.GetFloat(0) / 100f;

			energyTag.AddConf(rate, reader.GetInt(1, 0), reader.GetInt(2, 0));
			
			koRecoveryTag.AddConf(rate, reader.GetInt(3, 0), reader.GetInt(4, 0));

			boostsTag.AddConf(rate, reader.GetInt(5, 0), reader.GetInt(6, 0));

			fightItemsTag.AddConf(rate, reader.GetInt(7, 0), reader.GetInt(8, 0));

			quickSkipTag.AddConf(rate, reader.GetInt(9, 0), reader.GetInt(10, 0));

		}
		// Steps past the "Prefight" row; the next row holds the general pre-match values and the
		// one after it the spender values, both in columns 1 and 2.
		reader.MoveNext();
		matchTag.firstTime = reader.GetInt(1, 0);
		matchTag.rate = reader.GetInt(2, 0);
		reader.MoveNext();
		matchTag.spenderFirstTime = reader.GetInt(1, 0);
		matchTag.spenderRate = reader.GetInt(2, 0);
		matchTag.Init(PlayerData.Instance.Player.segments);
	}

	public static void OnApplicationPause(bool paused ) {
		AdsManager am = AdsManager.Instance;
		if (am == null)
			return;
		if (am.tapjoy != null)
			am.tapjoy.OnApplicationPause(paused);
	}

	/// <summary>
	/// Preloads the empty-ID zone only when offers reports eligibility for the check with argument
	/// true.
	/// </summary>
	public static void PrecacheOffers() {
		if (AdsManager.Instance == null)
			return;
		if (AdsManager.Instance.offers != null && AdsManager.Instance.offers.CheckEligibleForOffers(true))
			FuseSDK.PreloadAdForZoneID(string.Empty);
	}

	/// <summary>
	/// Allows one preload at a time and skips zones that already have an ad; an unknown tag throws
	/// in GetTag.
	/// </summary>
	public static void Prefetch(string tag) {
		if (Instance == null)
			return;
		if (Instance.cachingAd)
			return;

		if (!FuseSDK.IsAdAvailableForZoneID(tag))
		{
			AdsTag at = AdsManager.GetTag(tag);
			Instance.cachingAd = true;
			if (at.rewarded)
				Debug.Log("Precaching rewarded vide: " + at.name); 
			else
				Debug.Log("Precaching tag: " + at.name);
			FuseSDK.PreloadAdForZoneID(at.name);
		}
	}

	/// <summary>
	/// Unlike Prefetch, there is no cachingAd guard, no availability check and no lookup in
	/// tagList.
	/// </summary>
	public static void PrecacheRewardedVideo(string tag) {
		if (Instance == null)
			return;
		
		FuseSDK.PreloadAdForZoneID(tag);
	}

	public static void PrefetchNextMatchIfNeeded() {
		if (Instance == null)
			return;

		var tag = GetTag(TAG_PREMATCH);
		if (tag.shouldShownNextTime()) {
			Prefetch(TAG_PREMATCH);
		}
	}
		
	private void InitAdsSDK() {
		FuseSDK.SessionStartReceived += HandleSessionStartReceived;
		FuseSDK.SessionLoginError += HandleSessionLoginError;
		FuseSDK.AdAvailabilityResponse += HandleAdAvailabilityResponse;
		FuseSDK.AdWillClose += OnAdClosed;
		FuseSDK.AdDidShow += OnAdShow;
		FuseSDK.AdFailedToDisplay += OnAdFailed;
		FuseSDK.RewardedAdCompletedWithObject += HandleRewardedAdCompletedWithObject;
	}

	/// <summary>
	/// The level sent to Fuse is gymPower.current scaled by 100 and floored, so 0.456 becomes 45.
	/// </summary>
	public static void RegisterUser() {
		PlayerData pd = Singleton<PlayerData>.Instance;
		if (pd != null) {
			_instance.tapjoy.RegisterUser();
			_instance.tapjoy.Precache();
			FuseSDK.RegisterLevel(Mathf.FloorToInt(pd.gymPower.current*100f));
		}
	}

	public static void RegisterCurrency(PlayerBalance credits) {
		FuseSDK.RegisterCurrency(0, credits.Coins);
		FuseSDK.RegisterCurrency(1,credits.Gems);
	}

	/// <summary>
	/// Both SDKs get the same scaled value: 1.239 becomes 123.
	/// </summary>
	public static void RegisterLevel(float level) {
		TapjoyUnity.Tapjoy.SetUserLevel(Mathf.FloorToInt(level*100f));
		FuseSDK.RegisterLevel(Mathf.FloorToInt(level*100f));
	}

	/// <summary>
	/// If an ad is already showing, the tag is consumed and the call carries on to the canShow
	/// check instead of returning. The outcome flags are reset first so that IsVideoCompleted and
	/// IsFailed describe only this ad.
	/// </summary>
	public static bool ShowTag(string tag, string extraArgs = null) {
		if (Instance == null)
			return false;

		AdsTag t = GetTag(tag);
		if (Instance.isShowingAd) {
			DbgUtil.Error("tag {0} already in progress. Consuming", tag );
			if (t != null)
			{
				t.consume();
			}
		}
		if (!t.canShow())
			return false;

		Instance.currentTag = tag;
		Instance.lastAdFailed = false;
		Instance.lastVideoCompleted = false;
		Instance.isShowingAd = ShowAd(t, extraArgs);
		return Instance.isShowingAd;
	}

	public static bool AdAvailable(string tag) {
		if (Instance == null)
			return false;
		if (Application.isEditor)
			return true;
		return FuseSDK.IsAdAvailableForZoneID(tag);
	}

	/// <summary>
	/// Needs both the tag's own rule and Fuse availability; TagIsReady checks only the rule.
	/// </summary>
	public static bool CanShowTag(string tag) {
		if (Instance == null)
			return false;

		AdsTag t = GetTag(tag);
		return t.canShow() && AdAvailable(tag);
	}

	//tag is ready to show.
	public static bool TagIsReady(string tag) {
		if (Instance == null)
			return false;

		AdsTag t = GetTag(tag);
		return t.canShow();
	}

	/// <summary>
	/// The event always goes to the pre-match tag, whatever tag is passed.
	/// </summary>
	public static void SignalEvent(string tag) {
		if (Instance == null)
			return;
		AdsTag t = AdsManager.GetTag(TAG_PREMATCH);
		t.onEvent();
	}

	public static bool IsVideoCompleted() {
		if (Instance == null || Application.isEditor) 
			return true;
		else return Instance.lastVideoCompleted;
	}

	public static bool IsFailed() {
		if (Instance == null)
			return false;
		else return Instance.lastAdFailed;
	}

	/// <summary>
	/// Checks only the Tapjoy connection, not placement readiness as
	/// TapjoyProvider.CanShowOfferwall does.
	/// </summary>
	public static bool CanShowOfferWall() {
		return Application.isEditor || Instance.tapjoy.isConnected;
	}

	public static TapjoyProvider Tapjoy {
		get {
			return AdsManager.Instance.tapjoy;
		}
	}

	/// <summary>
	/// Both branches need Fuse to report the zone available; only rewarded zones use customData,
	/// sending the user ID as "userID::customData", so user 42 with "x" gives "42::x".
	/// </summary>
	static bool ShowAd(AdsTag adsTag, string customData= null) {
		if (Application.isEditor) {
			Instance.StartCoroutine(EditorAds());
			return true;
		}

		if (adsTag.rewarded) {
			if (FuseSDK.IsAdAvailableForZoneID(adsTag.name)) {
				if (customData == null)
				{
					FuseSDK.SetRewardedVideoUserID(PlayerData.Instance.Player.userID.ToString());
				}
				else
				{
					FuseSDK.SetRewardedVideoUserID(string.Format("{0}::{1}", PlayerData.Instance.Player.userID, customData));
				}
				FuseSDK.ShowAdForZoneID(adsTag.name, Instance.defaultOpt);
				return true;
			}
			return false;
		}

		if (FuseSDK.IsAdAvailableForZoneID(adsTag.name)) {
			FuseSDK.ShowAdForZoneID(adsTag.name, Instance.defaultOpt);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Yielding one frame lets ShowTag set isShowingAd true before OnAdFailed clears it; calling
	/// OnAdFailed at once would leave isShowingAd true after the failure.
	/// </summary>
	static IEnumerator EditorAds() {
		yield return null;
		Instance.OnAdFailed();
	}

	static AdsTag GetTag(string tag) {
		AdsManager adsManager = AdsManager.Instance;
		return adsManager.tagList[tag];
	}

	/// <summary>
	/// Writes only when the state differs.
	/// </summary>
	void PauseAudio(bool pause)
	{
		if (pause != AudioListener.pause)
			AudioListener.pause = pause; 
	}
	void OnAdShow(int networkId, int mediaType) {
		PauseAudio(true);
		Instance.isShowingAd = true;
		if (currentTag != null && onAdOpened != null) {
			onAdOpened();
		}
	}

	/// <summary>
	/// Consumes the tag's charge; a non-rewarded ad counts as completed on close, while a rewarded
	/// one counts only if HandleRewardedAdCompletedWithObject fired. onAdClosed runs before
	/// currentTag is cleared.
	/// </summary>
	void OnAdClosed() {
		PauseAudio(false);
		
		Instance.isShowingAd = false;
		if (currentTag != null) {
			AdsTag tag = GetTag(currentTag);
			tag.consume();
			if (!tag.rewarded)
				lastVideoCompleted = true;
			lastAdFailed = false;
			if (onAdClosed != null)
				onAdClosed();
			currentTag = null;
		}
	}

	/// <summary>
	/// Unlike a close, a failure does not consume the tag.
	/// </summary>
	void OnAdFailed() {
		Instance.isShowingAd = false;
		if (currentTag != null) {
			lastVideoCompleted = false;
			lastAdFailed = true;
			if (onAdClosed != null)
				onAdClosed();
			currentTag = null;
		}
	}

	void HandleRewardedAdCompletedWithObject(RewardedInfo rewardedInfo) {
		lastVideoCompleted = true;
	}

	/// <summary>
	/// Ends a Prefetch whatever the outcome, so the next Prefetch can preload.
	/// </summary>
	void HandleAdAvailabilityResponse (bool adAvailable, FuseError error)
	{
		cachingAd = false;
	}
		
	void HandleSessionLoginError (FuseError error)
	{
		Debug.Log ("Unable to start session. Error: " + error.ToString ());
		cachingAd = false;
	}

	/// <summary>
	/// IAP registration is attempted here only if InAppPurchase is already initialized.
	/// </summary>
	void HandleSessionStartReceived ()
	{
		Debug.Log ("FuseSDK session started");
		Instance.sessionStarted = true;

		if (Singleton<InAppPurchase>.Instance != null && Singleton<InAppPurchase>.Instance.isInitialized) {
			RegisterIAPForAds(Singleton<InAppPurchase>.Instance.Inventory);
		}
	}

	public static void RegisterIAPForAds(OnePF.Inventory inventory)
	{
		if (!Instance.sessionStarted)
			return;

		if (Application.platform != RuntimePlatform.IPhonePlayer)
			return;
	}

	/// <summary>
	/// Nothing is registered in the editor; on Android the price sent is PriceValue times 0.01, so
	/// 199 becomes 1.99.
	/// </summary>
	public static void RegisterPurchasedProduct(Purchase purchase)
	{
		if (!Application.isEditor) {
			SkuDetails details = Singleton<InAppPurchase>.Instance.Inventory.GetSkuDetails (purchase.Sku);
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				FuseSDK.RegisterIOSInAppPurchase (purchase.ProductId, purchase.OrderId, System.Text.Encoding.UTF8.GetBytes (purchase.Receipt), IAPState.PURCHASED);
			} else if (Application.platform == RuntimePlatform.Android) {
				FuseSDK.RegisterAndroidInAppPurchase (FuseMisc.IAPState.PURCHASED, purchase.Token, purchase.ProductId, purchase.OrderId, purchase.PurchaseTime, purchase.DeveloperPayload, (double)(details.PriceValue * 0.01f), details.CurrencyCode);
			}
		}
	}
}
