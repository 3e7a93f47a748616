// Stand-in for the Fuse SDK (FuseSDK, FuseMisc): the session starts, but no ad or offer is ever available.
using System;
using System.Collections.Generic;
using FuseMisc;
using UnityEngine;

namespace FuseMisc
{
	/// <summary>
	/// Preload and show requests are answered on a later frame through PluginLoop, with NOT_READY
	/// and a display failure respectively, while the register and tracking calls have empty bodies
	/// and SessionLoginError is never raised.
	/// </summary>
	public enum FuseError { NOT_READY }
	public enum IAPState { PURCHASED }

	public struct RewardedInfo
	{
	}

	public class IAPOfferInfo
	{
		public string ProductId;
		public float ProductPrice;
		public string ItemName;
		public int ItemAmount;
		public DateTime StartTime;
		public DateTime EndTime;
		public string Metadata;
	}

	public static class Constants
	{
		public const string RewardedAdOptionKey_ShowPreRoll = "FuseRewardedAdOptionKey_ShowPreRoll";
		public const string RewardedAdOptionKey_ShowPostRoll = "FuseRewardedAdOptionKey_ShowPostRoll";
	}
}

public class FuseSDK : MonoBehaviour
{
	public bool registerForPushNotifications;

	public static event Action SessionStartReceived;
	public static event Action<FuseError> SessionLoginError;
	public static event Action<bool, FuseError> AdAvailabilityResponse;
	public static event Action AdWillClose;
	public static event Action<int, int> AdDidShow;
	public static event Action AdFailedToDisplay;
	public static event Action<RewardedInfo> RewardedAdCompletedWithObject;
	public static event Action<IAPOfferInfo> IAPOfferAcceptedWithObject;

	void Start()
	{
		if (SessionStartReceived != null) SessionStartReceived();
	}

	public static void PreloadAdForZoneID(string zoneId)
	{
		PluginLoop.Post(() => { if (AdAvailabilityResponse != null) AdAvailabilityResponse(false, FuseError.NOT_READY); });
	}

	public static bool IsAdAvailableForZoneID(string zoneId) { return false; }

	public static void ShowAdForZoneID(string zoneId, Dictionary<string, string> options)
	{
		PluginLoop.Post(() => { if (AdFailedToDisplay != null) AdFailedToDisplay(); });
	}

	public static bool ZoneHasIAPOffer(string zoneId) { return false; }
	public static IAPOfferInfo GetIAPOfferInfoForZone(string zoneId) { return null; }

	public static void SetRewardedVideoUserID(string userId) { }
	public static void RegisterLevel(int level) { }
	public static void RegisterCurrency(int type, int balance) { }
	public static void RegisterIOSInAppPurchase(string productId, string transactionId, byte[] receipt, IAPState state) { }
	public static void RegisterAndroidInAppPurchase(IAPState state, string token, string productId, string orderId, long purchaseTime, string developerPayload, double price, string currency) { }
}
