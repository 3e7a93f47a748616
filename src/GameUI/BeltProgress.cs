using UnityEngine;

/// <summary>
/// Progress towards the next belt in tournament wins, with the wins this challenge added.
/// </summary>
public class BeltProgress : MonoBehaviour
{
	public UISprite icon;
	public UILabel txtProgress;
	public UILabel txtGained;

	public void SetProgressStatus(string weight, ChallengeBelt belt, int wins, int winsBefore)
	{
		gameObject.SetActive(true);
		UITools.ChangeSprite(icon, belt.icon, true, false);
		UITools.SetLabelText(txtProgress, string.Format("{0}/{1}", Mathf.Min(wins, belt.wins), belt.wins));
		if (txtGained != null)
			UITools.SetLabelIncrement(txtGained, wins - winsBefore);
	}
}
