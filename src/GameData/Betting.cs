using System;
using System.Collections.Generic;
using BC_Json;

/// <summary>
/// The day's bets: {matches: [BettingMatch], results: [BetResult], completed, unlockDate}; a match
/// with a result is played. New bets come once unlockDate has passed after all are played.
/// </summary>
public class BettingData : JsonParsable
{
	List<BettingMatch> matches = new List<BettingMatch>();
	public DateTime completed;
	public DateTime unlockDate;

	public void ParseFromJSON(object data)
	{
		JsonObject json = data as JsonObject;
		matches = json.ParseListFromJSON<BettingMatch>("matches") ?? new List<BettingMatch>();
		List<BetResult> results = json.ParseListFromJSON<BetResult>("results");
		if (results != null)
			results.ForEach(SetBetResult);
		completed = json.ParseTime("completed");
		unlockDate = json.ParseTime("unlockDate");
	}

	public int MatchCount
	{
		get { return matches.Count; }
	}

	public BettingMatch GetMatch(int index)
	{
		return matches[index];
	}

	public BettingMatch GetBetMatchById(string matchId)
	{
		return matches.Find(m => m.matchId == matchId);
	}

	public int GetMatchIndex(string matchId)
	{
		return matches.FindIndex(m => m.matchId == matchId);
	}

	public bool CompletedAllBettings
	{
		get { return matches.TrueForAll(m => m.played); }
	}

	public void SetBetResult(BetResult result)
	{
		BettingMatch match = GetBetMatchById(result.matchId);
		if (match != null)
			match.played = true;
	}

	/// <summary>
	/// Seconds until new bets can come; 0 when they can now.
	/// </summary>
	public int GetRemainingTimeBeforeNewBetting()
	{
		if (unlockDate == DateTime.MinValue)
			return 0;
		return Math.Max(0, DateTimeUtils.CeilDeltaSeconds(unlockDate, ChallengeClient.Now));
	}

	/// <summary>
	/// The wait still left, in percent of the whole wait from completed to unlockDate.
	/// </summary>
	public int GetRemainingTimePercent()
	{
		float total = DateTimeUtils.DeltaSeconds(unlockDate, completed);
		if (total <= 0f)
			return 0;
		return UnityEngine.Mathf.Clamp(UnityEngine.Mathf.CeilToInt(100f * GetRemainingTimeBeforeNewBetting() / total), 0, 100);
	}

	public void ReduceUnlockTime(int seconds)
	{
		if (unlockDate != DateTime.MinValue)
			unlockDate = unlockDate.AddSeconds(-seconds);
	}
}

/// <summary>
/// The outcome of a bet: {matchId, gain, winner}.
/// </summary>
public class BetResult : JsonParsable
{
	public string matchId;
	public int gain;
	public string winner;

	public void ParseFromJSON(object data)
	{
		JsonObject json = data as JsonObject;
		if (json == null)
			return;
		matchId = json.ParseString("matchId");
		gain = json.ParseInt("gain", 0);
		winner = json.ParseString("winner");
	}
}
