using UnityEngine;

/// <summary>
/// The tournament tiers, lowest first: those below the player's tier are done, the player's own
/// can be played and those above are locked. Selecting the player's tier joins its tournament, then
/// the fight screen opens its leaderboard.
/// </summary>
public class TournamentListController : MonoBehaviour
{
	public UIGrid listView;
	public GameObject itemPrefab;

	private bool started = false;

	void Start()
	{
		started = true;
		InitList();
		RefreshContents();
	}

	void InitList()
	{
		for (int i = 0; i < Singleton<TournamentManager>.Instance.categories.Length; i++)
		{
			NGUITools.AddChild(listView.gameObject, itemPrefab).SetActive(true);
		}
		listView.Reposition();
	}

	void RefreshContents()
	{
		if (!started)
			return;

		TournamentManager tournaments = Singleton<TournamentManager>.Instance;
		int current = tournaments.FindTier(tournaments.currentTier).index;
		Challenge running = Singleton<ChallengeManager>.Instance.GetRunningChallenge(CharacterManager.CurrentCharacter());

		for (int i = 0; i < tournaments.categories.Length; i++)
		{
			TournamentItem item = listView.transform.GetChild(i).GetComponent<TournamentItem>();
			if (i < current)
				item.SetCompleted(tournaments.categories[i]);
			else if (i == current)
				item.SetCurrent(tournaments.categories[i], running);
			else
				item.SetLocked(tournaments.categories[i], tournaments.GetPrevTier(i));
		}
	}

	void OnTournamentSelected()
	{
		Singleton<TournamentManager>.Instance.Join(() => SendMessageUpwards("ShowCurrentTournament"));
	}
}
