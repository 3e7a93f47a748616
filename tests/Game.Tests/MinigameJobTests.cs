using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BC_Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	// Training minigames from the training screen's play button: the start paid on the server, the minigame scene
	// loaded and played with the taps NGUI delivers, the return to the main menu and its results; quitting early,
	// and the rest after the allowed plays, ended early for a price.
	public class MinigameJobTests : IDisposable
	{
		readonly ServerFixture f = new ServerFixture();

		public void Dispose()
		{
			MiniGameManager.Instance.OnMiniStarted = null;
			f.Dispose();
		}

		// The player's boxer, with the art the gladiator loader mounts on it.
		Character Start()
		{
			Character boxer = GymScene.Start(f);
			SingletonMonobehavior<GladiatorLoader>.CreateInstance();
			Art(boxer);
			return boxer;
		}

		// The boxer's gladiator model, which the loader mounts its items on, standing in its combat idle (the minigame's animator
		// controller is not held).
		static void Art(Character boxer)
		{
			var body = (GameObject)Resources.Load((boxer.Model.StartsWith("M") ? "Models/Gladiators/Male/" : "Models/Gladiators/Female/") + boxer.Model);
			body.GetComponent<Animator>().Play("Combat");
		}

		static TrainingActivity Minigame(Character boxer, string activity)
		{
			return GameDatabase.Instance.TrainingActivities.minigames.Single(t => t.weight_category == boxer.Weight && t.activity_id == activity);
		}

		// The training details screen's play button: the price through the purchase flow, the manager's start, and
		// once the server has started it, the minigame's scene.
		MinigameConfiguration Play(Character boxer, TrainingActivity mini)
		{
			MinigameConfiguration config = null;
			MiniGameManager.Instance.OnMiniStarted = info =>
			{
				config = new MinigameConfiguration { gameInfo = info, boxer = boxer };
				MiniGameManager.Instance.SetMinigame(config);
				GameManager.Instance.LoadMinigame(config);
			};
			GameActivities.BeginPurchase(mini.price, () => MiniGameManager.Instance.StartMinigame(mini, boxer));
			Assert.True(f.RunUntil(() => SceneManager.GetActiveScene().name == mini.miniParams.minigameType), "the minigame did not load");
			return config;
		}

		// The pads minigame's scene: controller with its beat tracker, cameras and pads, the HUD with its target and
		// popup spawners, the boxer's fighter control with its voice.
		static MiniGame01Controller PadsScene()
		{
			var game = new GameObject("Minigame").AddComponent<MiniGame01Controller>();
			game.gameObject.AddComponent<MinigameTracker>();
			game.uiCamera = new GameObject("UICamera").AddComponent<Camera>();
			game.worldCamera = new GameObject("Camera").AddComponent<Camera>();
			game.shield = new GameObject("Pads").AddComponent<ShieldTarget>();
			game.heightLowThr = 0.5f;
			game.heightHighThr = 1.5f;
			game.validLow = new[] { AttackID.SWORD_SWING_LOW_LEFT };
			game.validMid = new[] { AttackID.SWORD_THRUST_MID };
			game.validHigh = new[] { AttackID.SWORD_THRUST_HIGH };
			game.audioEvents = new GameObject("Audio").AddComponent<MiniAudioEvents>();
			GameObject hud = GymScene.Go("HUD", null);
			game.gameHud = hud.AddComponent<Mini_HUD>();
			game.gameHud.timeLabel = GymScene.Label(hud, "txt_time");
			// The target prefab asset.
			GameObject target = Resources.Load<GameObject>("Minigame/HitTarget");
			target.AddComponent<BoxCollider>();
			hud.AddComponent<HitTargetSpawner>().targetPrefab = target;
			hud.AddComponent<PopupSpawner>();

			game.boxer = new GameObject("Boxer").AddComponent<MiniFighterControl>();
			game.boxer.gameObject.AddComponent<AudioSource>();
			game.boxer.fx = game.boxer.gameObject.AddComponent<GladiatorAudio>();
			var voice = ScriptableObject.CreateInstance<GladiatorFx>();
			voice.attacks = new AudioClip[0];
			typeof(GladiatorAudio).GetField("maleData", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game.boxer.fx, voice);
			return game;
		}

		// The main menu scene as far as the return from a minigame reaches: the menu with its bar's boxers tab, and
		// the gym and training screens it opens.
		static GameObject MenuScene()
		{
			GameObject root = GymScene.Go("UIRoot", null);
			root.tag = "UI_Root";
			GameObject menu = GymScene.Go("MainMenu", root, false);
			MainMenu main = menu.AddComponent<MainMenu>();
			GameObject bar = GymScene.Go("Menubar", root);
			main.menubar = bar.AddComponent<Menubar>();
			main.menubar.enabled = false;
			main.menubar.menu1 = GymScene.Go("menu1", bar);
			GameObject tab = GymScene.Go("tab_boxers", main.menubar.menu1);
			GymScene.Button(tab, "btn").AddComponent<UIImageButtonEx>().target = GymScene.Go("bg", tab).AddComponent<UISprite>();
			GymScene.Go("BoxerSelection", GymScene.Go("main", root), false);
			GameObject training = GymScene.Go("training", root);
			foreach (string view in new[] { "Trainings", "TrainingDetails", "MinigameResults" })
				GymScene.Go(view, training, false);
			menu.SetActive(true);
			return root;
		}

		// Runs frames tapping every target as soon as it shows, until the game is back in the main menu's scene;
		// the targets tapped.
		int TapTargetsToTheEnd(MiniGameController game)
		{
			var tapped = new HashSet<GameObject>();
			Assert.True(f.RunUntil(() =>
			{
				if (game != null)
					foreach (Transform target in game.gameHud.transform.Cast<Transform>().ToArray())
						if (target.GetComponent<BoxCollider>() != null && tapped.Add(target.gameObject))
							Assert.True(UICamera.Click(target.gameObject));
				return SceneManager.GetActiveScene().name == "MainMenu";
			}), "the minigame did not end");
			return tapped.Count;
		}

		[Fact]
		public void Minigame_PlayedFromTheTrainingScreen_EveryTargetHitInTime_GivesThePerfectGainsBackInTheMenu()
		{
			Character boxer = Start();
			TrainingActivity pads = Minigame(boxer, "MINI_PADS");
			int energy = boxer.energy.value;
			MinigameConfiguration config = Play(boxer, pads);
			MiniGame01Controller game = PadsScene();
			Assert.Equal(energy - pads.GetEnergyCost(boxer), boxer.energy.value);
			Assert.True(f.RunUntil(() => game.gameHud.timeLabel.text != ""), "the minigame did not start");
			Assert.Equal("Minigame", GameManager.Instance.FSM.CurrentStateID);
			Assert.Equal(pads.duration.ToString(), game.gameHud.timeLabel.text);

			int taps = TapTargetsToTheEnd(game);
			GameObject menu = MenuScene();
			Assert.True(taps > 10, taps + " targets");
			MiniResults results = config.results;
			Assert.Equal(taps, results.hits);
			Assert.Equal(taps, results.perfectShots);
			Assert.Equal(0, results.misses);
			Assert.Equal(QTERank.Perfect, results.performance);
			int multiplier = GameDatabase.Instance.TrainingMultipliers.GetGainMultiplier(boxer.Weight, boxer.trainingLevel);
			foreach (KeyValuePair<string, int> gain in pads.gains)
				Assert.Equal(gain.Value * multiplier * (100 + pads.miniParams.perfectMultiplier) / 10000, results.statsGains[gain.Key]);
			Assert.False(config.skipped);

			Assert.True(f.RunUntil(() => menu.transform.FindChild("training/MinigameResults").gameObject.activeSelf
				&& GameManager.Instance.FSM.CurrentStateID == "MainMenu"), "no results in the main menu");
			Assert.Equal("Minigame", GameManager.Instance.LastState);
			f.Run(MiniGameManager.Instance.Synchronize());
			Assert.Equal(1, MiniGameManager.Instance.GetMiniStatus(boxer.id, pads.id).counter);

			// The results screen reports the gains.
			int[] before = GymScene.ServerBoxer(f, boxer).GetList("stats.xp").Select(Convert.ToInt32).ToArray();
			Assert.True(f.Run(new MiniGameCompleted(pads, results, boxer)).IsSuccess);
			int[] after = GymScene.ServerBoxer(f, boxer).GetList("stats.xp").Select(Convert.ToInt32).ToArray();
			for (int i = 0; i < CharacterAttributes.numStats; i++)
			{
				int gain;
				results.statsGains.TryGetValue(CharacterAttributes.stats[i], out gain);
				Assert.Equal(before[i] + gain, after[i]);
			}
		}

		[Fact]
		public void Minigame_QuitEarly_TheSkipIsReported_ThePlayCountsWithNoGains_ASecondQuitIsIgnored()
		{
			Character boxer = Start();
			TrainingActivity pads = Minigame(boxer, "MINI_PADS");
			MinigameConfiguration config = Play(boxer, pads);
			MiniGame01Controller game = PadsScene();
			Transform target = null;
			Assert.True(f.RunUntil(() => (target = game.gameHud.transform.Cast<Transform>().FirstOrDefault(t => t.GetComponent<BoxCollider>() != null)) != null), "no target");
			Assert.True(UICamera.Click(target.gameObject));
			Assert.True(f.RunUntil(() => game.Score.Hits == 1), "the tap was not counted");
			int requests = f.Server.Requests;

			// The HUD's quit button, pressed twice.
			game.SendMessage("OnQuit");
			game.SendMessage("OnQuit");
			Assert.True(f.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu"), "the minigame did not end");
			GameObject menu = MenuScene();
			Assert.True(f.RunUntil(() => menu.transform.FindChild("training/TrainingDetails").gameObject.activeSelf), "no training details");
			Assert.False(menu.transform.FindChild("training/MinigameResults").gameObject.activeSelf);
			Assert.Equal(requests + 1, f.Server.Requests);
			Assert.True(config.skipped);
			Assert.Equal(0, config.results.hits);
			Assert.Equal(QTERank.Null, config.results.performance);
			Assert.All(config.results.statsGains.Values, gain => Assert.Equal(0, gain));
			Assert.Equal(1, MiniGameManager.Instance.GetMiniStatus(boxer.id, pads.id).counter);
		}

		// The training screen's start without the scene: the play is paid and counted on the server.
		void StartPlay(Character boxer, TrainingActivity mini)
		{
			GameActivities.BeginPurchase(mini.price, () => MiniGameManager.Instance.StartMinigame(mini, boxer));
			f.RunCommands(1);
		}

		[Fact]
		public void Minigame_RestsAfterItsAllowedPlays_PayingUnlocksItAtOnce()
		{
			Character boxer = Start();
			TrainingActivity bag = Minigame(boxer, "MINI_BAG");
			for (int i = 0; i < bag.miniParams.limit_counter; i++)
				StartPlay(boxer, bag);
			f.Run(MiniGameManager.Instance.Synchronize());
			MinigameStatus status = MiniGameManager.Instance.GetMiniStatus(boxer.id, bag.id);
			Assert.Equal(bag.miniParams.limit_counter, status.counter);
			Assert.InRange((status.nextAvailableDate - ChallengeClient.Now).TotalSeconds, bag.miniParams.recovery_time - 5, bag.miniParams.recovery_time);
			int energy = boxer.energy.value;
			StartPlay(boxer, bag);
			Assert.Equal(energy, boxer.energy.value);

			// The training screen's unlock, at the price it asks.
			var price = new VirtualCurrency.Credits(0, 2);
			int gems = PlayerData.Instance.Credits.Gems;
			GameActivities.BeginPurchase(price, () => MiniGameManager.Instance.QuickSkipMinigame(boxer, bag, 100, ChallengeClient.Now));
			f.RunCommands(1);
			Assert.Equal(gems - price.gems, PlayerData.Instance.Credits.Gems);
			Assert.Equal(0, status.counter);
			Assert.Equal(DateTime.MinValue, status.nextAvailableDate);
			StartPlay(boxer, bag);
			Assert.Equal(energy - bag.GetEnergyCost(boxer), boxer.energy.value);
		}
	}
}
