// Stand-in for the Unity engine: the platform's games service (Social); there is none here, so a sign-in is refused.
using System;

namespace UnityEngine
{
	public static class Social
	{
		public sealed class LocalUser
		{
			public bool authenticated { get { return false; } }

			public void Authenticate(Action<bool> callback)
			{
				Debug.Log("Social: no games service here, sign-in refused");
				if (callback != null) callback(false);
			}
		}

		public static LocalUser localUser { get; } = new LocalUser();

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (callback != null) callback(false);
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			if (callback != null) callback(false);
		}

		public static void ShowAchievementsUI()
		{
		}

		public static void ShowLeaderboardUI()
		{
		}
	}
}
