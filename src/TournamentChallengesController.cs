/*
 * Chooses which tournament or challenge screen to open from the current boxer's running challenge
 * and pending boxer events. PlayMatch and ShowCurrentTournament route to match selection, match
 * results or challenge results; with no running challenge, PlayMatch picks the new-challenges
 * presentation, the loading view or the challenge list. After a challenge ends,
 * OnChallengeCompleted and AfterBeltUnlocked step through the belt view, then the level-up view,
 * then AfterLevelUp, which picks where to go next. The win flag from OnChallengeCompleted is kept
 * for that last choice.
 */
using UnityEngine;

public class TournamentChallengesController : MonoBehaviour
{
	public GameObject tournamentListView;
	public GameObject tournamentView;
	public GameObject challengeListView;
	public GameObject matchSelectionView;
	public GameObject matchResultsView;
	public GameObject challengeResultsView;
	public GameObject beltUnlockedView;
	public GameObject boxerLevelUp;
	public GameObject challengeLoading;
	public GameObject challengePresentation;

	/// <summary>
	/// Written by OnChallengeCompleted and read by AfterLevelUp; it stays false until a challenge
	/// has completed.
	/// </summary>
	private bool challengeWon;
	/// <summary>
	/// These flags override the event and list checks in OpenChallenges, forcing the presentation
	/// or the loading view.
	/// </summary>
	public bool forcePresentation = false;
	public bool forceLoading = false;

	public void PlayMatch() {
		Character character = CharacterManager.CurrentCharacter();
		Challenge challenge = Singleton<ChallengeManager>.Instance.GetRunningChallenge(character);

		if (challenge == null) {
			OpenChallenges(character);
		}
		else if (challenge.in_progress) {
			// A challenge in progress opens match results if the current battle already has
			// results, otherwise match selection.
			if (challenge.HasCurrentBattleResults()) {
				UIManager.ShowView(matchResultsView, UIManager.OpenMode.SubPanel);
			}
			else {
				UIManager.ShowView(matchSelectionView, UIManager.OpenMode.SubPanel);
			}
		}
		else if (challenge.WasLastMatch()) {
			UIManager.ShowView(challengeResultsView, UIManager.OpenMode.SubPanel);
		}
		else {
			UIManager.ShowView(matchSelectionView, UIManager.OpenMode.SubPanel);
		}
	}

	private void OpenChallenges(Character boxer) {
		var challengeArray = Singleton<ChallengeManager>.Instance.GetChallengesArray(boxer);
		// A pending new-challenges event takes precedence; then a null or empty challenge list, or
		// forceLoading, shows the loading view; otherwise the list.
		if ( GameManager.Instance.Events.GetEventForCharacter(GameEvents.BoxerEvent.NEW_CHALLENGES, boxer) || forcePresentation)
		{
			// New challenges available
			UIManager.ShowView(challengePresentation, UIManager.OpenMode.SubPanel);
		}
		else if (challengeArray == null || challengeArray.Count == 0 || forceLoading) {
			// There are no challenges, loading wheel is showed empty
			UIManager.ShowView(challengeLoading, UIManager.OpenMode.SubPanel);
		}
		else {
			// A list of challenges is available for the current level of the boxer.
			UIManager.ShowView(challengeListView, UIManager.OpenMode.SubPanel);
		}
	}

	public void ChallengePresentationShown () {
		UIManager.ShowView(challengeLoading, UIManager.OpenMode.SubView);
	}

	public void ShowTournamentList() {
		UIManager.ShowView(tournamentListView, UIManager.OpenMode.Panel);
	}

	public void ShowCurrentTournament() {
		Character character = CharacterManager.CurrentCharacter();
		Challenge challenge = Singleton<ChallengeManager>.Instance.GetRunningChallenge(character);

		if (challenge == null) {
			UIManager.ShowView(tournamentView, UIManager.OpenMode.SubPanel);
		}
		else if (challenge.WasLastMatch()) {
			UIManager.ShowView(challengeResultsView, UIManager.OpenMode.SubPanel);
		}
		else if (challenge.NeedShowResults) {
			UIManager.ShowView(matchResultsView, UIManager.OpenMode.SubPanel);
		}
		else {
			UIManager.ShowView(matchSelectionView, UIManager.OpenMode.SubPanel);
		}
	}

