/*
 * Builds the friend bonus list from chain entry 1 onward, attaches rewards the user owns by chain
 * level and centres the list. Button clicks and the finished view are forwarded to receiver by
 * SendMessage, and closing stops every item's animation.
 */
using UnityEngine;
using System.Collections.Generic;

public class FriendBonusController : MonoBehaviour 
{
	public GameObject 	receiver;
	public BasicList 	scrollList;
	public GameObject 	btnClose;
	public GameObject 	btnInvite;
		
	void Start ()
	{
		UIEventListener.Get( btnClose ).onClick 	= OnClose;
		UIEventListener.Get( btnInvite ).onClick 	= OnInvite;
	}

	// GUI
	
	void RefreshContents ()
	{
		FillFriendsBonus();
		Analytics.SendDesignEvent( Analytics.EventArea.GP, "BONUS", "FriendsBonusView" );
	}

	void OnClosing()
	{
		StopAnimations();
	}	
	
	// events
	
	void OnInvite ( GameObject go )
	{
		receiver.SendMessage( "GoToFriends" );
		Analytics.SendDesignEvent( Analytics.EventArea.GP, "BONUS", "FriendsBonusInvite" );
	}
	
	void OnClose ( GameObject btn )
	{
		receiver.SendMessage( "FriendBonusClosed" );
	}
	
	// reward logic
	
	int GetFriendRewardIndex( int level ) 
	{
		// The list starts at chain entry 1, so chain level L sits in list slot L-1, e.g. level 1
		// in slot 0.
		return level - 1;
	}
	
	// animations
	
	void StopAnimations()
	{
		foreach ( GameObject go in scrollList )
		{
			go.GetComponent<BonusItem>().StopAnimation();
		}	
	}
	
	// friends
	
	void FillFriendsBonus ()
	{
		// Stored level plus one: e.g. stored 2 gives 3, marking chain positions 1 and 2 achieved.
		int levelAchieved = Singleton<RewardManager>.Instance.BonusData.friendBonusLevel + 1;
		
		List<UserReward> rewards = Singleton<RewardManager>.Instance.FriendRewards;
		GameObject item;
		
		for ( int i = 1; i < Singleton<RewardManager>.Instance.FriendChain.Count; i++ )
		{
			item = scrollList.Add();
			item.GetComponent <FriendBonusItem>().RefreshData( Singleton<RewardManager>.Instance.FriendChain[ i ], i, levelAchieved, null );			
		}
		
		// Rewards owned
		
		foreach ( UserReward reward in rewards )
		{
			// Each owned reward needs chain level 1 or higher to map to an existing slot.
			scrollList.GetItem( GetFriendRewardIndex( reward.chainLevel ) ).GetComponent<BonusItem>().reward 
				= 
				reward;
		}

		scrollList.ResetPosition( false );
		
		if ( rewards.Count > 0 )
		{
			scrollList.CenterTo( GetFriendRewardIndex( rewards[0].chainLevel ) );
		}
		else
		{
			// Slot levelAchieved-1 holds chain position levelAchieved, the first one not yet
			// achieved.
			scrollList.CenterTo( GetFriendRewardIndex( levelAchieved ) );
		}
	}
}

public class FriendBonusItem : BonusItem 
{	
	// friend
	
	public void RefreshData( RewardManager.Bonus bonus, int chainPosition, int currentLevel, UserReward userReward )
	{
		mBonus 			= bonus;
		mChainIndex 	= chainPosition;
		mAchieved 		= chainPosition < currentLevel;
		mReward			= userReward;
	}
	
	protected override string GetAchievedString() 
	{
		int friends = Singleton<RewardManager>.Instance.FriendChain[ mChainIndex ].num_friends;
		if ( friends > 1 )
		{
			return TextManager.GetFormattedText( "TXT_bonus_friends_total", friends );
		}
		else
		{
			return TextManager.GetFormattedText( "TXT_bonus_friend_total", friends );
		}
	}
	
	/// <summary>
	/// Shows friends still needed, e.g. 5 required with 2 added shows 3.
	/// </summary>
	protected override string GetToAchieveString() 
	{
		int friends 	= Singleton<RewardManager>.Instance.FriendChain[ mChainIndex ].num_friends;
		int added 		= Singleton<RewardManager>.Instance.BonusData.friendBonusAdded;
		
		return TextManager.GetFormattedText( "TXT_bonus_friend_more", ( friends - added ) );
	}
}
