/*
 * Drives the bet screen for the match held in BettingManager.selectedMatch: it shows both
 * fighters, opens a stake popup beside the chosen fighter, buys the bet and hands off to the match
 * simulation. RefreshContents reloads the match on every call but fills the UI only after Start
 * has wired the buttons, and Start replays that refresh. Confirming runs OnConfirmBet, then
 * GameActivities.BeginPurchase, then StartBetting. The server reply reaches
 * HandleOnBetStartSuccess, which starts the match and loads the simulation one second later.
 * lastBet holds the pending fighter and stake between the popup and the purchase.
 */
using UnityEngine;
using System.Collections;

public class BettingDetails : MonoBehaviour 
{
	/// <summary>
	/// Fighter and stake picked in the popup. StartBetting reads the character id and the coins
	/// once the purchase goes through.
	/// </summary>
	struct BetData
	{
		public Character character;
		public VirtualCurrency.Credits bet;
	}

	public GameObject btnBet1;
	public GameObject btnBet2;
	public GameObject fighter1;
	public GameObject fighter2;
	public GameObject betPopup;
	public GameObject currentBet;
	public GameObject btnClose;
	public Vector2 fighter1PopupPosition;
	public Vector2 fighter2PopupPosition;
	public GameObject btnInfo1;
	public GameObject btnInfo2;
	public GameObject boxerView;

	BetData lastBet;
	BettingMatch bettingMatch;
	bool started;
	/// <summary>
	/// Set once the server accepts the bet, which blocks opening fighter info while the simulation
	/// loads. Each RefreshContents clears it.
	/// </summary>
	bool betConfirmed;

	public void Awake()
	{
		lastBet.character = null;
		lastBet.bet = VirtualCurrency.Zero;
		bettingMatch = null;
	}

	void OnClosing()
	{
		btnClose.SetActive(true);
		betPopup.SetActive(false);
		HideMarkers();
	}

	/// <summary>
	/// The lambdas read bettingMatch at click time, not at wiring time, so the buttons act on
	/// whichever match the last RefreshContents loaded.
	/// </summary>
	public void Start()
	{
		btnBet1.AddComponent<UIEventListener>().onClick = (GameObject a)=> StartCoroutine(ShowPopup( bettingMatch.fighter1, bettingMatch.quoteFighter1 , fighter1PopupPosition ));
		btnBet2.AddComponent<UIEventListener>().onClick = (GameObject a)=> StartCoroutine(ShowPopup( bettingMatch.fighter2, bettingMatch.quoteFighter2 , fighter2PopupPosition ));
		btnInfo1.AddComponent<UIEventListener>().onClick = (GameObject a)=> OnShowOpponent ( bettingMatch.fighter1 );
		btnInfo2.AddComponent<UIEventListener>().onClick = (GameObject a)=> OnShowOpponent ( bettingMatch.fighter2 );
		started = true;
		BettingManager.Instance.UpdateTutorialStatus();
		RefreshContents();
	}

	public void RefreshContents()
	{
		bettingMatch = BettingManager.Instance.selectedMatch;
		betConfirmed = false;
		// bettingMatch is still stored before Start, so Start's own call to RefreshContents can
		// draw it.
		if (!started)
		{
			return;
		}
		UITools.SetLabelText(fighter1.transform, "txt_name", bettingMatch.fighter1.Name);
		UITools.SetLabelText(fighter1.transform, "txt_nick", bettingMatch.fighter1.Alias);
		UITools.SetLabelText(fighter1.transform, "txt_quota", StringUtils.FormatWithPrecision(bettingMatch.quoteFighter1, 2));

		UITools.SetLabelText(fighter2.transform, "txt_name", bettingMatch.fighter2.Name);
		UITools.SetLabelText(fighter2.transform, "txt_nick", bettingMatch.fighter2.Alias);
		UITools.SetLabelText(fighter2.transform, "txt_quota", StringUtils.FormatWithPrecision(bettingMatch.quoteFighter2, 2));

		fighter1.GetComponentInChildren<LevelBar>().RefreshData(bettingMatch.fighter1);
		fighter1.GetComponentInChildren<SnapTexture>().SetBoxer(bettingMatch.fighter1.Model);
		fighter2.GetComponentInChildren<LevelBar>().RefreshData(bettingMatch.fighter2);
		fighter2.GetComponentInChildren<SnapTexture>().SetBoxer(bettingMatch.fighter2.Model);

		betPopup.SetActive(false);

		// An existing activity means a bet is already placed, so the placed bet is shown instead
		// of the bet buttons.
		if (BettingManager.Instance.Activity != null)
		{
			ShowCurrentBet(true);
		}
		else
		{
			ShowCurrentBet(false);
		}
		ShowTutor();
	}


