using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Platform games service (leaderboard, achievements). Game achievement keys map to platform ids
/// through ZALRINEX_Constants.achievemnts. No games service is available on this platform, so
/// sign-in fails, and reports and screens need a signed-in player.
/// </summary>
public static class SocialServices
{
	private static Dictionary<string, string> _achievements;

	public static bool Authenticated { get; private set; }

	public static void Init()
	{
		_achievements = new Dictionary<string, string>();
		string[] pairs = ZALRINEX_Constants.achievemnts;
		for (int i = 0; i + 1 < pairs.Length; i += 2)
		{
			_achievements[pairs[i]] = pairs[i + 1];
		}
	}

	public static void Authenticate(Action<bool> onDone)
	{
		Authenticated = false;
		Debug.Log("SocialServices: no games service available");
		if (onDone != null)
		{
			onDone(false);
		}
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
			Debug.Log("SocialServices: achievement " + id);
		}
	}

	public static void ReportScore(int score)
	{
		if (Authenticated)
		{
			Debug.Log("SocialServices: score " + score + " on " + ZALRINEX_Constants.LEAD_GLOBAL_AND);
		}
	}

	public static void ShowLeaderboards()
	{
		if (Authenticated)
		{
			Debug.Log("SocialServices: leaderboard " + ZALRINEX_Constants.LEAD_GLOBAL_AND);
		}
	}

	public static void ShowAchievements()
	{
		if (Authenticated)
		{
			Debug.Log("SocialServices: achievements");
		}
	}
}
