using UnityEngine;

/// <summary>
/// Minigame HUD: the seconds left and the ranking bar of the mean hit rank. It carries the
/// HitTargetSpawner and PopupSpawner the game uses.
/// </summary>
public class Mini_HUD : MonoBehaviour
{
	public HudRankingBar rankingBar;
	public UILabel timeLabel;

	private IGameController game;
	private int shownSeconds = -1;

	public void RefreshContents()
	{
		game = FindObjectOfType<MiniGameController>();
		shownSeconds = -1;
		if (game != null && rankingBar != null)
			rankingBar.ConfigureBar(game.Score);
		UpdateStats();
	}

	public void UpdateStats()
	{
		if (game != null && rankingBar != null)
			rankingBar.UpdateRank(game.Score.MeanRankValue(), game.Score.MeanRank());
	}

	void Update()
	{
		if (game != null && timeLabel != null && game.SecondsLeft != shownSeconds)
		{
			shownSeconds = game.SecondsLeft;
			timeLabel.text = shownSeconds.ToString();
		}
	}
}
