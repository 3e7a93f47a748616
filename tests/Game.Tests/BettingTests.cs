/*
 * Checks the betting flow against a ServerFixture. Each test signs in, syncs and marks the
 * tutorial done, then builds the betting screens with Build and drives them through UICamera
 * clicks. It advances the game with RunUntil and PlayerLoop.Frame. The screens and the tests share
 * state through the BettingManager, PlayerData, MissionManager and GameDatabase singletons and the
 * fixture's server. Each test therefore asserts both what the labels show and what those
 * singletons hold, and after a synchronization it checks again what the server kept. The helpers
 * build on each other: PlaceBet calls OpenList, Watched needs the challenge PlaceBet started, and
 * DayPlayed plays every match through requests alone.
 */
using System;
using System.Linq;
using BC_Json;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Daily bets through the betting screens: the match list, the bet details with the stake popup, the
	// results once the arena has played the match, and the dialog that brings the next set of bets early.
	public class BettingTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance of the class for each test and disposes it afterwards, so
		/// each test gets its own fixture and server.
		/// </summary>
		readonly ServerFixture f = new ServerFixture();

		public void Dispose()
		{
			f.Dispose();
		}

		/// <summary>
		/// Holds the components Build wires up, so tests reach buttons, rows and the gauge directly
		/// instead of searching the hierarchy.
		/// </summary>
		sealed class Screens
		{
			public BettingList list;
			public BettingDetails details;
			public BettingResults results;
			public QuickSkipDialog skip;
			public BettingListItem[] rows;
			public IntegerGauge gauge;
		}

		// A fighter's panel: names, odds, level and head.
		static GameObject Fighter(GameObject parent, string name)
		{
			GameObject go = MenuScene.Node(name, parent);
			foreach (string label in new[] { "txt_name", "txt_nick", "txt_quota" })
				MenuScene.Label(go, label);
			// The level bar's value is the txt_level label created just before, in the same
			// fighter panel.
			MenuScene.Node("level", go).AddComponent<LevelBar>().value = MenuScene.Label(go, "txt_level");
			MenuScene.Node("head", go).AddComponent<SnapTexture>();
			return go;
		}

		static Screens Build()
		{
			// Every screen is created hidden through MenuScene.Hide, so only UIManager.ShowView or
			// ShowStack brings one up. Child names such as ibtn_fight, SubMenuBtnRow/ibtn_close
			// and winner are the paths the tests later look up with FindChild, so renaming a node
			// here breaks those lookups.
			GameObject root = MenuScene.Menu();
			var s = new Screens();
			GameObject betting = MenuScene.Node("betting", root);
			GameObject markers = MenuScene.Hide(MenuScene.Node("QuotaMarkers", betting));
			MenuScene.Label(markers, "txt_quota1");
			MenuScene.Label(markers, "txt_quota2");

			GameObject details = MenuScene.Hide(MenuScene.Node("BetDetails", betting));
			s.details = details.AddComponent<BettingDetails>();
			details.AddComponent<MatchLoader>();
			s.details.btnBet1 = MenuScene.Button(details, "ibtn_bet1");
			s.details.btnBet2 = MenuScene.Button(details, "ibtn_bet2");
			s.details.btnInfo1 = MenuScene.Button(details, "ibtn_info1");
			s.details.btnInfo2 = MenuScene.Button(details, "ibtn_info2");
			s.details.fighter1 = Fighter(details, "fighter1");
			s.details.fighter2 = Fighter(details, "fighter2");
			// The popup holds the stake gauge and its own ibtn_fight. PlaceBet passes that button
			// to OnConfirmBet, and CurrentBet's button of the same name is not used there.
			s.details.betPopup = MenuScene.Hide(MenuScene.Node("BetPopup", details));
			MenuScene.Label(s.details.betPopup, "txt_quota");
			MenuScene.Button(s.details.betPopup, "ibtn_fight");
			GameObject gauge = MenuScene.Node("gauge", s.details.betPopup);
			s.gauge = gauge.AddComponent<IntegerGauge>();
			s.gauge.btnMinus = MenuScene.Button(gauge, "ibtn_minus");
			s.gauge.btnPlus = MenuScene.Button(gauge, "ibtn_plus");
			s.gauge.label = MenuScene.Label(gauge, "txt_value");
			s.details.currentBet = MenuScene.Hide(MenuScene.Node("CurrentBet", details));
			MenuScene.Label(s.details.currentBet, "txt_quotaValue");
			MenuScene.Button(s.details.currentBet, "ibtn_fight");
			s.details.btnClose = MenuScene.Button(details, "ibtn_back");
			// BoxerView hangs under betting, not under the details. The last test opens it as a
			// subpanel to leave the list and then goes Back to return to it.
			s.details.boxerView = MenuScene.Hide(MenuScene.Node("BoxerView", betting));
			// The first test reads this close button's UIImageButtonEx state during the tutorial,
			// and its collider after the bet is confirmed.
			MenuScene.Button(MenuScene.Node("SubMenuBtnRow", details), "ibtn_close");

			GameObject list = MenuScene.Hide(MenuScene.Node("BetList", betting));
			s.list = list.AddComponent<BettingList>();
			s.list.betDetails = details;
			s.list.scrollView = MenuScene.Node("scroll", list);
			// The first test expects this collider disabled while the betting tutorial runs, so
			// the list cannot be dragged then.
			s.list.scrollView.AddComponent<BoxCollider>();
			s.list.scrollView.AddComponent<UIPanel>();
			s.list.scrollView.AddComponent<UIDraggablePanel>();
			GameObject grid = MenuScene.Node("grid", s.list.scrollView);
			grid.AddComponent<UIGrid>();
			grid.AddComponent<UICenterOnChild>();
			// The rows get their match data only after the list is shown; OpenList waits for
			// rows[0].match for that reason.
			s.rows = new BettingListItem[3];
			for (int i = 0; i < s.rows.Length; i++)
			{
				GameObject row = MenuScene.Node("match" + i, grid);
				s.rows[i] = row.AddComponent<BettingListItem>();
				s.rows[i].btnBet = MenuScene.Button(row, "ibtn_bet");
				s.rows[i].fighter1 = Fighter(row, "fighter1");
				s.rows[i].fighter2 = Fighter(row, "fighter2");
			}

			GameObject results = MenuScene.Hide(MenuScene.Node("BetResults", betting));
			s.results = results.AddComponent<BettingResults>();
			var bonus = results.AddComponent<PlayBonusAnimation>();
			bonus.spawnPosition = MenuScene.Node("spawn", results).transform;
			// The bonus animation ends at the coins button of MenuScene.Cash. The won-bet test
			// waits for Cash's coin label to reach the new total.
			bonus.endPosition = MenuScene.Cash.coinsBtn.transform;
			bonus.target = MenuScene.Cash.gameObject;
			s.results.btnProceed = MenuScene.Button(results, "ibtn_proceed");
			s.results.btnRedeem = MenuScene.Button(results, "ibtn_redeem");
			s.results.figher1 = MenuScene.Node("fighter1", results);
			s.results.figher2 = MenuScene.Node("fighter2", results);
			MenuScene.Label(s.results.figher1, "txt_name");
			MenuScene.Label(s.results.figher2, "txt_name");
			s.results.figher1Head = MenuScene.Node("head1", results);
			s.results.figher2Head = MenuScene.Node("head2", results);
			foreach (GameObject head in new[] { s.results.figher1Head, s.results.figher2Head })
			{
				// Each result head gets a hidden winner marker. The won-bet test expects
				// fighter1's marker shown after a fighter1 win.
				MenuScene.Hide(MenuScene.Node("winner", head));
				MenuScene.Node("tex", head).AddComponent<SnapTexture>();
			}
			s.results.wonCoins = MenuScene.Label(results, "txt_won").gameObject;
			s.results.txtPageTitle = MenuScene.Label(results, "txt_page").gameObject;
			s.results.txtTitle = MenuScene.Label(results, "txt_title").gameObject;
			s.results.txtResult = MenuScene.Label(results, "txt_result").gameObject;

			// The skip dialog lives under MenuScene.Dialogs, not under the menu root. The last two
			// tests expect it to come up when the list opens with every bet of the day played.
			GameObject dialog = MenuScene.Hide(MenuScene.Node("QuickSkipDialog", MenuScene.Dialogs()));
			s.skip = dialog.AddComponent<QuickSkipDialog>();
			s.skip.btnCancel = MenuScene.Button(dialog, "Cancel");
			s.skip.btnSkip = MenuScene.Button(dialog, "Skip");
			s.skip.btnReduce = MenuScene.Button(dialog, "Reduce");
			s.skip.text = MenuScene.Label(dialog, "txt_text");
			s.skip.time = MenuScene.Label(dialog, "txt_time");
			s.skip.cost = MenuScene.Label(dialog, "txt_cost");
			s.skip.skipText = MenuScene.Label(dialog, "txt_skip");
			s.skip.reductionText = MenuScene.Label(dialog, "txt_reduce");
			MenuScene.Node("MainMenu", root).AddComponent<NotEnoughCredits>();
			return s;
		}

		// The betting tab opens the match list.
		void OpenList(Screens s)
		{
			UIManager.ShowView(s.list.gameObject, UIManager.OpenMode.Panel);
			// The list has to be active and its first row filled before anything is clicked. The
			// extra frame follows before the caller's first click.
			Assert.True(f.RunUntil(() => s.list.gameObject.activeSelf && s.rows[0].match != null));
			PlayerLoop.Frame();
		}

		static string Text(GameObject parent, string path)
		{
			// The path may be nested with '/'. A missing child makes FindChild return null, and
			// the GetComponent call then throws.
			return parent.transform.FindChild(path).GetComponent<UILabel>().text;
		}

		// The first bet, taken as the player does in the betting tutorial: the first row's Bet, the fighter's
		// button, one step up on the gauge, then the popup's confirm (a scene button sends OnConfirmBet).
		int PlaceBet(Screens s, bool onFighter2)
		{
			OpenList(s);
			// Both the list and the details show a tutorial step while the betting tutorial runs;
			// each is closed before the next click.
			Assert.True(MenuScene.CloseTutor());
			Assert.True(UICamera.Click(s.rows[0].btnBet));
			Assert.True(f.RunUntil(() => s.details.gameObject.activeSelf));
			PlayerLoop.Frame();
			Assert.True(MenuScene.CloseTutor());
			Assert.True(UICamera.Click(onFighter2 ? s.details.btnBet2 : s.details.btnBet1));
			Assert.True(f.RunUntil(() => s.details.betPopup.activeSelf));
			PlayerLoop.Frame();
			// A single plus step from the starting value: the stake becomes bettingMinCoins +
			// step.
			Assert.True(UICamera.Click(s.gauge.btnPlus));
			s.details.SendMessage("OnConfirmBet", s.details.betPopup.transform.FindChild("ibtn_fight").gameObject);
			// The loading screen marks the bet as accepted and the match on its way.
			Assert.True(f.RunUntil(() => UIManager.Instance.IsLoadingScreenActive));
			// Returns the stake the gauge held at confirmation, which the won-bet test multiplies
			// by the odds.
			return s.gauge.Value;
		}

		[Fact]
		public void Bet_TheFirstBetIsTheTutorialOne_TheStakeFromTheGaugeIsPaid_AndTheMatchIsLoadedFromTheServersSeed()
		{
			f.SignIn();
			f.Sync();
			MenuScene.TutorialDone();
			Screens s = Build();
			OpenList(s);
			// Taken before any click so that selectedMatch can be compared by identity with
			// Assert.Same.
			BettingData day = BettingManager.Instance.Betting;
			BettingMatch match = day.GetMatch(0);
			// The betting tutorial is still running after MenuScene.TutorialDone. While it runs,
			// only the first row's Bet takes clicks and the scroll view's collider is off.
			Assert.True(BettingManager.Instance.IsTutorialRunning);
			Assert.True(MenuScene.CloseTutor());
			Assert.Equal(day.GetMatch(1).fighter1.Name, Text(s.rows[1].fighter1, "txt_name"));
			Assert.True(s.rows[0].btnBet.GetComponent<Collider>().enabled);
			Assert.False(s.rows[1].btnBet.GetComponent<Collider>().enabled);
			Assert.False(s.list.scrollView.GetComponent<Collider>().enabled);

			Assert.True(UICamera.Click(s.rows[0].btnBet));
			Assert.True(f.RunUntil(() => s.details.gameObject.activeSelf));
			PlayerLoop.Frame();
			Assert.True(MenuScene.CloseTutor());
			Assert.Same(match, BettingManager.Instance.selectedMatch);
			Assert.Equal(match.fighter2.Name, Text(s.details.fighter2, "txt_name"));
			// The details cannot be closed during the tutorial bet.
			Assert.False(s.details.transform.FindChild("SubMenuBtnRow/ibtn_close").GetComponent<UIImageButtonEx>().isEnabled);

			Assert.True(UICamera.Click(s.details.btnBet2));
			Assert.True(f.RunUntil(() => s.details.betPopup.activeSelf));
			PlayerLoop.Frame();
			GameConfiguration conf = GameDatabase.Instance.Configuration;
			// The gauge starts at bettingMinCoins and minus does not go below it. With a minimum
			// of 100 and a step of 50, minus leaves 100 and plus shows "150".
			Assert.Equal(conf.bettingMinCoins, s.gauge.Value);
			// Choosing fighter2 hides the other fighter's Bet button in the popup.
			Assert.False(s.details.btnBet1.activeSelf);
			Assert.True(UICamera.Click(s.gauge.btnMinus));
			Assert.Equal(conf.bettingMinCoins, s.gauge.Value);
			Assert.True(UICamera.Click(s.gauge.btnPlus));
			int stake = conf.bettingMinCoins + s.gauge.step;
			Assert.Equal(stake.ToString(), s.gauge.label.text);
			int coins = PlayerData.Instance.Credits.Coins;

			s.details.SendMessage("OnConfirmBet", s.details.betPopup.transform.FindChild("ibtn_fight").gameObject);
			Assert.True(f.RunUntil(() => UIManager.Instance.IsLoadingScreenActive));
			// The stake is taken from the coins as soon as the bet is confirmed, before any result
			// exists.
			Assert.Equal(coins - stake, PlayerData.Instance.Credits.Coins);
			Assert.False(s.details.betPopup.activeSelf);
			// While the match loads, the close button's collider is off, so the details cannot be
			// left.
			Assert.False(s.details.transform.FindChild("SubMenuBtnRow/ibtn_close").GetComponent<Collider>().enabled);
			BetActivity bet = BettingManager.Instance.Activity;
			Assert.Equal(match.matchId, bet.matchId);
			Assert.Equal("fighter2", bet.fighter);
			Assert.Equal(stake, bet.bet);
			Challenge fight = BettingManager.Instance.CurrentChallenge;
			// The challenge is built from the bet's matchSeed. The fighter bet on becomes
			// CurrentCharacter and the other one the opponent, and the battle's fighter1 is not
			// marked human.
			Assert.Equal(bet.matchSeed, fight.MatchSeed);
			Assert.Equal(match.fighter2.Name, fight.CurrentCharacter.Name);
			Assert.Equal(match.fighter1.Name, fight.CurrentOpponent.Name);
			Assert.False(fight.CurrentBattle.fighter1.IsHuman);

			// After synchronizing from the server, the activity still names the same match, so the
			// bet was stored on the server.
			f.Run(BettingManager.Instance.Synchronize());
			Assert.Equal(match.matchId, BettingManager.Instance.Activity.matchId);
		}

		// The arena's end of a betting match (BoxingSimulation.EnterExitScene): the results sent and kept, then
		// the menu that comes back opens the results over the list (MainMenu.OpenMatchResults).
		void Watched(Screens s, bool pickWon)
		{
			ChallengeMatchResults results = BettingManager.Instance.CurrentChallenge.CurrentBattle.results;
			// Winner 0 is fighter1. With pickWon true, fighter1 wins, which is a winning bet only
			// for a bet on fighter1, as in PlaceBet(s, false) of the one caller.
			results.winner = pickWon ? 0 : 1;
			// Three rounds, each given to the overall winner.
			for (int round = 0; round < 3; round++)
				results.roundResults.Add(new ChallengeRoundResults { winner = results.winner });
			var report = new BettingSetResults(op.Serialize(results.ToJSON()));
			// The server's reply to the report goes to OnBetResults together with the results'
			// skip2 flag.
			report.OnComplete += c => BettingManager.Instance.OnBetResults(c.Result, results.skip2);
			f.Run(report);
			// The confirm left the loading screen up, so it is hidden first. The results screen is
			// then stacked over the list, and Redeem returns to the list.
			UIManager.Instance.HideLoadingScreen();
			UIManager.ShowStack(s.results.gameObject, s.list.gameObject);
			Assert.True(f.RunUntil(() => s.results.gameObject.activeSelf));
			PlayerLoop.Frame();
		}

		[Fact]
		public void BetResult_AWonBetShowsItsGain_RedeemCreditsTheCoins_CompletesTheBetMission_AndTheMatchIsPlayed()
		{
			f.SignIn();
			f.Sync();
			MenuScene.TutorialDone();
			Screens s = Build();
			int stake = PlaceBet(s, false);
			BettingMatch match = BettingManager.Instance.selectedMatch;
			int coins = PlayerData.Instance.Credits.Coins;

			Watched(s, true);
			BetActivity bet = BettingManager.Instance.Activity;
			// gain = Math.Round(stake * quoteFighter1), which rounds halves to even: a stake of
			// 150 at 1.85 gives 277.5, which becomes 278.
			int gain = (int)Math.Round(stake * match.quoteFighter1);
			Assert.Equal(gain, bet.gain);
			Assert.Equal(bet.fighter, bet.winner);
			// A won bet offers Redeem and hides Proceed.
			Assert.True(s.results.btnRedeem.activeSelf);
			Assert.False(s.results.btnProceed.activeSelf);
			Assert.Equal(UITools.FormatIncString(gain), s.results.wonCoins.GetComponent<UILabel>().text);
			Assert.True(s.results.figher1Head.transform.FindChild("winner").gameObject.activeSelf);

			Assert.True(UICamera.Click(s.results.btnRedeem));
			Assert.True(f.RunUntil(() => !s.results.gameObject.activeSelf && s.list.gameObject.activeSelf));
			// Redeem credits the gain, clears the activity, marks the match played, completes
			// MIS_BET_1 and counts one betting win.
			Assert.Equal(coins + gain, PlayerData.Instance.Credits.Coins);
			Assert.Null(BettingManager.Instance.Activity);
			Assert.True(match.played);
			Assert.Equal(MissionStatus.COMPLETED, MissionManager.Instance.Missions["MIS_BET_1"].status);
			Assert.Equal(1, PlayerData.Instance.Stats[GameStats.Field.totalBettingWins]);
			PlayerLoop.Frame();
			// After one frame, the played match's row no longer offers Bet.
			Assert.False(s.rows[0].btnBet.activeSelf);
			// The coin label on Cash catches up over several frames, hence RunUntil rather than a
			// direct check.
			Assert.True(f.RunUntil(() => MenuScene.Cash.coinsFx.label.text == (coins + gain).ToString()));
			// After a server synchronization the coins are unchanged, so the gain was stored on
			// the server.
			f.Run(PlayerData.Instance.Syncronize());
			Assert.Equal(coins + gain, PlayerData.Instance.Credits.Coins);
		}

		// Every bet of the day played (sent as the details and results screens send them), then the state the
		// game synchronizes.
		void DayPlayed()
		{
			// The day's matches are collected into a list first, then each one is played with its
			// own pair of requests.
			foreach (BettingMatch match in Enumerable.Range(0, BettingManager.Instance.Betting.MatchCount).Select(BettingManager.Instance.Betting.GetMatch).ToList())
			{
				// LastPrice is set to the minimum stake, and the request carries the same coins
				// and gems as its cost arguments.
				GameActivities.LastPrice = new VirtualCurrency.Credits(GameDatabase.Instance.Configuration.bettingMinCoins, 0);
				var start = new StartBetChallenge(match, match.fighter1.id, GameActivities.LastPrice.coins);
				start.SetArg("cost.coins", GameActivities.LastPrice.coins);
				start.SetArg("cost.gems", GameActivities.LastPrice.gems);
				Assert.True(f.Run(start).IsSuccess);
				// CompleteBet closes each started bet without any match being simulated.
				Assert.True(f.Run(new CompleteBet()).IsSuccess);
			}
			f.Run(PlayerData.Instance.Syncronize());
			f.Run(BettingManager.Instance.Synchronize());
			// Only after both synchronizations does the manager report the whole day as played.
			Assert.True(BettingManager.Instance.AllBettingsCompleted);
		}

		[Fact]
		public void MoreBets_WithTheDayPlayedTheListOffersTheSkip_PaidInBucksItBringsANewSetOfBets()
		{
			f.SignIn();
			f.Sync();
			MenuScene.TutorialDone();
			DayPlayed();
			string played = BettingManager.Instance.Betting.GetMatch(0).matchId;
			Screens s = Build();
			UIManager.ShowView(s.list.gameObject, UIManager.OpenMode.Panel);
			// With the day played, opening the list brings up the skip dialog.
			Assert.True(f.RunUntil(() => s.skip.gameObject.activeSelf));
			PlayerLoop.Frame();
			Assert.False(BettingManager.Instance.IsTutorialRunning);
			// Integer arithmetic: 30 gems at a reduction of 50 cost 1500/100 = 15, and 25 gems at
			// 50 cost 1250/100 = 12, with the remainder dropped.
			int cost = GameDatabase.Instance.Configuration.bettingUnlock.gems * GameDatabase.Instance.QuickSkipReduction.GetBettingReduction(100) / 100;
			Assert.Equal(UITools.FormatDecString(cost), s.skip.cost.text);
			Assert.Equal(TextManager.GetText("TXT_betting_check_more"), s.skip.text.text);
			// The skip dialog offers no Reduce option for bets.
			Assert.False(s.skip.btnReduce.activeSelf);
			int gems = PlayerData.Instance.Credits.Gems;

			Assert.True(UICamera.Click(s.skip.btnSkip));
			// Paying the skip brings a new set of bets. The wait lasts until the manager no longer
			// reports the day complete and row 0 shows Bet again.
			Assert.True(f.RunUntil(() => !BettingManager.Instance.AllBettingsCompleted && s.rows[0].btnBet.activeSelf));
			Assert.False(s.skip.gameObject.activeSelf);
			Assert.Equal(gems - cost, PlayerData.Instance.Credits.Gems);
			BettingData day = BettingManager.Instance.Betting;
			// The first match of the new set differs from the played one, so the set really
			// changed.
			Assert.NotEqual(played, day.GetMatch(0).matchId);
			Assert.Same(day.GetMatch(0), s.rows[0].match);
			Assert.Equal(day.GetMatch(0).fighter1.Name, Text(s.rows[0].fighter1, "txt_name"));
			// After synchronizing, the gem balance still shows the payment, so the server kept it.
			f.Run(PlayerData.Instance.Syncronize());
			Assert.Equal(gems - cost, PlayerData.Instance.Credits.Gems);
		}

		[Fact]
		public void MoreBets_ShortOfBucksTheSkipIsRefusedAndNothingSent_OnceTheWaitIsOverTheNewSetComesFree()
		{
			f.SignIn();
			f.Sync();
			MenuScene.TutorialDone();
			DayPlayed();
			BettingData played = BettingManager.Instance.Betting;
			Screens s = Build();
			UIManager.ShowView(s.list.gameObject, UIManager.OpenMode.Panel);
			Assert.True(f.RunUntil(() => s.skip.gameObject.activeSelf));
			PlayerLoop.Frame();
			int cost = GameDatabase.Instance.Configuration.bettingUnlock.gems * GameDatabase.Instance.QuickSkipReduction.GetBettingReduction(100) / 100;
			int gems = PlayerData.Instance.Credits.Gems;
			// The gems are set one below the cost, so the skip cannot be paid.
			PlayerData.Instance.Credits.Initialize(PlayerData.Instance.Credits.Coins, cost - 1);
			// The request count is taken before the click to prove that the refusal sends nothing.
			int requests = f.Server.Requests;

			Assert.True(UICamera.Click(s.skip.btnSkip));
			Assert.True(f.RunUntil(() => !string.IsNullOrEmpty(MenuScene.AlertText())));
			Assert.Equal(TextManager.GetFormattedText("TXT_alert_no_bucks", cost), MenuScene.AlertText());
			Assert.Equal(requests, f.Server.Requests);
			Assert.Same(played, BettingManager.Instance.Betting);
			// Cancelling closes the alert, after which AlertText returns null.
			UICamera.Click(UIManager.Instance.dialogAlert.GetComponent<UIDialog>().btnCancel);
			Assert.True(f.RunUntil(() => MenuScene.AlertText() == null));

			// A day later the list asks for the new set itself.
			UIManager.ShowView(s.details.boxerView, UIManager.OpenMode.SubPanel);
			Assert.True(f.RunUntil(() => s.details.boxerView.activeSelf));
			// The server's clock is moved to one minute past the played set's unlockDate; the
			// synchronization then brings that time to the game.
			f.Server.TimeShift = played.unlockDate - DateTime.UtcNow + TimeSpan.FromMinutes(1);
			f.Run(PlayerData.Instance.Syncronize());
			// Going back from BoxerView reopens the list. The list now fetches the new set by
			// itself, with no dialog and no gems spent.
			UIManager.Instance.Back(1);
			Assert.True(f.RunUntil(() => !BettingManager.Instance.AllBettingsCompleted && s.rows[0].btnBet.activeSelf));
			Assert.False(s.skip.gameObject.activeSelf);
			Assert.Equal(gems, PlayerData.Instance.Credits.Gems);
		}
	}
}
