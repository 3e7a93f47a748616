/*
 * Shows the outcome of the running bet and, on proceed, reports it to the server and goes back a
 * screen. RefreshContents reads BettingManager.Activity, so a bet must be running. OnProceed
 * updates local stats and sends CompleteBet. The reply applies the balance, plays the coin
 * animation on a win, lets BettingManager close the bet, and goes back after one second.
 */
using UnityEngine;

public class BettingResults : MonoBehaviour 
{
	public GameObject btnProceed;
	public GameObject btnRedeem;
	public GameObject figher1;
	public GameObject figher2;
	public GameObject figher1Head;
	public GameObject figher2Head;
	public GameObject wonCoins;
	public GameObject txtPageTitle;
	public GameObject txtTitle;
	public GameObject txtResult;

	public AudioClip jingleWin;
	public AudioClip jingleLose;
	//start

	void Start () 
	{
		btnProceed.AddComponent<UIEventListener>().onClick = (GameObject a)=> OnProceed();
		btnRedeem.AddComponent<UIEventListener>().onClick = (GameObject a)=> OnProceed();
	}

	void RefreshContents()
	{
		BetActivity activity = BettingManager.Instance.Activity;

		UITools.SetLocalizedText(txtTitle, "TXT_betting_results");

		UITools.SetCharacterName2Row(figher1.transform, "txt_name", activity.fighter1.Name, activity.fighter1.Alias);
		UITools.SetCharacterName2Row(figher2.transform, "txt_name", activity.fighter2.Name, activity.fighter2.Alias);

		// The winner mark goes on the first head when the winner equals the fighter the player
		// backed, and on the second head otherwise.
		UITools.SetActive(figher1Head.transform, "winner", (activity.winner == activity.fighter));
		UITools.SetActive(figher2Head.transform, "winner", (activity.winner != activity.fighter));

		figher1Head.GetComponentInChildren<SnapTexture>().SetBoxer(activity.fighter1.Model);
		figher2Head.GetComponentInChildren<SnapTexture>().SetBoxer(activity.fighter2.Model);

		// Any positive gain counts as a win and swaps Proceed for Redeem. Both buttons call
		// OnProceed.
		if ( activity.gain > 0 )
		{
			UITools.SetLocalizedText(txtResult, "TXT_bet_won");
			UITools.SetLabelIncrement(wonCoins, activity.gain );
			btnProceed.SetActive(false);
			btnRedeem.SetActive(true);
		}
		else
		{
			btnProceed.SetActive(true);
			btnRedeem.SetActive(false);
			UITools.SetLocalizedText(txtResult, "TXT_bet_lose");
			wonCoins.SetActive(false);
		}

		JukeBox.Get().PlayJingle( activity.gain > 0 );
	}

	void OnProceed()
	{
		BetActivity betActivity = BettingManager.Instance.Activity;
		// Stats are updated before the check, so a total of 1 means this was the player's first
		// bet, the one made in the tutorial.
		PlayerData.Instance.Stats.UpdateBettingStats(betActivity);
		if (PlayerData.Instance.Stats[GameStats.Field.totalBetting] == 1)
		{
			Analytics.SendDesignEvent(Analytics.EventArea.GP , "BET_TUTORIAL" , "End");
		}
		var completeBet = new CompleteBet();
		// betActivity is captured before sending because OnBetCompleted, called inside this
		// handler, clears BettingManager.Activity.
		completeBet.OnComplete += delegate ( AsyncCommand asyncCommand) {
			if ( betActivity.gain > 0)
			{
				EventPublisher.Instance.notifyEvent(GameEvent.BETTING_WON);
				GetComponent<PlayBonusAnimation>().PlayCoinsGain(betActivity.gain);
			}

			var json = asyncCommand.GetJsonObject();
			var balance = ServerBalance.ParseFromJSON (json);
			Analytics.SendDesignEvent(Analytics.EventArea.GP , betActivity.gain , "BET_RESULT_WON" );
							
			GameActivities.ApplyCreditsGains (balance , "Betting" , "WinBet");
			BettingManager.Instance.OnBetCompleted(json);
			PlayerData.Instance.Credits.Update(balance);
			
			Invoke("OnBack" , 1f);
		};
		completeBet.Send();
	}

	void OnBack()
	{
		UIManager.Instance.Back(1);
	}
}
