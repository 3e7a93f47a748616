/*
 * Shows the gem amount of the ad reward and, on redeem, posts to the server, applies the returned
 * balance, plays the gain animation and closes the popup one second later.
 */
using UnityEngine;

public class AdsRewardPopup : MonoBehaviour 
{
	public UILabel txtBucks;
	public UIImageButtonEx buttonRedeem;
	
	GenericReward 	reward;

	void Start () 
	{
		buttonRedeem.gameObject.AddComponent<UIEventListener>().onClick = OnRedeem;
	}

	// Load the ads reward and display it
	void RefreshContents()
	{
		// Pushed here and popped in OnClosing, so the two calls must stay paired.
		UIManager.Instance.InputControl.Push();
		reward = RewardManager.Instance.AdsRewards;
		UITools.SetLabelValue(txtBucks, reward.gems);
		buttonRedeem.isEnabled = true;
	}
	
	void OnClosing() 
	{
		UIManager.Instance.InputControl.Pop();
	}

	void OnRedeem(GameObject go)
	{
		// Disabled at once so that another tap cannot send a second redeem request while this one
		// is pending.
		buttonRedeem.isEnabled = false;
		ChallengeCommand reqCmd = new ChallengeCommand(HttpVerb.Post, "/rewards/me/ads");
		reqCmd.Send();
		reqCmd.OnComplete += OnAdsRewardConsumed;
	}

	void OnAdsRewardConsumed( AsyncCommand obj )
	{
		var balance = ServerBalance.ParseFromJSON( obj.GetJsonObject() );
		
		RewardManager.Instance.ConsumeAdsReward();

		GameActivities.BoughtCurrency(balance.earnedCoins, balance.earnedGems, "FreeBucks");
		GameActivities.PlayGainAnimation(balance.earnedCoins, balance.earnedGems, transform.FindChild("popup"));


		PlayerData.Instance.Stats.IncrementAdsCredits();
		Analytics.SendDesignEvent(Analytics.EventArea.GP, "MONEY_ADS", new object[]{"TapJoy", "FreeBucks"});
		
		buttonRedeem.isEnabled = false;
		// The one-second delay lets the gain animation play before the popup closes.
		Invoke("BonusAnimPlayed", 1);
	}

	void BonusAnimPlayed()
	{
		UIManager.ClosePopup(false);
	}
}
