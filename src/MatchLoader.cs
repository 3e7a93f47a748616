/*
 * Builds a SimulationConfig for a challenge match or a betting match and queues a LoadMatchCommand
 * to load it, turning off tournament notifications first. During the main tutorial a challenge
 * match loads synchronously through GameManager. Otherwise a pre-match ad may run first, after a
 * splash, a music fade and a two-second wait. The config field is shared, so ProceedToGame queues
 * the same settings once it is reached after the ad or its failure alert.
 */
using UnityEngine;
using System.Collections;

public class MatchLoader : MonoBehaviour {

	public GameObject sponsoredSplash;

	private SimulationConfig config;
	
	// Make a match for a challenge
	public void StartChallengeMatch (Challenge challenge) {
		Singleton<TournamentManager>.Instance.NotificationEnabled = false;
		
		config = new SimulationConfig();
		
		config.currentChallenge = challenge;
		config.mode = SimulationConfig.SimulationMode.ChallengeMode;
		config.tutorialMode = !Singleton<PlayerData>.Instance.Tutorial.CombatTutorialCompleted;
		config.showCombatTutor = !Singleton<PlayerData>.Instance.Tutorial.CombatTutorialCompleted;
		
		// Load the combat scene
		if (Tutorial.Instance.MainTutorial.IsRunning) {		
			// Synchronous mode for tutorial
			GameManager.Instance.LoadSimulation (config);
		} else {
			AdsManager.SignalEvent (AdsManager.TAG_PREMATCH);
			AdsManager.PrefetchNextMatchIfNeeded ();

			if (AdsManager.CanShowTag (AdsManager.TAG_PREMATCH)) {
				StartCoroutine (StartSponsoredMatch ());
			} else {
				GameEventsTrigger.AddEvent (new GameManager.LoadMatchCommand(config));
			}
		}
	}
	
	public void StartBettingMatch (Challenge challenge) {
		Singleton<TournamentManager>.Instance.NotificationEnabled = false;
	    
		config = new SimulationConfig();
		
		config.currentChallenge = challenge;
		config.mode = SimulationConfig.SimulationMode.BettingMode;
		// A betting match runs in tutorial mode only while the total betting stat is zero.
		config.tutorialMode = Singleton<PlayerData>.Instance.Stats [GameStats.Field.totalBetting] == 0;
		config.showCombatTutor = false;
		
		GameEventsTrigger.AddEvent (new GameManager.LoadMatchCommand(config));
	}
	
	private IEnumerator StartSponsoredMatch () {
		sponsoredSplash.SetActive (true);

		UITools.SetLocalizedText (sponsoredSplash, "TXT_match_sponsored");

		JukeBox.Get ().FadeOutMusic (true);
		yield return new WaitForSeconds (2f);

		// The close handler is attached before the ad is requested. When ShowTag returns false, no
		// close is awaited and OnAdsClosed runs directly, which also detaches the handler.
		AdsManager.Instance.onAdClosed += OnAdsClosed;
		
		if (!AdsManager.ShowTag (AdsManager.TAG_PREMATCH)) {
			OnAdsClosed ();
		}
	}
	
	private void OnAdsClosed () {
		AdsManager.Instance.onAdClosed -= OnAdsClosed;

		// Manual report because ads can be shown on start
		Analytics.SendDesignEvent (Analytics.EventArea.GP, "MONEY_ADS", "Vungle", "PreFight");

		if (AdsManager.IsFailed ()) {
			// The alert receives this component and the method name as a string, so ProceedToGame
			// must keep its name for the callback to reach it.
			UIManager.ShowLocalizedAlert ("TXT_ads_not_shown", this, "ProceedToGame");
		} else {
			ProceedToGame (null);	
		}
	}

	private void ProceedToGame (GameObject dlg) {
		GameEventsTrigger.AddEvent (new GameManager.LoadMatchCommand(config));
	}
}
