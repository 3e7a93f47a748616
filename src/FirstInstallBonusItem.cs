/*
 * Single bonus entry fixed at chain position 0, never achieved, with one text for both states.
 */
using UnityEngine;

public class FirstInstallBonusItem : BonusItem 
{

	protected override string GetAchievedString() 
	{
		return TextManager.GetText( "TXT_fb_bonus" );
	}
	
	protected override string GetToAchieveString() 
	{
		return TextManager.GetText( "TXT_fb_bonus" );
	}
	
	public void RefreshData( RewardManager.Bonus bonus, UserReward reward )
	{
		mBonus = bonus;
		mChainIndex = 0;
		mAchieved = false;
		mReward = reward;					
	}		
}