	void OnShowOpponent( Character character )
	{
		if (!betConfirmed)
		{
			UIManager.Context.SetObject("CharacterViewData", character);
			UIManager.ShowView(boxerView, UIManager.OpenMode.SubPanel);
			Analytics.SendDesignEvent(Analytics.EventArea.GP, "BET_OPPONENT_INFO", "View");
		}
	}

	void ShowCurrentBet(bool show)
	{
		currentBet.SetActive(show);
		if (show)
		{
			ShowButtons(false);
			lastBet.bet.coins = 0;
			lastBet.bet.gems = 0;
			UITools.SetLabelValue(currentBet, "txt_quotaValue", BettingManager.Instance.Activity.bet);
			// The current-bet panel sits at the popup position of the fighter the activity backs.
			// Any id other than fighter1's falls to fighter2's side.
			if (BettingManager.Instance.Activity.fighter == bettingMatch.fighter1.id)
			{
				// Converting the Vector2 leaves z at 0, so z is set to 1, the same depth ShowPopup
				// gives the stake popup.
				Vector3 pos = fighter1PopupPosition;
				pos.z = 1;
				currentBet.transform.localPosition = pos;
			}
			else
			{
				Vector3 pos = fighter2PopupPosition;
				pos.z = 1;
				currentBet.transform.localPosition = pos;
			}
			ShowBetArrow(currentBet);
		}
		else
		{
			ShowButtons(true);
			btnClose.SetActive(true);
			betPopup.SetActive(false);
		}
	}

	/// <summary>
	/// After 0.15 s it hides the bet and close buttons and opens the popup at the fighter's
	/// position. The gauge is bounded by the configured minimum and maximum coins and starts at the
	/// minimum. lastBet is primed to that minimum so it matches the gauge until OnConfirmBet reads
	/// the final value.
	/// </summary>
	IEnumerator ShowPopup( Character figher, float fighterQuota ,Vector3 position )
	{
		yield return new WaitForSeconds(0.15f);
		ShowButtons(false);
		btnClose.SetActive(false);
		betPopup.SetActive(true);
		position.z = 1;
		UITools.SetLabelText(betPopup.transform, "txt_quota", StringUtils.FormatWithPrecision(fighterQuota, 2));
		betPopup.GetComponentInChildren<IntegerGauge>().MinValue = GameDatabase.Instance.Configuration.bettingMinCoins;
		betPopup.GetComponentInChildren<IntegerGauge>().MaxValue = GameDatabase.Instance.Configuration.bettingMaxCoins;
		betPopup.GetComponentInChildren<IntegerGauge>().StartValue = GameDatabase.Instance.Configuration.bettingMinCoins;
		betPopup.transform.localPosition = position;
		lastBet.bet.coins = GameDatabase.Instance.Configuration.bettingMinCoins;
		lastBet.bet.gems = 0;
		lastBet.character = figher;
		ShowBetArrow(betPopup);
	}

	/// <summary>
	/// During the tutorial the close button is disabled. The step-3 tutor is shown only if it has
	/// not been shown before, with HideMarkers and ShowQuotaMarkers passed as its callbacks.
	/// </summary>
	void ShowTutor()
	{
		if (BettingManager.Instance.IsTutorialRunning)
		{
			transform.FindChild("SubMenuBtnRow/ibtn_close").GetComponent<UIImageButtonEx>().isEnabled = false;
			if (!Tutorial.Instance.WasTutorShown(TutorText.TUTOR_BETTING_STEP_3))
			{
				Tutorial.Instance.ShowTutor(TutorText.TUTOR_BETTING_STEP_3, HideMarkers, ShowQuotaMarkers);
			}
		}
		else
		{
			transform.FindChild("SubMenuBtnRow/ibtn_close").GetComponent<UIImageButtonEx>().isEnabled = true;
		}
	}

	void HideMarkers()
	{
		UITools.SetActive(transform.parent, "QuotaMarkers", false);
	}

	void ShowQuotaMarkers()
	{
		UITools.SetActive(transform.parent, "QuotaMarkers", true);
		UITools.SetLabelValue(transform.parent, "QuotaMarkers/txt_quota1", StringUtils.FormatWithPrecision(bettingMatch.quoteFighter1, 2));
		UITools.SetLabelValue(transform.parent, "QuotaMarkers/txt_quota2", StringUtils.FormatWithPrecision(bettingMatch.quoteFighter2, 2));
	}

