// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): every event goes to the engine log.
using UnityEngine;

namespace GameAnalyticsSDK
{
	/// <summary>
	/// Nothing is queued or sent to the GameAnalytics service as the SDK does, and custom dimension
	/// values are not attached to later events.
	/// </summary>
	public enum GAResourceFlowType { Source, Sink }
	public enum GAProgressionStatus { Start, Complete, Fail }

	public static class GameAnalytics
	{
		static void Log(string what) { Debug.Log("GameAnalytics: " + what); }

		public static void NewDesignEvent(string eventName) { Log("design " + eventName); }
		public static void NewDesignEvent(string eventName, float eventValue) { Log("design " + eventName + " = " + eventValue); }

		public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
		{
			Log(string.Format("business {0} {1} {2}:{3} ({4})", amount, currency, itemType, itemId, cartType));
		}

		public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
		{
			Log(string.Format("resource {0} {1} {2} {3}:{4}", flowType, amount, currency, itemType, itemId));
		}

		public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, int score)
		{
			Log(string.Format("progression {0} {1} score {2}", progressionStatus, progression01, score));
		}

		public static void SetCustomDimension01(string customDimension) { Log("dimension01 " + customDimension); }
		public static void SetCustomDimension02(string customDimension) { Log("dimension02 " + customDimension); }
		public static void SetCustomDimension03(string customDimension) { Log("dimension03 " + customDimension); }
	}
}
