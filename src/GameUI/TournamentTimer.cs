using UnityEngine;

/// <summary>
/// Shows the time left in the running tournament.
/// </summary>
public class TournamentTimer : MonoBehaviour
{
	public UILabel label;

	void Update()
	{
		TournamentManager tournaments = Singleton<TournamentManager>.Instance;
		if (label != null && tournaments != null && tournaments.HasActiveTournament())
			UITools.SetLabelTime(label, tournaments.TimeLeft());
	}
}
