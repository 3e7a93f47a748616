/*
 * Shows the result screen of the match just fought and hands completion back to ChallengeManager.
 * RefreshContents reads the manager's current challenge and its results once per showing. It fills
 * names, portraits, the winner stickers and one row per round, starts the score animation and
 * plays the win or loss jingle. OnProceed asks the manager to complete the match. The manager's
 * OnMatchCompleted event, subscribed in Awake and removed in OnDestroy, reaches
 * HandleMatchCompleted, which reports analytics, sends OnBattleCompleted up the hierarchy and
 * resets state. OnChangePanel frees the two portrait textures.
 */
using UnityEngine;

public class ChallengeMatchResultsController  : MonoBehaviour {
	
	public GameObject rounds;
	
	public GameObject txtScore;	// Informative, not used anymore
	public GameObject txtPlayerName;
	public GameObject txtOpponentName;
	public GameObject playerWin;
	public GameObject opponentWin;
	
	public GameObject pageMainTitle;

	public GameObject btnProceed;
	
	public GameObject texOpponent;
	public GameObject texPlayer;
	
	public GameObject roundDetails;
	public ChallengeMatchScore matchScore;
	
	private Challenge currentChallenge;
	/// <summary>
	/// Becomes true once RefreshContents has built the page. OnChangePanel and HandleMatchCompleted
	/// clear it, so the next showing rebuilds the page and plays the jingle, score animation and
	/// events again.
	/// </summary>
	private bool initialized;
		
	private void OnChangePanel () {
		texPlayer.GetComponent<SnapTexture>().ReleaseTexture();
		texOpponent.GetComponent<SnapTexture>().ReleaseTexture();
		initialized = false;
	}
	
	private void Awake() {
		initialized = false;
		Singleton<ChallengeManager>.Instance.OnMatchCompleted += HandleMatchCompleted;
	}

	private void OnDestroy()
	{
		Singleton<ChallengeManager>.Instance.OnMatchCompleted -= HandleMatchCompleted;
	}
	
	private void RefreshContents () {
		if (initialized) {
			return;
		}

		currentChallenge = Singleton<ChallengeManager>.Instance.CurrentChallenge;
		var opponent = currentChallenge.CurrentOpponent;
		var rslt = currentChallenge.CurrentResults;
		
		UITools.SetCharacterName2Row (txtPlayerName, currentChallenge.CurrentCharacter.Name, currentChallenge.CurrentCharacter.Alias);
		UITools.SetCharacterName2Row (txtOpponentName, opponent.Name, opponent.Alias);
		
		var chHeader = GetComponent<ChallengePageTitle>();
		chHeader.SetTitle (currentChallenge);

		// The match number is one-based: NextMatch 0 is shown as match 1.
		UITools.SetLocalizedFormattedText (pageMainTitle, "TXT_title_match_result", (currentChallenge.NextMatch + 1));

		UITools.SetLocalizedText (btnProceed, "TXT_proceed");

		playerWin.SetActive (rslt.winner == MatchWinner.Player);
		opponentWin.SetActive (rslt.winner != MatchWinner.Player);
		texPlayer.GetComponent<SnapTexture>().SetBoxer (currentChallenge.CurrentCharacter.Model);
		texOpponent.GetComponent<SnapTexture>().SetBoxer (opponent.Model);
		
		// Children 3 and 4 of each round row hold the player-side and opponent-side result labels;
		// the losing side's label is hidden.
		int winnerPos = 3;
		int KOPos = 4;

		for (int i = 0; i < rslt.roundResults.Count; i++) {
			if (i >= rounds.transform.childCount) {
				break;
			}
			var round = rounds.transform.GetChild(i);
			round.gameObject.SetActive(true);
			
			UITools.SetLocalizedFormattedText(round, "txt_round", "TXT_round_num", (i+1));
			
			var roundRes = rslt.roundResults[i];
			// KO flags are checked before the winner. playerKO puts the KO text on the opponent
			// side and adversaryKO puts it on the player side. Without a KO, any winner other than
			// Player marks the opponent side.
			if (roundRes.playerKO) {
				UITools.SetLocalizedText (round.GetChild (KOPos), "TXT_winner_ko");
				round.GetChild (winnerPos).gameObject.SetActive (false);
			} else if (roundRes.adversaryKO) {
				UITools.SetLocalizedText (round.GetChild (winnerPos), "TXT_winner_ko");
				round.GetChild (KOPos).gameObject.SetActive (false);
			} else if (roundRes.winner == MatchWinner.Player) {
				UITools.SetLocalizedText (round.GetChild (winnerPos), "TXT_winner");
				round.GetChild (KOPos).gameObject.SetActive (false);
			} else {
				UITools.SetLocalizedText (round.GetChild (KOPos), "TXT_winner");
				round.GetChild (winnerPos).gameObject.SetActive (false);
			}
		}

		// Rows past the round count are hidden. Round results beyond the number of rows were
		// already skipped by the break above.
		for (int i = rslt.roundResults.Count; i < rounds.transform.childCount; i++) {
			rounds.transform.GetChild(i).gameObject.SetActive(false);
		}

		matchScore.Setup (rslt, Singleton<PlayerData>.Instance.gymPower.current);
		
		JukeBox.Get ().PlayJingle (rslt.winner == MatchWinner.Player);
		
		if (Tutorial.Instance.MainTutorial.IsRunning) {
			Tutorial.Instance.MainTutorial.DoStep(TutorialPhase.Step15_MatchResult);
		} else {
			Analytics.SendDesignEvent (Analytics.EventArea.GP, "FIGHT_RESULTS", "View");
		}
		
		initialized = true;
		
	}
	