	/// <summary>
	/// Acts only in the tutorial: it points the shared small arrow at the ibtn_fight child of the
	/// given panel.
	/// </summary>
	void ShowBetArrow(GameObject currentBet)
	{
		if (BettingManager.Instance.IsTutorialRunning)
		{
			Tutorial.Instance.EnableTutorialArrow("SmallRightArrow", true);
			Tutorial.Instance.SetArrowTarget("SmallRightArrow", currentBet.transform.FindChild("ibtn_fight"));
		}
	}

	/// <summary>
	/// Clears lastBet to no fighter and a zero stake. In the tutorial the close button stays hidden
	/// and only the arrow is turned off.
	/// </summary>
	IEnumerator OnCancelBet(GameObject go)
	{
		yield return new WaitForSeconds(0.15f);
		betPopup.SetActive(false);
		lastBet.character = null;
		lastBet.bet.coins = 0;
		lastBet.bet.gems = 0;
		ShowButtons(true);
		if (BettingManager.Instance.IsTutorialRunning)
		{
			Tutorial.Instance.EnableTutorialArrow("SmallRightArrow", false);
		}
		else
		{
			btnClose.SetActive(true);
		}
	}

	/// <summary>
	/// The info buttons stay visible but lose their colliders, so they can't be clicked while a
	/// popup or the current bet is shown.
	/// </summary>
	void ShowButtons(bool show)
	{
		btnBet1.SetActive(show);
		btnBet2.SetActive(show);
		btnInfo1.GetComponent<Collider>().enabled = show;
		btnInfo2.GetComponent<Collider>().enabled = show;
	}

	/// <summary>
	/// Reads the final stake from the gauge. In the tutorial a stake above the player's coins is
	/// cut to all the coins, so a gauge at 500 with 300 coins bets 300. Outside the tutorial the
	/// stake goes to BeginPurchase as chosen, with StartBetting as its callback.
	/// </summary>
	void OnConfirmBet(GameObject go)
	{
		lastBet.bet.coins = betPopup.GetComponentInChildren<IntegerGauge>().Value;
		lastBet.bet.gems = 0;

		if (BettingManager.Instance.IsTutorialRunning && !PlayerData.Instance.Credits.HasEnoughCoins( lastBet.bet.coins ) )
		{
			Analytics.SendDesignEvent(Analytics.EventArea.GP, "BET_NO_COINS");
			lastBet.bet.coins = PlayerData.Instance.Credits.Coins;
		}
		GameActivities.BeginPurchase(lastBet.bet, StartBetting );
	}

	void StartBetting()
	{
		// The request carries the match, the chosen fighter id and the stake, plus the price
		// GameActivities recorded for the purchase.
		var start = new StartBetChallenge( bettingMatch, lastBet.character.id, lastBet.bet.coins);
		start.SetArg("cost.coins", GameActivities.LastPrice.coins);
		start.SetArg("cost.gems", GameActivities.LastPrice.gems);

		start.OnComplete += HandleOnBetStartSuccess;
		start.Send();
		Tutorial.Instance.EnableTutorialArrow("SmallRightArrow", false);
	}

	/// <summary>
	/// Restarts the match from the stored activity and loads it with no delay.
	/// </summary>
	void OnFight(GameObject go)
	{
		Tutorial.Instance.EnableTutorialArrow("SmallRightArrow", false);
		BettingManager.Instance.StartBetMatch( BettingManager.Instance.Activity );
		HideMarkers();
		LoadSimulation();
	}

	/// <summary>
	/// Builds the activity from the reply's "bet" object and applies the server balance. It then
	/// starts the match through BettingManager, so CurrentChallenge is set before LoadSimulation
	/// reads it. The close collider and betConfirmed keep the screen from being left or reused
	/// during the one-second wait.
	/// </summary>
	void HandleOnBetStartSuccess ( AsyncCommand command ) {
		BetActivity activity = new BetActivity();
		var json = command.GetJsonObject ();
		activity.ParseFromJSON (json.GetObject ("bet"));
		ServerBalance balance = ServerBalance.ParseFromJSON (json);
		GameActivities.ApplyPriceCost ("Betting", "BuyBet", balance);

		Analytics.SendValueEvent( Analytics.EventArea.GP , "BET_BUY" );
		BettingManager.Instance.StartBetMatch (activity);
		betPopup.SetActive (false);
		betConfirmed = true;
		transform.FindChild("SubMenuBtnRow/ibtn_close").GetComponent<Collider>().enabled = false;

		Invoke ("LoadSimulation", 1);
	}

	/// <summary>
	/// Needs a MatchLoader on this object and a challenge already built by StartBetMatch.
	/// </summary>
	void LoadSimulation()
	{
		MatchLoader loader = GetComponent<MatchLoader>();
		loader.StartBettingMatch( BettingManager.Instance.CurrentChallenge );
	}
}
