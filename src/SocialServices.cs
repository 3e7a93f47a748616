/*
 * Init must run before ReportAchievement, which otherwise does nothing. The other calls go
 * straight to Unity's Social API and are silently skipped while the local user is not
 * authenticated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's wrapper over the platform's games service (Social: leaderboard, achievements). Game
/// achievement keys map to platform ids through ZALRINEX_Constants.achievemnts; reports and screens
/// need a signed-in player.
/// </summary>
public static class SocialServices
{
	private static Dictionary<string, string> _achievements;

	public static bool Authenticated
	{
		get { return Social.localUser.authenticated; }
	}

	public static void Init()
	{
		_achievements = new Dictionary<string, string>();
		string[] pairs = ZALRINEX_Constants.achievemnts;
		// Reads the array as key, id pairs. With an odd length the last lone key is ignored, and a
		// repeated key keeps its later id.
		for (int i = 0; i + 1 < pairs.Length; i += 2)
		{
			_achievements[pairs[i]] = pairs[i + 1];
		}
	}

	public static void Authenticate(Action<bool> onDone)
	{
		Social.localUser.Authenticate(success =>
		{
			if (onDone != null)
			{
				onDone(success);
			}
		});
	}

	public static void ReportAchievement(string key)
	{
		string id;
		if (_achievements == null || !_achievements.TryGetValue(key, out id))
		{
			return;
		}
		if (Authenticated)
		{
			// 100.0 reports the achievement as fully unlocked.
			Social.ReportProgress(id, 100.0, OnReported);
		}
	}

	public static void ReportScore(int score)
	{
		if (Authenticated)
		{
			Social.ReportScore(score, ZALRINEX_Constants.LEAD_GLOBAL_AND, OnReported);
		}
	}

	public static void ShowLeaderboards()
	{
		if (Authenticated)
		{
			Social.ShowLeaderboardUI();
		}
	}

	public static void ShowAchievements()
	{
		if (Authenticated)
		{
			Social.ShowAchievementsUI();
		}
	}

	/// <summary>
	/// Failed reports are only logged, never retried.
	/// </summary>
	static void OnReported(bool success)
	{
		if (!success)
		{
			Debug.LogWarning("SocialServices: report not delivered");
		}
	}
}
