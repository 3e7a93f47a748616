/*
 * Decides when to ask the player to rate the app after a won challenge match, keeping rate state,
 * app version and a win counter in the player's local data. Each win sets a flag, notes whether
 * total wins equal the first-prompt threshold, and increments the counter, resetting state when
 * the app version changes. ShowRateApp, called later, shows the first prompt, or the follow-up
 * prompt once enough wins are counted and the app is not rated. The dialog callbacks record RATED
 * or DECLINED.
 */
using UnityEngine;

public class RateUs : Singleton<RateUs>, EventPublisher.Listener 
{
	private void AppStoreShown(string empty) {}
	
	private void AppStoreClosed(string empty) {}
	
	#region PRIVATE_MEMBERS
	private enum RateState
	{
		NOT_RATED  = 0,
		RATED      = 1,
		DECLINED   = 2
	};
	
	private const string RateUSVersion   = "RateUS_Version";
	private const string RateUsRated     = "RateUs_Rated";
	private const string RateUsEventCount = "RateUs_EventCount";
	
	/// <summary>
	/// Wins counted since the last version reset before the follow-up prompt can appear.
	/// </summary>
	private int numEventCount = 5;
	/// <summary>
	/// The exact totalWins value that triggers the first prompt.
	/// </summary>
	private int numEventFirstRate = 2;
	
	private RateState mRateState;
	private int mEventCount;
	private int mRatedVersion;
	
	private bool firstRate;	
	private bool wonLastMatch;

	private PlayerData playerData;
	#endregion
			
	#region PUBLIC_METHODS
	public void Initialize(PlayerData data)
	{
		playerData = data;
		DataObject dataObject = playerData.LocalData;

		// Missing keys give NOT_RATED, version 0 and count 0.
		if (dataObject.HasKey(RateUsRated)) {
			mRateState = (RateState) dataObject.GetInt(RateUsRated);
		} else {
			mRateState = RateState.NOT_RATED;
		}	
		
		if (dataObject.HasKey (RateUSVersion)) {
			mRatedVersion = dataObject.GetInt (RateUSVersion);
		} else {
			mRatedVersion = 0;	
		}
		
		if (dataObject.HasKey(RateUsEventCount)) {
			mEventCount = dataObject.GetInt(RateUsEventCount);
		} else {
			mEventCount = 0;	
		}
		
		wonLastMatch = false;
		firstRate = false;

		EventPublisher.Register(this, GameEvent.CHALLENGE_MATCH_WON);
	}

	/// <summary>
	/// Every event is treated as a match win, since only that event is registered.
	/// </summary>
	public void OnPublisherEvent(GameEvent ev, params object[] args)
	{
		wonLastMatch = true;

        // True only while totalWins is exactly 2: a total of 2 prompts and 3 does not. The stat is
        // read before IncrementNumWins, which changes only this class's counter.
        firstRate = playerData.Stats[GameStats.Field.totalWins] == numEventFirstRate;
        IncrementNumWins();
	}
	
	public void ShowRateApp()
	{
		if(wonLastMatch)
		{
			// The first prompt ignores both the rate state and the counter.
			if (firstRate)
			{
				ShowAlert("TXT_rateus_first_title", "TXT_rateus_first");
			}
			else if (mEventCount >= numEventCount && mRateState == RateState.NOT_RATED)
			{
				ShowAlert("TXT_rateus_next_title", "TXT_rateus_next");
			}
			// The flag is cleared whether or not a dialog appeared, so each win gives at most one
			// chance to prompt.
			wonLastMatch = false;
		}
	}
	
	/// <summary>
	/// Only unregisters; Initialize registers again.
	/// </summary>
	public void ResetState()
	{
		EventPublisher.Unregister(this);
	}
	#endregion

	#region PRIVATE_METHODS

	/// <summary>
	/// Increments the number wins.
	/// </summary>
	private void IncrementNumWins()
	{
		int versionInt = ClientConfig.Instance.GetVersionInt();

		// Version 0 means none is stored yet, so the current version is recorded without a reset.
		if (mRatedVersion == 0)
		{
			mRatedVersion = versionInt;
			playerData.LocalData.SetInt (RateUSVersion, mRatedVersion);
		}
		else if (mRatedVersion != versionInt)
		{
			mRatedVersion = versionInt;
			// A new version clears the counter and the rating state, so a player who rated or
			// declined earlier can be asked again; the count then becomes 1.
			ResetStatus();			
		}

		mEventCount++;
		playerData.LocalData.SetInt(RateUsEventCount, mEventCount);
	}	
	
	private void ShowAlert(string title, string body)
	{
		GameObject popup = UIManager.Find ("dialogs/RateDialog");
		popup.GetComponent<RatingDialog> ().SetData(title,body);
		popup.GetComponent<RatingDialog> ().onRateApp = OnRateApp;
		popup.GetComponent<RatingDialog> ().onDecline = OnDecline;

		if (firstRate) {
			Analytics.SendDesignEvent (Analytics.EventArea.GP, "HINT", "RatingFirst", "View");
		} else {
			Analytics.SendDesignEvent (Analytics.EventArea.GP, "HINT", "RatingSecond", "View");
		}
	}

	private void ResetStatus()
	{
		playerData.LocalData.SetInt (RateUsEventCount, 0);
		playerData.LocalData.SetInt (RateUsRated, 0);
		playerData.LocalData.SetInt (RateUSVersion, mRatedVersion);
		mRateState = RateState.NOT_RATED;
		mEventCount = 0;
	}
	
	private void OnRateApp()
	{
		mRateState = RateState.RATED;
		playerData.LocalData.SetInt(RateUsRated, (int) mRateState);
		RatingHelper.RateApp();
		if (firstRate) {
			Analytics.SendDesignEvent (Analytics.EventArea.GP, "HINT", "RatingFirst", "Confirm");
		} else {
			Analytics.SendDesignEvent (Analytics.EventArea.GP, "HINT", "RatingSecond", "Confirm");
		}
		firstRate = false;
	}
	
	private void OnDecline()
	{
		playerData.LocalData.SetInt(RateUsEventCount, mEventCount);
		
		// Declining the first prompt leaves the state NOT_RATED, so the follow-up can still
		// appear. Declining the follow-up stops prompts until the version changes.
		if (!firstRate)
		{
			mRateState = RateState.DECLINED;
			playerData.LocalData.SetInt(RateUsRated, (int) mRateState);
		}
		firstRate = false;
	}
	#endregion
}
