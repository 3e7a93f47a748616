using UnityEngine;

/// <summary>
/// The install bonus popup: the bonus of an install from a friend's invitation, with the reward to
/// redeem; once its redeem animation ends the menu is told the popup is done.
/// </summary>
public class FirstInstallBonusController : MonoBehaviour 
{
	public GameObject 	receiver;
	public BasicList 	scrollList;

	void RefreshContents ()
	{
		GameObject item = scrollList.Add();
		item.GetComponent<FirstInstallBonusItem>().RefreshData( Singleton<RewardManager>.Instance.FriendInstallBonus, Singleton<RewardManager>.Instance.FbReward );
	}

	void BonusRedeemAnimCompleted( GameObject bonusItem )
	{
		receiver.SendMessage( "InstallBonusClosed" );
	}
}
