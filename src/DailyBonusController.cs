/*
 * Fills a scroll list with one DailyBonusItem per entry of the daily chain, centres it on the
 * user's current chain level, and tells receiver when a redeem animation finishes.
 */
using UnityEngine;
using System.Collections.Generic;

public class DailyBonusController : MonoBehaviour 
{
	// attributes

	public GameObject 	receiver;
	public BasicList 	scrollList;

	// unity	

	void RefreshContents ()
	{
		FillDayBonus();
		Analytics.SendDesignEvent( Analytics.EventArea.GP, "BONUS", "DailyBonusView" );
	}

	// daily rewards

	void FillDayBonus ()
	{
		List<RewardManager.Bonus> bonuses = Singleton<RewardManager>.Instance.DailyChain;
		UserReward reward = Singleton<RewardManager>.Instance.DailyReward;
		GameObject item;
		
		for ( int i = 0; i < bonuses.Count; i ++ )
		{
			item = scrollList.Add();

			// Only the entry at the user's chain level gets the reward object; all others get
			// null.
			if ( reward.chainLevel == i )
			{
				item.GetComponent <DailyBonusItem>().RefreshData( bonuses[ i ], i, reward.chainLevel, reward ); 
			}
			else
			{
				item.GetComponent <DailyBonusItem>().RefreshData( bonuses[ i ], i, reward.chainLevel, null );						
			}
		}
		
		scrollList.CenterTo( reward.chainLevel );
	}

	// Bonus

	void BonusRedeemAnimCompleted( GameObject bonusItem )
	{
		// The animated item is ignored; receiver gets this controller's own GameObject.
		receiver.SendMessage( "DailyBonusClosed", gameObject );
	}
}
