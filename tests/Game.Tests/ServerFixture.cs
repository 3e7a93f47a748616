using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using BC_Json;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The game against the server stand-in: a fresh player loop and data folder, the server on a free loopback
	// port, the services the game manager starts (once a process: they register themselves for good) with the
	// game data loaded, and the ChallengeClient object of the boot scene pointed at the server.
	public sealed class ServerFixture : IDisposable
	{
		public const int MaxFrames = 5000;
		static bool s_ServicesStarted;

		public readonly GameServer.Server Server;
		public readonly ChallengeClient Client;
		public readonly string DataPath;
		public readonly List<int> ServerErrors = new List<int>();
		public readonly List<string> Exceptions = new List<string>();
		public readonly List<string> Log = new List<string>(); // the lines logged after the setup
		public int Completed;

		public ServerFixture()
		{
			PlayerLoop.Reset();
			Application.logMessageReceived += OnLog;
			DataPath = Path.Combine(Path.GetTempPath(), "Game.Tests-" + Path.GetRandomFileName());
			PlayerLoop.DataPath = DataPath;
			Server = new GameServer.Server(Path.Combine(AppContext.BaseDirectory, "Resources"));
			Server.Start(FreePort());
			ClientConfig.Load();
			ClientConfig.Instance.APP_URL = "127.0.0.1:" + Server.Port;
			StartServices();

			// The boot scene's ads object holds the Fuse prefab it instantiates on Start.
			var fuse = new GameObject("FusePrefab");
			fuse.AddComponent<FuseSDK>();
			fuse.SetActive(false);
			new GameObject("AdsManager").AddComponent<AdsManager>().fusePrefab = fuse;

			var go = new GameObject("ChallengeClient");
			go.AddComponent<RemoteClock>();
			Client = go.AddComponent<ChallengeClient>();
			Client.ServerError += error => ServerErrors.Add(error);
			Client.CommandCompletion += command => Completed++;
			PlayerLoop.Frame();
			AdsManager.Instance.LoadConf();
			Log.Clear();
		}

		static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		// GameManager's InitServices and LoadGameData the first time; afterwards its Reset of the managers' state.
		static void StartServices()
		{
			if (!s_ServicesStarted)
			{
				s_ServicesStarted = true;
				EventPublisher.CreateInstance();
				PlayerData.CreateInstance();
				TextManager.CreateInstance();
				GameDatabase.CreateInstance();
				CharacterManager.CreateInstance();
				MiniGameManager.CreateInstance();
				ChallengeManager.CreateInstance();
				TournamentManager.CreateInstance();
				MissionManager.CreateInstance();
				BettingManager.CreateInstance();
				RewardManager.CreateInstance();
				Reachability.CreateInstance();
				TimerManager.CreateInstance();
				TrainingManager.CreateInstance();
				InAppPurchase.CreateInstance();
				Placements.CreateInstance();
				RateUs.CreateInstance();
				FacebookWrapper.CreateInstance();
				GameDatabase.Instance.Init();
				SocialServices.Init();
				UIInputFilter.InitFilter();
				TextManager.Instance.Initialize();

				GameDatabase.Instance.Load();
				CharacterManager.Instance.Initialize();
				ChallengeManager.Instance.Initialize();
				TournamentManager.Instance.Initialize();
				TrainingManager.Instance.Initialize();
				RewardManager.Instance.Initialize();
				MissionManager.Instance.Initialize();
				RateUs.Instance.Initialize(PlayerData.Instance);
				TimerHelper.InitTimeFormats();
				VirtualCurrency.SetConversionRatio(GameDatabase.Instance.Configuration.coinsBucksRatio);
				foreach (string dictionary in new[] { "Generic", "ItemsCategories", "Items", "TrainingCategories", "ChallengeCategories",
					"Training", "Minigames", "Challenges", "Missions", "Nations", "Feedbacks", "Tournaments" })
					TextManager.Instance.LoadDictionary("LOC_" + dictionary + ".txt");
			}
			else
			{
				TrainingManager.Instance.ResetState();
				MiniGameManager.Instance.ResetState();
				MissionManager.Instance.ResetState();
				CharacterManager.Instance.ResetState();
				RewardManager.Instance.ResetState();
				PlayerData.Instance.ResetState();
				ClearFreeStats(PlayerData.Instance.Stats);
				ChallengeManager.Instance.ResetState();
				BettingManager.Instance.ResetState();
				RateUs.Instance.ResetState();
				TimerManager.Instance.ResetTimers();
				TournamentManager.Instance.Reset();
				ResetPurchaseFlow(InAppPurchase.Instance);
				GameActivities.ResetConversion();
			}
		}

		// A purchase flow left running (its plugin callback went with the player loop) refuses the next; the store holds no purchase at a start.
		static void ResetPurchaseFlow(InAppPurchase store)
		{
			typeof(InAppPurchase).GetMethod("ResetFlowData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(store, null);
			if (store.Inventory != null)
				foreach (OnePF.Purchase purchase in store.GetPurchasedSkus())
					store.Inventory.ErasePurchase(purchase.Sku, purchase.OrderId);
		}

		// GameStats.Clear zeroes only its named counters; the free keys (category counts) would carry one test's purchases into the next.
		static void ClearFreeStats(GameStats stats)
		{
			const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
			var values = (Dictionary<string, int>)typeof(GameStats).GetField("_stats", flags).GetValue(stats);
			var named = new HashSet<string>((string[])typeof(GameStats).GetField("_statsList", flags).GetValue(stats));
			foreach (string key in new List<string>(values.Keys))
				if (!named.Contains(key)) values.Remove(key);
		}

		void OnLog(string text, string stackTrace, LogType type)
		{
			Log.Add(text);
			if (type == LogType.Exception) Exceptions.Add(text + "\n" + stackTrace);
		}

		// Runs frames until the condition holds; an exception the game logged on the way (a handler that threw) fails the test.
		public bool RunUntil(Func<bool> condition)
		{
			bool done = PlayerLoop.RunUntil(condition, MaxFrames);
			Assert.True(Exceptions.Count == 0, Exceptions.Count > 0 ? Exceptions[0] : null);
			return done;
		}

		// Sends a command as the game does and runs frames until the client has dispatched its reply.
		public T Run<T>(T command) where T : AsyncCommand
		{
			command.Send();
			Assert.True(RunUntil(() => command.IsCompleted), "no reply to " + command.GetType().Name);
			return command;
		}

		// The players the server stand-in keeps.
		public List<GameServer.Player> Players()
		{
			return (List<GameServer.Player>)typeof(GameServer.Server)
				.GetField("_players", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Server);
		}

		// Runs frames until n more foreground commands have completed (for manager methods that send their own).
		public void RunCommands(int n)
		{
			int target = Completed + n;
			Assert.True(RunUntil(() => Completed >= target), "commands did not complete");
		}

		// A guest signs in through the start screen's first-run path.
		public void SignIn()
		{
			Client.RegisterNewUser();
			Assert.True(RunUntil(() => Client.LoggedIn), "sign-in did not complete");
		}

		// The boot's SyncGameState: one composite command, then the local data and selection.
		public void Sync()
		{
			var sync = new AsyncCompositeCommand();
			sync.AddCommand(PlayerData.Instance.Syncronize());
			sync.AddCommand(RewardManager.Instance.Syncronize());
			sync.AddCommand(CharacterManager.Instance.SynchronizeCharacters());
			sync.AddCommand(CharacterManager.Instance.SynchronizeMarket());
			sync.AddCommand(ChallengeManager.Instance.Syncronize());
			sync.AddCommand(BettingManager.Instance.Synchronize());
			sync.AddCommand(Placements.Instance.RequestContents());
			Client.Post(sync);
			Assert.True(RunUntil(() => sync.IsCompleted), "sync did not complete");
			Assert.True(sync.IsSuccess, "sync failed with status " + sync.Status);
			PlayerData.Instance.LoadLocalData();
			CharacterManager.Instance.LoadSelection();
		}

		// The local market's hire as the boxer edit popup sends it and takes its reply; the first boxer becomes current.
		public Character Hire(string weight = "LIGHT")
		{
			CharacterBase offer = CharacterManager.Instance.BaseMarketplace.GetCharactersByCategory(weight, false)[0];
			GameActivities.LastPrice = offer.price;
			var hire = new ChallengeCommand(HttpVerb.Post, "/marketplace/base/hire");
			hire.SetArg("character", offer.id);
			hire.SetArg("name", "Rocky Test");
			hire.SetArg("alias", "Rock");
			hire.SetArg("nation", "NAT_Italy");
			hire.SetArg("cost.coins", GameActivities.LastPrice.coins);
			hire.SetArg("cost.gems", GameActivities.LastPrice.gems);
			Run(hire);
			Assert.True(hire.IsSuccess, "hire failed with status " + hire.Status);
			JsonObject json = hire.GetJsonObject();
			Character boxer = CharacterManager.ParseCharacter(json.GetObject("character"), true, true);
			boxer.SetDefaultVisuals();
			CharacterManager.Instance.AddCharacter(boxer);
			GameActivities.ApplyPriceCost("Market", "LOCAL_" + offer.Weight, ServerBalance.ParseFromJSON(json));
			if (CharacterManager.CurrentCharacter() == null)
				CharacterManager.SetCurrent(boxer);
			return boxer;
		}

		// The boxer's first challenge in its list, started as the list's play button starts it.
		public Challenge StartChallenge(Character boxer)
		{
			ChallengeManager.Instance.LoadMatches(boxer);
			Assert.True(RunUntil(() => ChallengeManager.Instance.GetChallengesArray(boxer) != null), "no challenges");
			Challenge challenge = ChallengeManager.Instance.GetChallengesArray(boxer)[0];
			GameActivities.LastPrice = challenge.Cost;
			ChallengeManager.Instance.StartChallenge(challenge);
			Assert.True(RunUntil(() => challenge.is_active), "the challenge did not start");
			return challenge;
		}

		// The boot's IAPInit: the store starts once a process (its handlers stay subscribed).
		public void StartStore()
		{
			if (!InAppPurchase.Instance.isInitialized)
				InAppPurchase.Instance.Initialize();
			Assert.True(RunUntil(() => InAppPurchase.Instance.isInitialized), "store did not start");
		}

		public void Dispose()
		{
			Application.logMessageReceived -= OnLog;
			Server.Stop();
			PlayerLoop.Reset();
			PlayerLoop.DataPath = null;
			try { Directory.Delete(DataPath, true); } catch (IOException) { }
		}
	}
}
