using UnityEngine;

/// <summary>
/// A tournament group's row: its cup, name and the coins and bucks it rewards.
/// </summary>
public class TournamentGroupRow : MonoBehaviour
{
	public Transform cup;
	public UILabel groupId;
	public UILabel coins;
	public UILabel bucks;
	public float spacing = 100f;

	/// <summary>
	/// Centres the reward labels that are shown, side by side.
	/// </summary>
	public void Align()
	{
		bool showCoins = coins.gameObject.activeSelf;
		bool showBucks = bucks.gameObject.activeSelf;
		float half = showCoins && showBucks ? spacing / 2f : 0f;
		Place(coins.transform, -half);
		Place(bucks.transform, half);
	}

	static void Place(Transform t, float x)
	{
		Vector3 pos = t.localPosition;
		pos.x = x;
		t.localPosition = pos;
	}
}