	private void OnProceed (GameObject go) {
		Singleton<ChallengeManager>.Instance.CompleteMatch (currentChallenge);
	}
	
	private void OnToggleDetails (GameObject go) {
		roundDetails.SetActive (!roundDetails.activeSelf);
		matchScore.ToggleDetails();
	}

	/// <summary>
	/// ReportAnalytics reads currentChallenge, so it must run before the field is cleared below.
	/// Analytics are sent only once the tutorial is completed.
	/// </summary>
	private void HandleMatchCompleted (Challenge challenge) {
		if (Singleton<PlayerData>.Instance.Tutorial.Completed) {
			ReportAnalytics ();
		}
		
		SendMessageUpwards("OnBattleCompleted", challenge);
		
		currentChallenge = null;
		initialized = false;
	}
	
	/// <summary>
	/// Coins stay 0 unless this is the last match and the challenge was won. In that case
	/// VirtualCurrency combines the reward's coins and gems into one amount. The win event is sent
	/// only for a player win; the fight event is sent every time.
	/// </summary>
	private void ReportAnalytics () {
		var coins = 0;
		
		Analytics.SendDesignEvent (Analytics.EventArea.GP, "FIGHT_CAREER", "MatchEnd");
		
		if (currentChallenge.CurrentResults.winner == MatchWinner.Player) {
			Analytics.SendDesignEvent (Analytics.EventArea.GP, "FIGHT_CAREER_FightWin"
			                           ,Singleton<TournamentManager>.Instance.currentTier
			                           ,currentChallenge.CurrentCharacter.Weight
			                           ,currentChallenge.Description.stars
			                           ,Analytics.MATCHES[currentChallenge.CurrentMatch]
			                           );
		}
		
		// Only report virtual currency flow if we won the challenge
		
		if (currentChallenge.IsLastMatch() && currentChallenge.is_won) {
		   coins = VirtualCurrency.ComputeTotalCoins(currentChallenge.Reward.coins
		                                       ,currentChallenge.Reward.gems);
		}
		
		Analytics.SendDesignEvent (Analytics.EventArea.GP, coins, "FIGHT_CAREER_Fight"
		                           ,Singleton<TournamentManager>.Instance.currentTier
		                           ,currentChallenge.CurrentCharacter.Weight
		                           ,currentChallenge.Description.stars
		                           ,Analytics.MATCHES[currentChallenge.CurrentMatch]
		                           );
		
	}
}