	public void ShowMatchResults() {
		// Opens the view with tournamentListView stacked beneath it.
		UIManager.ShowStack(matchResultsView, tournamentListView);
	}

	public void ShowChallengeResults() {
		UIManager.ShowStack(challengeResultsView, tournamentListView);
	}

	public void OnChallengeStarted(Challenge challenge) {
		UIManager.ShowView(matchSelectionView, UIManager.OpenMode.Panel, tournamentListView);
	}

	public void OnChallengeLoadingCompleted ()
	{
		UIManager.ShowView(challengeListView, UIManager.OpenMode.SubView);
	}

	public void OnBattleCompleted(Challenge challenge) {
		// Battle completions are ignored while this controller's object is inactive.
		if (gameObject.activeSelf == true) 
		{
			if (challenge.WasLastMatch()) 
			{
				UIManager.ShowView(challengeResultsView, UIManager.OpenMode.SubView);
			} 
			else 
			{
				UIManager.ShowView(matchSelectionView, UIManager.OpenMode.SubView);
			}
		}
	}

	public void OnChallengeCompleted(Challenge challenge) {
		// The global score is reported before any routing, whatever screen follows.
		SocialServices.ReportScore(Singleton<PlayerData>.Instance.Scores.GetGlobalScore());

		Character boxer = challenge.CurrentCharacter;
		challengeWon = challenge.is_won;

		Singleton<PlayerData>.Instance.CheckFeatureUnlocked();

		// A belt event comes first; the level-up check is repeated in AfterBeltUnlocked so both
		// screens can appear one after the other.
		if (GameManager.Instance.Events.GetEventForCharacter(GameEvents.BoxerEvent.BELT_EARNED, boxer)) {
			UIManager.ShowView(beltUnlockedView, UIManager.OpenMode.SubView);
		}
		else if (GameManager.Instance.Events.GetEventForCharacter(GameEvents.BoxerEvent.LEVEL_UP, boxer)) {
			UIManager.ShowView(boxerLevelUp, UIManager.OpenMode.SubView);
		}
		else {
			AfterLevelUp();
		}
	}

	public void AfterBeltUnlocked() {
		if (GameManager.Instance.Events.GetEventForCharacter(GameEvents.BoxerEvent.LEVEL_UP, CharacterManager.CurrentCharacter())) {
			UIManager.ShowView(boxerLevelUp, UIManager.OpenMode.SubView);
		}
		else {
			AfterLevelUp();
		}
	}

	public void AfterLevelUp() {
		PlayerData playerData = Singleton<PlayerData>.Instance;

		// The checks run in order and the first match wins: a running main tutorial, then exactly
		// 2 arena matches or a lost challenge, then a pending feature unlock, then a market with
		// running training, then an active tournament.
		if(SingletonMonobehavior<Tutorial>.Instance.MainTutorial.IsRunning) {
			GameObject.Find("MainMenu").GetComponent<MainMenu>().GoToMainPage();
		}
		else if (playerData.Stats[GameStats.Field.totalMatchArena] == 2 || !this.challengeWon)	{
			MainMenu menu = GameObject.Find("MainMenu").GetComponent<MainMenu>();
			menu.menubar.SetNormalMode();
			menu.GoToBoxers();
		}
		else if (playerData.Features.HasPendingUnlock) {
			UIManager.Instance.Back();
		}
		else if (playerData.Features.IsUnlocked(GameFeature.MARKET) && CharacterManager.CurrentCharacter().HasRunningTraining()) {
			GameObject.Find("MainMenu").GetComponent<MainMenu>().GoToMainPage();
		}
		else if (Singleton<TournamentManager>.Instance.HasActiveTournament()) {
			UIManager.ShowView(tournamentView, UIManager.OpenMode.Panel, tournamentListView);
		}
		else {
			UIManager.Instance.Back();
		}
	}
}
