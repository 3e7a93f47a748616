/*
 * Daily chain entry labelled with its 1-based day number, using the plural text key from day 2 on,
 * the same for both states.
 */
using UnityEngine;

public class DailyBonusItem : BonusItem 
{		
	protected override string GetAchievedString()
	{
		int rewardDay = mChainIndex + 1;
		if (rewardDay > 1) 
		{
			return TextManager.GetFormattedText( "TXT_bonus_daily_days", rewardDay );
		}
		else 
		{
			return TextManager.GetFormattedText( "TXT_bonus_daily_day", rewardDay );
		}
	}
		
	protected override string GetToAchieveString()
	{
		int rewardDay = mChainIndex + 1;
		if (rewardDay > 1) 
		{
			return TextManager.GetFormattedText( "TXT_bonus_daily_days", rewardDay );
		}
		else 
		{
			return TextManager.GetFormattedText( "TXT_bonus_daily_day", rewardDay );
		}
	}
		
	public void RefreshData( RewardManager.Bonus bonus, int chainPosition, int currentLevel, UserReward reward )
	{
		mBonus = bonus;
		// Positions below the current level count as achieved, e.g. level 3 marks positions 0 to
		// 2, not the current one.
		mAchieved = chainPosition < currentLevel;
		mReward = reward;
		mChainIndex = chainPosition;					
	}
}
