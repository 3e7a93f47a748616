/*
 * Subclasses supply the title texts, and the base fills the title, icon, coin and gem gain,
 * achieved mark and redeem button from mBonus; Refresh does nothing while mBonus is null. Setting
 * reward refreshes at once, and the redeem button shows only while a reward is held.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// One bonus of a reward chain. A bonus with a reward to claim shows its redeem button; redeeming
/// sends the claim, plays the gain animation and then tells the chain "BonusRedeemAnimCompleted".
/// </summary>
public abstract class BonusItem : MonoBehaviour
{
	public UILabel txtTitle;
	public UISprite icon;
	public GameObject gain;
	public GameObject achieved;
	public GameObject btnRedeem;

	protected RewardManager.Bonus mBonus;
	protected bool mAchieved;
	protected UserReward mReward;
	protected int mChainIndex;

	public UserReward reward
	{
		get { return mReward; }
		set { mReward = value; Refresh(); }
	}

	protected abstract string GetAchievedString();

	protected abstract string GetToAchieveString();

	void Start()
	{
		if (btnRedeem != null)
			UIEventListener.Get(btnRedeem).onClick = OnRedeem;
		Refresh();
	}

	void OnEnable()
	{
		Refresh();
	}

	void Refresh()
	{
		if (mBonus == null)
			return;
		if (txtTitle != null)
			txtTitle.text = mAchieved ? GetAchievedString() : GetToAchieveString();
		if (icon != null && !string.IsNullOrEmpty(mBonus.icon))
			UITools.ChangeSprite(icon, mBonus.icon, true, false);
		if (gain != null)
			UITools.FillCreditsGain(gain, mBonus.coins, mBonus.gems);
		if (achieved != null)
			achieved.SetActive(mAchieved);
		if (btnRedeem != null)
			btnRedeem.SetActive(mReward != null);
	}

	void OnRedeem(GameObject btn)
	{
		if (mReward == null)
			return;
		Singleton<RewardManager>.Instance.RedeemReward(mReward);
		// Clearing the reward before refreshing hides the button, and a second click returns at
		// the first check.
		mReward = null;
		mAchieved = true;
		Refresh();
		StartCoroutine(RedeemAnimation());
	}

	IEnumerator RedeemAnimation()
	{
		GameActivities.PlayGainAnimation(mBonus.coins, mBonus.gems, gain != null ? gain.transform : transform);
		// Waits one frame at a time while BonusAnimations reports an active animation; if
		// StopAnimation ends this wait, the chain never gets the message.
		while (BonusAnimations.Instance.HasActiveAnimations)
			yield return null;
		SendMessageUpwards("BonusRedeemAnimCompleted", gameObject, SendMessageOptions.DontRequireReceiver);
	}

	public void StopAnimation()
	{
		StopAllCoroutines();
	}
}
