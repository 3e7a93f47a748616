using UnityEngine;

/// <summary>
/// The final placing of a tournament that is over: the group the player finished in and its
/// reward. Redeem claims it; the popup closes once the gain has been shown.
/// </summary>
public class TournamentRewardPopup : MonoBehaviour
{
	public UILabel txtGroup;
	public GameObject reward;
	public UIImageButtonEx buttonRedeem;

	GenericReward groupReward;

	void Start()
	{
		UIEventListener.Get(buttonRedeem.gameObject).onClick = OnRedeem;
	}

	void RefreshContents()
	{
		TournamentGroup group = Singleton<TournamentManager>.Instance.GetFinalPlacement();
		groupReward = group.reward;
		UITools.SetLocalizedText(txtGroup, group.id);
		UITools.FillCreditsGain(reward, groupReward);
		buttonRedeem.isEnabled = true;
	}

	void OnRedeem(GameObject go)
	{
		// Disabled so the reward cannot be claimed twice while the request runs.
		buttonRedeem.isEnabled = false;
		Singleton<TournamentManager>.Instance.Redeem(OnRedeemed);
	}

	void OnRedeemed()
	{
		GameActivities.PlayGainAnimation(groupReward.coins, groupReward.gems, reward.transform);
		Invoke("BonusAnimPlayed", 1);
	}

	void BonusAnimPlayed()
	{
		UIManager.ClosePopup(true);
	}
}
