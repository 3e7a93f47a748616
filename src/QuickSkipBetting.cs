/*
 * Offers an early refresh of the daily matches once all bets are done. If the wait is already over
 * it asks for a new list at once. Otherwise it shows a dialog offering to pay gems or watch an ad.
 * The dialog calls back through the QuickSkipDelegate methods, and the price and percent from
 * CalcQuickCost are reused when paying.
 */
using UnityEngine;
using System;

public class QuickSkipBetting : MonoBehaviour, QuickSkipDelegate
{
	public Action onClosed;

	TimerHelper helper;
	bool closing;
	bool loading;
	VirtualCurrency.Credits unlockCost;
	int completePercent;
	DateTime unlockTime;
	int timeReduction;

	public void OnSkip()
	{
		GameActivities.BeginPurchase(unlockCost, delegate() {
			BettingManager.Instance.Unlock(completePercent, unlockTime );
		});
	}

	public void OnReduce()
	{
		AdsManager.ShowTag(AdsManager.TAG_QUICKSKIP, null);
		SingletonMonobehavior<AdsManager>.Instance.onAdClosed += AdsClosed;
	}

	public void OnCompleted()
	{
		BettingManager.Instance.AskNew();
	}

	public void Show()
	{
		int reamining = BettingManager.Instance.GetRemainingTimeBeforeNewBetting();

		//newBetting
		if ( reamining <= 0)
		{
			BettingManager.Instance.AskNew();
		}
		else
		{
			Analytics.SendDesignEvent(Analytics.EventArea.GP , "BET_QUICK" , "View");
			CalcQuickCost();
			ShowDialog();
		}
	}

	/// <summary>
	/// The gem price scales with the reduction looked up for the elapsed percent and is rounded up.
	/// A base of 25 gems at reduction 30 gives 750 / 100 = 7.5, so 8 gems.
	/// </summary>
	void CalcQuickCost()
	{
		completePercent = BettingManager.Instance.Betting.GetRemainingTimePercent();
		unlockTime = ChallengeClient.Now; 
		int skipReduction = GameDatabase.Instance.QuickSkipReduction.GetBettingReduction( completePercent );
		unlockCost.coins = 0;
		unlockCost.gems = MathUtils.CeilIntDiv( GameDatabase.Instance.Configuration.bettingUnlock.gems*skipReduction , 100, 1 );
		timeReduction = GameDatabase.Instance.Configuration.bettingQuickSkipAds;
	}

	void ShowDialog()
	{
		GameObject go = Shorcuts.GetQuickSkipDialog();
		QuickSkipDialog skipData = go.GetComponent<QuickSkipDialog>();
		skipData.SetInfo( BettingManager.Instance.Betting.unlockDate , unlockTime , TextManager.GetText("TXT_betting_check_more") , TextManager.GetText("TXT_quickskip_unlocknow") , unlockCost.gems , timeReduction );
		skipData.skipDelegate = this;
		UIManager.ShowPopup( go );
	}

	/// <summary>
	/// Only a completed video cuts the wait, both locally and on the server, and calls onClosed,
	/// which refreshes the list. The handler unsubscribes itself either way.
	/// </summary>
	void AdsClosed()
	{
		if (AdsManager.IsVideoCompleted())
		{
			BettingManager.Instance.Betting.ReduceUnlockTime( timeReduction );
			var reduceCmd = new ChallengeCommand(HttpVerb.Post, "/betting/reduce");
			reduceCmd.SetArg("reduce_time", timeReduction);
			reduceCmd.Send();
			AdsManager.Prefetch(AdsManager.TAG_QUICKSKIP);
			Analytics.SendValueEvent(Analytics.EventArea.GP , "BET_QUICK" , "BuyAds");
			Analytics.SendDesignEvent(Analytics.EventArea.GP, "MONEY_ADS", "Vungle" , "QuickSkip");
			if (onClosed != null)
			{
				onClosed();
			}
		}
		SingletonMonobehavior<AdsManager>.Instance.onAdClosed -= AdsClosed;
	}
}
