// Stand-in for the Tapjoy SDK (TapjoyUnity): it connects, but no offer wall content is ever available.
using System;
using UnityEngine;

namespace TapjoyUnity
{
	/// <summary>
	/// Connect always succeeds a frame later, and SetUserID fails unless that connection has
	/// already been delivered.
	/// </summary>
	public abstract class TapjoyRuntimeCallbacks
	{
		public abstract string GetFyberUserId();
	}

	public static class Tapjoy
	{
		public static event Action OnConnectSuccess;
		public static event Action OnConnectFailure;
		public static event Action OnSetUserIDSuccess;
		public static event Action<string> OnSetUserIDFailure;

		public static bool IsConnected { get; private set; }

		public static void Connect()
		{
			PluginLoop.Post(() =>
			{
				IsConnected = true;
				if (OnConnectSuccess != null) OnConnectSuccess();
			});
		}

		public static void SetDebugEnabled(bool enabled) { }

		public static void SetUserID(string userId)
		{
			PluginLoop.Post(() =>
			{
				if (!IsConnected) { if (OnSetUserIDFailure != null) OnSetUserIDFailure("Tapjoy is not connected"); }
				else if (OnSetUserIDSuccess != null) OnSetUserIDSuccess();
			});
		}

		public static void SetUserLevel(int level) { }
		public static void SetUserCohortVariable(int index, string value) { }
		public static void TrackEvent(string name, long value) { Debug.Log("Tapjoy event " + name + " " + value); }
		public static void TrackPurchase(string productId, string currencyCode, double price, string campaignId) { }
		public static void TrackPurchaseInAppleAppStore(string productId, string currencyCode, double price, string transactionId, string campaignId) { }
		public static void TrackPurchaseInGooglePlayStore(string skuDetails, string purchaseData, string dataSignature, string campaignId) { }
	}

	public class TJPlacement
	{
		public static event Action<TJPlacement> OnRequestSuccess;
		public static event Action<TJPlacement, string> OnRequestFailure;
		public static event Action<TJPlacement> OnContentShow;
		public static event Action<TJPlacement> OnContentDismiss;

		public static TJPlacement CreatePlacement(string name) { return new TJPlacement(); }

		public void RequestContent()
		{
			PluginLoop.Post(() => { if (OnRequestFailure != null) OnRequestFailure(this, "No content available"); });
		}

		public bool IsContentAvailable() { return false; }
		public bool IsContentReady() { return false; }
		/// <summary>
		/// Does nothing and raises neither OnContentShow nor OnContentDismiss.
		/// </summary>
		public void ShowContent() { }
	}
}
