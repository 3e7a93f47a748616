/*
 * Shows the assigned reward popup through UIManager when called.
 */
using UnityEngine;

public class AdsRewardListener : MonoBehaviour
{
	public GameObject adsRewardPopup;

	public void ShowAdRewardPopup()
	{
		UIManager.ShowPopup(adsRewardPopup, false);
	}
}
