/*
 * Each test drives the game's own managers and commands through a ServerFixture, then checks what
 * the game parsed from the reply. Most tests open with the same path: guest sign-in, the boot sync
 * that fills wallet and market, and often a hire that sets the current boxer. Paid commands carry
 * cost.coins and cost.gems read from GameActivities.LastPrice, so LastPrice is set first. f.Run,
 * RunUntil or RunCommands then steps frames until the reply is dispatched. Where only the server
 * balance comes back, the test applies it with ApplyPriceCost before comparing the wallet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using BC_Json;
using OnePF;
using Xunit;

namespace Game.Tests
{
	// One command of each route family, sent by the game's own classes to the server stand-in, and what the
	// game's parsers made of the reply; then the error paths the client acts on.
	public class ServerRoutesTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new class instance for each test, so every test gets its own fixture:
		/// player loop, data folder and server on a free port, with the process-wide services only
		/// reset.
		/// </summary>
		readonly ServerFixture f = new ServerFixture();

		/// <summary>
		/// Runs after each test and stops the server and the player loop. Catalogue state that
		/// lives once per process is not reset here, so a test that changes it must restore it
		/// itself.
		/// </summary>
		public void Dispose()
		{
			f.Dispose();
		}

		/// <summary>
		/// The shared preamble: sign in, sync, then hire the first LIGHT offer, which becomes
		/// current because no boxer exists yet.
		/// </summary>
		Character Start()
		{
			f.SignIn();
			f.Sync();
			return f.Hire();
		}

		[Fact]
		public void Account_GuestRegistersThenLogsInWithItsNonce()
		{
			f.SignIn();
			UserProfile player = PlayerData.Instance.Player;
			Assert.True(player.IsValid);
			Assert.False(string.IsNullOrEmpty(f.Client.Token));
			Assert.Equal(player.userID.ToString(), f.Client.UserId);

			f.Client.CloseSession();
			// Logging in again with the id and nonce from registration must yield a new token. The
			// profile object taken before the login must then read an accessCount of 2, so the
			// reply updated that same object.
			f.Client.LoginWithUserId(player.userID, player.nonce);
			Assert.True(f.RunUntil(() => f.Client.LoggedIn));
			Assert.Equal(2, player.accessCount);
			Assert.False(string.IsNullOrEmpty(f.Client.Token));
		}

		[Fact]
		public void Me_BootSyncFillsWalletSlotsAndMarket()
		{
			f.SignIn();
			f.Sync();
			Assert.True(PlayerData.Instance.IsLoaded);
			// The expected coins come from the server's START_COINS setting, with 500 as the
			// default passed to Conf.
			Assert.Equal(f.Server.Data.Conf("START_COINS", 500), PlayerData.Instance.Credits.Coins);
			Assert.True(PlayerData.Instance.GymSlotCount > 0);
			// Every weight category must offer at least one base boxer, since Hire takes element
			// [0].
			foreach (string weight in CharacterAttributes.categories)
				Assert.NotEmpty(CharacterManager.Instance.BaseMarketplace.GetCharactersByCategory(weight, false));
		}

		[Fact]
		public void Rewards_DailyRewardIsOfferedAndRedeemed()
		{
			f.SignIn();
			f.Sync();
			UserReward daily = RewardManager.Instance.DailyReward;
			Assert.NotNull(daily);
			int coins = PlayerData.Instance.Credits.Coins;

			// RedeemReward sends its own command, so RunCommands(1) waits for one completion. The
			// wallet must then grow by the DailyChain entry at the reward's chainLevel, and no
			// daily reward may remain.
			RewardManager.Instance.RedeemReward(daily);
			f.RunCommands(1);
			Assert.Equal(coins + RewardManager.Instance.DailyChain[daily.chainLevel].coins, PlayerData.Instance.Credits.Coins);
			Assert.Null(RewardManager.Instance.DailyReward);
		}

		[Fact]
		public void Marketplace_HiredBoxerJoinsTheGymAndIsMarkedHired()
		{
			f.SignIn();
			f.Sync();
			// The offer is read before hiring so its price is known; Hire("MIDDLE") takes this
			// same first offer.
			CharacterBase offer = CharacterManager.Instance.BaseMarketplace.GetCharactersByCategory("MIDDLE", false)[0];
			int coins = PlayerData.Instance.Credits.Coins;

			Character boxer = f.Hire("MIDDLE");
			Assert.Same(boxer, CharacterManager.CurrentCharacter());
			Assert.Equal("MIDDLE", boxer.Weight);
			Assert.Equal(coins - offer.price.coins, PlayerData.Instance.Credits.Coins);

			// After a fresh market sync, that first MIDDLE offer must come back flagged as hired.
			f.Run(CharacterManager.Instance.SynchronizeMarket());
			Assert.True(CharacterManager.Instance.BaseMarketplace.GetCharactersByCategory("MIDDLE", false)[0].hired);
		}

		[Fact]
		public void Shop_EnergyBarIsPaidFromTheServerBalance()
		{
			Character boxer = Start();
			ShopProductProxy bar = GameDatabase.Instance.ShopDB.GetProductById("L_ENERGY_01");
			// The product's status is refreshed at ChallengeClient.Now before its price is read.
			bar.UpdateItemStatus(ChallengeClient.Now);
			int gems = PlayerData.Instance.Credits.Gems;

			ShopItemBuy buy = BuyEnergy(bar, boxer);
			Assert.True(buy.IsSuccess);
			// The reply carries only the server's balance, so ApplyPriceCost brings it into the
			// local wallet before the gem check.
			GameActivities.ApplyPriceCost("EnergyShop", bar.Details.weight_category, ServerBalance.ParseFromJSON(buy.GetJsonObject()));
			Assert.Equal(gems - bar.price.gems, PlayerData.Instance.Credits.Gems);
		}

		// As EnergyShop.PostBuyCommand sends it, after BeginPurchase has set the price.
		ShopItemBuy BuyEnergy(ShopProductProxy product, Character boxer, Action<AsyncCommand> onFailure = null)
		{
			// When onFailure is null, the += below leaves the event unchanged, because combining
			// with a null delegate adds nothing.
			GameActivities.BeginPurchase(product.price, null);
			var buy = new ShopItemBuy(product);
			buy.SetArg("character_id", boxer.id);
			// The cost arguments come from LastPrice rather than from product.price, so they send
			// whatever BeginPurchase set.
			buy.SetArg("cost.coins", GameActivities.LastPrice.coins);
			buy.SetArg("cost.gems", GameActivities.LastPrice.gems);
			buy.OnFailure += onFailure;
			return f.Run(buy);
		}

		[Fact]
		public void Challenges_NewListIsLoadedAndOneStarts()
		{
			Character boxer = Start();
			// LoadMatches and StartChallenge each send one command, and each is awaited with
			// RunCommands(1).
			ChallengeManager.Instance.LoadMatches(boxer);
			f.RunCommands(1);
			IList<Challenge> list = ChallengeManager.Instance.GetChallengesArray(boxer);
			Assert.NotEmpty(list);

			Challenge challenge = list[0];
			GameActivities.LastPrice = challenge.Cost;
			ChallengeManager.Instance.StartChallenge(challenge);
			f.RunCommands(1);
			// The running challenge for the boxer must be the very object taken from the list, and
			// it must be flagged active.
			Assert.Same(challenge, ChallengeManager.Instance.GetRunningChallenge(boxer));
			Assert.True(challenge.is_active);
		}

		[Fact]
		public void Betting_DailyBetsArriveAndABetIsPlaced()
		{
			f.SignIn();
			f.Sync();
			BettingData day = BettingManager.Instance.Betting;
			Assert.NotNull(day);
			Assert.True(day.MatchCount > 0);
			BettingMatch match = day.GetMatch(0);
			int coins = PlayerData.Instance.Credits.Coins;

			// The stake is 10 coins and no gems, placed on fighter1. After the balance from the
			// reply is applied, coins must fall by exactly 10.
			GameActivities.LastPrice = new VirtualCurrency.Credits(10, 0);
			var start = new StartBetChallenge(match, match.fighter1.id, 10);
			start.SetArg("cost.coins", GameActivities.LastPrice.coins);
			start.SetArg("cost.gems", GameActivities.LastPrice.gems);
			f.Run(start);
			var bet = new BetActivity();
			// The reply holds the bet under "bet" and the balance at its top level, so both are
			// read from the same JSON object.
			bet.ParseFromJSON(start.GetJsonObject().GetObject("bet"));
			GameActivities.ApplyPriceCost("Betting", "BuyBet", ServerBalance.ParseFromJSON(start.GetJsonObject()));
			Assert.Equal(match.matchId, bet.matchId);
			Assert.Equal(10, bet.bet);
			Assert.Equal(coins - 10, PlayerData.Instance.Credits.Coins);
		}

		[Fact]
		public void Trainings_TrainingStartsAndMinigamePlayIsCounted()
		{
			Character boxer = Start();
			// This takes the first training for the boxer's weight whose limit_level the boxer has
			// reached. First throws when there is none, which fails the test.
			TrainingActivity training = GameDatabase.Instance.TrainingActivities.trainings
				.First(t => t.weight_category == boxer.Weight && t.limit_level <= boxer.level);
			GameActivities.LastPrice = training.price;
			int coins = PlayerData.Instance.Credits.Coins;
			TrainingManager.Instance.StartTraining(training, boxer);
			f.RunCommands(1);
			Assert.Equal(1, TrainingManager.Instance.GetNumPendingActivities());
			Assert.Equal(coins - training.price.coins, PlayerData.Instance.Credits.Coins);

			// As MiniGameManager.StartMinigame sends it; then the status the manager synchronizes.
			TrainingActivity mini = GameDatabase.Instance.TrainingActivities.minigames
				.First(t => t.weight_category == boxer.Weight && t.limit_level <= boxer.level);
			GameActivities.LastPrice = mini.price;
			var play = new MiniGameStarted(mini, boxer);
			play.SetArg("cost.coins", GameActivities.LastPrice.coins);
			play.SetArg("cost.gems", GameActivities.LastPrice.gems);
			// A minigame also charges energy, and that cost is computed for this boxer.
			play.SetArg("cost.energy", mini.GetEnergyCost(boxer));
			Assert.True(f.Run(play).IsSuccess);
			f.Run(MiniGameManager.Instance.Synchronize());
			// A counter of 1 after the status sync shows the server recorded the single play.
			Assert.Equal(1, MiniGameManager.Instance.GetMiniStatus(boxer.id, mini.id).counter);
		}

		[Fact]
		public void Tournament_JoinGivesARunningTournamentWithThePlayer()
		{
			f.SignIn();
			f.Sync();
			// Join and Status get null and send their own commands, each awaited with
			// RunCommands(1).
			TournamentManager.Instance.Join(null);
			f.RunCommands(1);
			UserTournament tournament = TournamentManager.Instance.activeTournament;
			Assert.True(TournamentManager.Instance.HasActiveTournament());
			Assert.True(tournament.isRunning);
			Assert.Equal(tournament.tier, tournament.category.id);
			Assert.NotNull(tournament.userData);
			Assert.Equal(tournament.tier, PlayerData.Instance.CurrentTier);

			// The participant list must hold the same userData object the tournament exposes.
			Assert.Contains(tournament.userData, tournament.mParticipants);

			TournamentManager.Instance.Status(null);
			f.RunCommands(1);
			// Status replaces activeTournament with a newly parsed object of the same tier.
			Assert.NotSame(tournament, TournamentManager.Instance.activeTournament);
			Assert.Equal(tournament.tier, TournamentManager.Instance.activeTournament.tier);
		}

		[Fact]
		public void Ranking_GlobalLeadersHoldThePlayer()
		{
			f.SignIn();
			// As Ranking.FetchTopPlayers sends it; its reply read as Ranking.OnRankingFetched reads it.
			var cmd = new ChallengeCommand(HttpVerb.Get);
			cmd.Path = "/ranking/GLOBAL/rank_and_leaders";
			// This requests the GLOBAL board with 25 leaders.
			cmd.SetArg("count", 25);
			f.Run(cmd);
			JsonObject data = cmd.GetJsonObject();
			var rows = data.GetList("leaders").Select(o => { var row = new RankRow(); row.ParseFromJSON(o); return row; }).ToList();
			// Single fails if the player is missing or listed twice. The row must be flagged
			// isPlayer, and its rank must equal the reply's top-level "rank" (0 when absent).
			RankRow me = rows.Single(r => r.userId == PlayerData.Instance.Player.userID);
			Assert.True(me.isPlayer);
			Assert.Equal(data.ParseInt("rank", 0), me.rank);
		}

		[Fact]
		public void Purchases_PaidOfferIsValidatedAndFulfilled()
		{
			f.SignIn();
			f.Sync();
			f.StartStore();
			int gems = PlayerData.Instance.Credits.Gems;
			// OpenIAB's test hook pays OFFER_STARTER at 499 USD. The finally block clears it so
			// later tests in the process get no paid purchase.
			OpenIAB.PayPurchasesForTests("OFFER_STARTER", 499, "USD");
			try
			{
				InAppPurchase.Instance.Purchase("OFFER_STARTER", "welcomepack", new Offers());
				// The run ends once the offer is marked bought and the store no longer holds any
				// purchased SKU.
				Assert.True(f.RunUntil(() => PlayerData.Instance.HasBougthOffer("OFFER_STARTER") && InAppPurchase.Instance.GetPurchasedSkus().Count == 0));
			}
			finally
			{
				OpenIAB.ResetPaymentsForTests();
			}
			var offers = f.Server.Data.Offers;
			// Gems must grow by the offer's "bucks" value in the server data, and exactly one
			// character must be held afterwards.
			Assert.Equal(gems + offers.Int(offers.Find("id", "OFFER_STARTER"), "bucks"), PlayerData.Instance.Credits.Gems);
			Assert.Single(CharacterManager.Instance.Characters);
		}

		[Fact]
		public void ShortOfCoins_IsAServerError90AndNoHandlerRuns()
		{
			Character boxer = Start();
			int coins = PlayerData.Instance.Credits.Coins;
			// The price is one coin above the balance. The reply is status 500 with server error
			// 90, which reaches the ServerError event only. Neither OnComplete nor OnFailure runs,
			// and coins stay unchanged.
			GameActivities.LastPrice = new VirtualCurrency.Credits(coins + 1, 0);
			var buy = new ShopItemBuy(GameDatabase.Instance.ShopDB.GetProductById("L_KOREC_01"));
			buy.SetArg("character_id", boxer.id);
			buy.SetArg("cost.coins", GameActivities.LastPrice.coins);
			buy.SetArg("cost.gems", GameActivities.LastPrice.gems);
			bool handled = false;
			buy.OnComplete += c => handled = true;
			buy.OnFailure += c => handled = true;

			f.Run(buy);
			Assert.Equal(500, buy.Status);
			Assert.Equal(new[] { 90 }, f.ServerErrors);
			Assert.False(handled);
			Assert.Equal(coins, PlayerData.Instance.Credits.Coins);
		}

		[Fact]
		public void StaleProduct_Is2003ToOnFailureAndTheProductIsRemoved()
		{
			Character boxer = Start();
			ShopProductProxy bar = GameDatabase.Instance.ShopDB.GetProductById("L_ENERGY_02");
			bar.UpdateItemStatus(ChallengeClient.Now);
			int price = bar.price.gems;
			var items = f.Server.Data.Items;
			// This marks the LIGHT row of ENERGY_02 as removed in the server's item table,
			// matching the id in column 0.
			items.Rows.First(r => r[0] == "ENERGY_02" && items.Get(r, "weight_category") == "LIGHT")[items.Col("remove")] = "1";
			int gems = PlayerData.Instance.Credits.Gems;

			AsyncCommand failed = null;
			ShopItemBuy buy = BuyEnergy(bar, boxer, c => failed = c);
			try
			{
				// MARKET_NO_PRODUCT goes to this command's OnFailure and not to the ServerError
				// event.
				Assert.Same(buy, failed);
				Assert.Equal((int)RemoteResult.MARKET_NO_PRODUCT, buy.Status);
				Assert.Empty(f.ServerErrors);
				// EnergyShop.HandleBuyFailure: the product takes the reply's status, then the list is rebuilt.
				bar.UpdateItemStatusFromJSON(buy.GetJsonObject());
				Assert.True(bar.Removed);
				bar.UpdateItemStatus(ChallengeClient.Now);
				// After the removal is applied, the product keeps its price and no gems were
				// charged.
				Assert.Equal(price, bar.price.gems);
				Assert.Equal(gems, PlayerData.Instance.Credits.Gems);
			}
			finally
			{
				// The shop catalogue is loaded once per process: later tests must find the product again.
				bar.UpdateItemStatusFromJSON(("{\"remove\":false,\"coins\":[0],\"gems\":[" + price + "]}").ObjectFromJson());
			}
		}

		[Theory]
		[InlineData(null)]
		[InlineData("t-stale")]
		public void SessionToken_MissingOrUnknownIsServerError401(string token)
		{
			f.SignIn();
			// Whether the token is absent or unknown, the sync gets a 401 through ServerError and
			// the player data is not loaded.
			f.Client.Token = token;
			f.Run(PlayerData.Instance.Syncronize());
			Assert.Equal(new[] { 401 }, f.ServerErrors);
			Assert.False(PlayerData.Instance.IsLoaded);
		}

		// A server that takes the POST and never answers: the command times out instead of staying pending.
		[Fact]
		public void NoAnswerAfterAPost_TimesOutAsServerError408()
		{
			// The listener accepts the connection but never answers; the using block stops it when
			// the test ends.
			using (var server = new TcpListener(IPAddress.Loopback, 0))
			{
				server.Start();
				f.Client.ServerUrl = "127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port;
				var cmd = new ChallengeCommand(HttpVerb.Post, "/marketplace/base/hire");
				// The private _timeout field is set to 1f by reflection. The command must then end
				// with ErrNo 408, reported once through ServerError.
				typeof(AsyncCommand).GetField("_timeout", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cmd, 1f);
				f.Run(cmd);
				Assert.Equal(408, cmd.ErrNo);
				Assert.Equal(new[] { 408 }, f.ServerErrors);
			}
		}
	}
}
