using UnityEngine;

/// <summary>
/// Note on a roster slot with the number of the boxer's running challenges; hidden when none.
/// </summary>
public class ActivitiesBubble : MonoBehaviour
{
	public void RefreshData(Character character)
	{
		int count = Singleton<ChallengeManager>.Instance.GetNumRunningChallenge(character);
		for (int i = 0; i < transform.childCount; i++)
			transform.GetChild(i).gameObject.SetActive(count > 0);
		if (count > 0)
			GetComponentInChildren<UILabel>().text = count.ToString();
	}
}
