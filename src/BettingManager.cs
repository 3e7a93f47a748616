/*
 * Singleton holding the betting state: the day's match list, the running bet activity, the
 * challenge built from it, the selected match and the tutorial flag. Synchronize returns a command
 * that loads the list and the running bet from the server. AskNew and Unlock fetch a new daily
 * list and announce it with BETTING_UNLOCKED. StartBetMatch must run before CurrentChallenge is
 * read, and OnBetCompleted clears the running bet and writes its result into the list.
 */
using UnityEngine;
using System;
using BC_Json;

public class BettingManager : Singleton<BettingManager>
{
	BettingData bettingData;
	BetActivity currentActivity;
	Challenge currentChallenge;
	BettingMatch lastSelectedMatch;
	bool bettingTutorial;

	public BettingManager()
	{
		bettingData = null;
		currentChallenge = null;
		currentActivity = null;
		bettingTutorial = false;
	}

	public void ResetState()
	{
		bettingData = null;
		currentChallenge = null;
		currentActivity = null;
		lastSelectedMatch = null;
		bettingTutorial = false;
	}

	public BettingMatch selectedMatch { 
		get { return lastSelectedMatch; } 
		set { lastSelectedMatch = value; }
	}

	public BettingData Betting 
	{
		get { return bettingData; }
		// Replacing the list clears the selection, since the old match object is not in the new
		// list and BettingList compares matches by reference.
		set { selectedMatch = null; bettingData = value; }
	}

	public int GetRemainingTimeBeforeNewBetting()
	{
		if (bettingData != null)
		{
			return bettingData.GetRemainingTimeBeforeNewBetting();
		}
		return 0;
	}

	/// <summary>
	/// Needs bettingData loaded. The selection becomes whatever match the list returns for the
	/// activity's match id.
	/// </summary>
	public void SetCurrentMatch( BetActivity activity )
	{
		lastSelectedMatch = bettingData.GetBetMatchById( activity.matchId );
	}

	public int GetMatchIndex( BettingMatch bet )
	{
		return bettingData.GetMatchIndex( bet.matchId );
	}

	public int GetMatchIndex( string betId )
	{
		return bettingData.GetMatchIndex( betId );
	}

	public bool HasRunningChallenge()
	{
		return (currentActivity != null);
	}

	//am I done with bettings the daily sequence?
	public bool AllBettingsCompleted
	{
		get 
		{ 
			return bettingData != null && bettingData.CompletedAllBettings;
		}
	}

	/// <summary>
	/// The tutorial runs exactly while the player's total bet count is zero. IsTutorialRunning only
	/// returns the value cached here, so callers call this first.
	/// </summary>
	public bool UpdateTutorialStatus()
	{
		bettingTutorial = (PlayerData.Instance.Stats[GameStats.Field.totalBetting] == 0);
		return bettingTutorial;
	}

	public bool IsTutorialRunning
	{
		get {return bettingTutorial;}
	}
		
	//
	// synchronization
	//

	public AsyncCommand Synchronize()
	{
		AsyncCommand command = new GetBettingActivity();
		command.OnComplete += OnDataReceived;
		return command;
	}

	/// <summary>
	/// Each key is applied only when present and non-null, so a reply without "current" keeps the
	/// previous activity rather than clearing it.
	/// </summary>
	void OnDataReceived( AsyncCommand command )
	{
		var json = command.GetJsonObject();
		if ( json.ContainsKey("betting") && json["betting"] != null)
		{
			bettingData = new BettingData();
			bettingData.ParseFromJSON( json["betting"] );
		}
		if ( json.ContainsKey("current") && json["current"] != null)
		{
			currentActivity = new BetActivity();
			currentActivity.ParseFromJSON( json["current"] );
		}
	}

	public void ResetCurrentChallenge()
	{
		currentActivity = null;
		currentChallenge = null;
		bettingTutorial = false;
	}

	public Challenge CurrentChallenge
	{
		get { return currentChallenge; }
	}

	public BetActivity Activity
	{
		get { return currentActivity; }
	}

	/// <summary>
	/// Replaces both the running activity and CurrentChallenge. The seed is passed to the
	/// constructor and also set on MatchSeed.
	/// </summary>
	public void StartBetMatch(BetActivity activity)
	{
		currentActivity = activity;
		currentChallenge = new Challenge(currentActivity.matchSeed, currentActivity.fighter1, currentActivity.fighter2);
		currentChallenge.MatchSeed = currentActivity.matchSeed;
		currentChallenge.show_action = true;
		currentChallenge.MakeCurrentBattle(0, false, true);
	}

	/// <summary>
	/// The completion and unlock dates change only when num_completed equals the list's match
	/// count, as with 3 of 3. In every case the result is recorded in the list.
	/// </summary>
	public void OnBetCompleted(JsonObject jsonData)
	{
		ResetCurrentChallenge();
		int numCompleted = jsonData.ParseInt("num_completed");
		if ( numCompleted == bettingData.MatchCount )
		{
			bettingData.completed = jsonData.ParseTime("completed");
			bettingData.unlockDate = jsonData.ParseTime("unlock_date");
		}

		BetResult betResult = new BetResult();
		betResult.ParseFromJSON( jsonData["results"] );
		bettingData.SetBetResult( betResult );
	}

	//
	// update userDate
	// winner , gain , played , skipped
	//
	public void OnBetResults( object data , bool skipped )
	{
		if ( currentActivity == null )
		{
			return;
		}
		BetResult betResult = new BetResult();
		betResult.ParseFromJSON( data );
		currentActivity.matchSkip = skipped;
		currentActivity.seen = true;
		currentActivity.gain = betResult.gain;
		currentActivity.winner = betResult.winner;
		bettingData.SetBetResult( betResult );
	}

	//
	// Skip
	//
	public void Unlock( int percent , DateTime unlockTime )
	{
		var unlock = new UnlockBetting();
		unlock.SetArg("cost.coins", GameActivities.LastPrice.coins);
		unlock.SetArg("cost.gems", GameActivities.LastPrice.gems);
		unlock.SetArg("percent", percent );
		unlock.SetArg("unlock_time", DateTimeUtils.ToTimeStamp(unlockTime));
		unlock.Send();

		unlock.OnComplete += delegate (AsyncCommand obj) {
			var json = obj.GetJsonObject();
			ServerBalance balance = ServerBalance.ParseFromJSON (json);
			GameActivities.ApplyPriceCost ("QuickSkip", "BettingRefresh", balance);

			Analytics.SendValueEvent(Analytics.EventArea.GP , "BET_QUICK" , "Buy");
			OnDailyBettingReceived ( json );
		};		
	}

	public AsyncCommand AskNew()
	{
		var start = new NewDailyBetting();
		start.OnComplete += delegate(AsyncCommand obj) {
			OnDailyBettingReceived( obj.GetJsonObject() );
		};
		start.Send();

		return start;
	}
		
	/// <summary>
	/// The local variable shadows the field. The list goes through the Betting setter so the
	/// selection is cleared, and then listeners are notified.
	/// </summary>
	void OnDailyBettingReceived( JsonObject jsonData )
	{
		var bettingData = jsonData.ParseFromJSON<BettingData>( "daily_bets" );
		BettingManager.Instance.Betting = bettingData;
		EventPublisher.Instance.notifyEvent(GameEvent.BETTING_UNLOCKED);
	}
}
