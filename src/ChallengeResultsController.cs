/*
 * Shows the end-of-challenge summary: reward or status text, one row per played match, and
 * progress toward the next belt. RefreshContents loads the current character's running challenge
 * and fills the page. A redeem click calls ChallengeManager.CompleteChallenge. The manager's
 * OnChallengeCompleted event, subscribed in Start and removed in OnDestroy, reaches
 * HandleOnChallengeCompleted. That handler marks the combat tutorial done during the second
 * tutorial and plays the reward animation on a win. It then calls OnBack, which sends
 * OnChallengeCompleted up the hierarchy and clears currentChallenge.
 */
using UnityEngine;

public class ChallengeResultsController : MonoBehaviour {
	
	public GameObject matches;
	public GameObject challengeStatus;
	public GameObject pageCity;
	public GameObject btnRedeem;

	public BeltProgress beltProgress;
		
	private Challenge currentChallenge;
	
	private void Start () {
		// A redeem click starts completion through ChallengeManager; the outcome comes back
		// through the OnChallengeCompleted event.
		btnRedeem.AddComponent<UIEventListener>().onClick = CompleteChallenge;
		
		if (Tutorial.Instance.MainTutorial.IsRunning) {
			Tutorial.Instance.MainTutorial.DoStep(TutorialPhase.Step16_Reward);
		}

		Singleton<ChallengeManager>.Instance.OnChallengeCompleted += HandleOnChallengeCompleted;
	}

	private void OnDestroy()
	{
		Singleton<ChallengeManager>.Instance.OnChallengeCompleted -= HandleOnChallengeCompleted;
	}
	
	private void HandleOnChallengeCompleted (Challenge obj) {
		if (Singleton<PlayerData>.Instance.Tutorial.secondTutorial.IsRunning) {
			Singleton<PlayerData>.Instance.Tutorial.CombatTutorialCompleted = true;
		}
		
		// On a win the gain animation starts and OnBack follows one second later; on a loss OnBack
		// runs at once. In both cases the redeem collider is disabled, so the button can't fire
		// again until RefreshContents turns it back on.
		if (currentChallenge.is_won) {
			GameActivities.PlayGainAnimation (currentChallenge.Reward.coins, currentChallenge.Reward.gems, this.transform);
			this.Invoke ("OnBack", 1f);
		} else {
			OnBack ();
		}
		
		btnRedeem.GetComponent<Collider>().enabled = false;
	}
	
	private void CompleteChallenge (GameObject go) {
		Singleton<ChallengeManager>.Instance.CompleteChallenge (currentChallenge);
	}
		
	private void OnBack () {
		SendMessageUpwards("OnChallengeCompleted", currentChallenge);
		currentChallenge = null;
	}
	
	private void RefreshContents () {
		
		// Load challenge data
		currentChallenge = Singleton<ChallengeManager>.Instance.GetRunningChallenge (CharacterManager.CurrentCharacter ());
		
		// Set header
		GetComponent<ChallengePageTitle>().SetTitle (currentChallenge);
	

		btnRedeem.GetComponent<Collider>().enabled = true;
		
		var reward = currentChallenge.Reward;
		
		// Set reward
		if (currentChallenge.is_won && (reward.coins > 0 || reward.gems > 0)) {
			UITools.FillCreditsGain (this.gameObject, reward.coins, reward.gems);
			
			UITools.SetLocalizedText (btnRedeem, "TXT_redeem");
			btnRedeem.GetComponent<UIImageButtonSkinned>().SetCurrentSkin (1);
			
			UITools.SetLocalizedText (challengeStatus, "TXT_win");
			
		} else {
			btnRedeem.GetComponent<UIImageButtonSkinned>().SetCurrentSkin (0);
			
			UITools.SetLocalizedText (btnRedeem, "TXT_proceed");
			
			transform.FindChild ("img_ico_coins").gameObject.SetActive (false);
			transform.FindChild ("img_ico_dollars").gameObject.SetActive (false);
			transform.FindChild ("txt_coins").gameObject.SetActive (false);
			transform.FindChild ("txt_dollars").gameObject.SetActive (false);
			
			
			if (currentChallenge.is_lost && currentChallenge.MultiMatch) {
				UITools.SetLocalizedText (challengeStatus, "TXT_eliminated");
			} else {
				UITools.SetLocalizedText (challengeStatus, "TXT_lose");
			}
		}
		
		// Set matches results
		var playerCh = currentChallenge.CurrentCharacter;

		// Match rows are indexed like the matches, so the matches object needs at least NumResults
		// children.
		for (int i = 0; i < currentChallenge.NumResults; i++) {
			var matchTransform = matches.transform.GetChild (i);
			matchTransform.gameObject.SetActive (true);

			var opponent = currentChallenge.GetMatch (i);
			var winner = currentChallenge.GetMatchResults (i).winner == MatchWinner.Player;
			
			UITools.SetCharacterName2Row (matchTransform, "player/txt_boxerName", playerCh.Name, playerCh.Alias);
			UITools.SetCharacterName2Row (matchTransform, "opp/txt_boxerName", opponent.Name, opponent.Alias);

			matchTransform.FindChild ("player/img_sticker_winner_player").gameObject.SetActive (winner);
			matchTransform.FindChild ("player/txt_winner").gameObject.SetActive (winner);
			
			matchTransform.FindChild ("opp/img_sticker_winner_opp").gameObject.SetActive (!winner);
			matchTransform.FindChild ("opp/txt_winner").gameObject.SetActive (!winner);
			
			matchTransform.FindChild ("player/img_ico_boxerhead").GetComponentInChildren<SnapTexture>().SetBoxer (playerCh.Model);
			matchTransform.FindChild ("opp/img_ico_boxerhead").GetComponentInChildren<SnapTexture>().SetBoxer (opponent.Model);

			UITools.SetLocalizedFormattedText (matchTransform, "txt_matchName", "TXT_match_num", i+1);
		}
		
		// Hide unused transforms
		for (int i = matches.transform.childCount - 1; i >= currentChallenge.NumResults; i--) {
			var matchTransform = matches.transform.GetChild (i);
			
			matchTransform.gameObject.SetActive (false);
		}

		// The last argument is the win total before this challenge: 12 tournament wins with 3
		// victories here give 9. When there is no next belt, the progress bar is hidden.
		if(currentChallenge.CurrentCharacter.career.belts.NextBelt() != null){
			beltProgress.SetProgressStatus(currentChallenge.CurrentCharacter.Weight,
			                                      currentChallenge.CurrentCharacter.career.belts.NextBelt(),
			                                      currentChallenge.CurrentCharacter.career.stats.tournamentWins,
			                                      currentChallenge.CurrentCharacter.career.stats.tournamentWins - currentChallenge.NumVictories);
		}else{
				beltProgress.gameObject.SetActive(false);
		}
		
	}
	
}
