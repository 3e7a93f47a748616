using System;
using System.Collections.Generic;
using System.Linq;
using BC_Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	// Training minigames from the training details' start button: the start paid on the server, the minigame scene
	// loaded and played with the taps NGUI delivers, the return to the main menu and its results screen; quitting
	// early, and the rest after the allowed plays, ended early for a price from the details.
	public class MinigameJobTests : IDisposable
	{
		readonly ServerFixture f = new ServerFixture();

		public void Dispose()
		{
			f.Dispose();
		}

		// The player's boxer, with the gladiator loader that mounts its model.
		Character Start()
		{
			Character boxer = GymScene.Start(f);
			SingletonMonobehavior<GladiatorLoader>.CreateInstance();
			return boxer;
		}

		static TrainingActivity Minigame(Character boxer, string activity)
		{
			return GameDatabase.Instance.TrainingActivities.minigames.Single(t => t.weight_category == boxer.Weight && t.activity_id == activity);
		}

		// The details' start button: the play paid on the server, then the minigame's scene.
		MinigameConfiguration Play(Character boxer, TrainingActivity mini)
		{
			GymScene.Tap(f, GymScene.OpenDetails(f, boxer, mini).btnStart);
			Assert.True(f.RunUntil(() => SceneManager.GetActiveScene().name == mini.miniParams.minigameType), "the minigame did not load");
			return MiniGameManager.Instance.MiniConfig;
		}

		// The minigame's scene: controller with its beat tracker, the HUD with its target and popup spawners, the
		// boxer's fighter control with its voice, swings and animator controller; the pads' cameras and pads, or the bag, each with
		// its animator.
		static MiniGameController Scene(TrainingActivity mini)
		{
			var go = new GameObject("Minigame");
			MiniGameController game;
			if (mini.activity_id == "MINI_PADS")
			{
				MiniGame01Controller pads = go.AddComponent<MiniGame01Controller>();
				pads.uiCamera = new GameObject("UICamera").AddComponent<Camera>();
				pads.worldCamera = new GameObject("Camera").AddComponent<Camera>();
				pads.shield = new GameObject("Pads").AddComponent<ShieldTarget>();
				pads.shield.gameObject.AddComponent<Animator>();
				pads.heightLowThr = 0.5f;
				pads.heightHighThr = 1.5f;
				pads.validLow = new[] { AttackID.SWORD_SWING_LOW_LEFT };
				pads.validMid = new[] { AttackID.SWORD_THRUST_MID };
				pads.validHigh = new[] { AttackID.SWORD_THRUST_HIGH };
				game = pads;
			}
			else
			{
				MiniGame02Controller bag = go.AddComponent<MiniGame02Controller>();
				bag.boxingBag = MinigameTests.Bag();
				bag.validAttacks = new[] { AttackID.SWORD_SMASH, AttackID.SWORD_THRUST_MID };
				game = bag;
			}
			go.AddComponent<MinigameTracker>();
			game.audioEvents = new GameObject("Audio").AddComponent<MiniAudioEvents>();
			GameObject hud = GymScene.Go("HUD", null);
			game.gameHud = hud.AddComponent<Mini_HUD>();
			game.gameHud.timeLabel = GymScene.Label(hud, "txt_time");
			// The target prefab asset.
			GameObject target = Resources.Load<GameObject>("Minigame/HitTarget");
			target.AddComponent<BoxCollider>();
			hud.AddComponent<HitTargetSpawner>().targetPrefab = target;
			hud.AddComponent<PopupSpawner>();

			game.boxer = MinigameTests.Boxer();
			return game;
		}

		// The main menu scene as far as the return from a minigame reaches: the menu with its bar's boxers tab, the
		// gym screen and the training screens.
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
			GymScene.TrainingScreens(root);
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

		[Theory]
		[InlineData("MINI_PADS")]
		[InlineData("MINI_BAG")]
		public void Minigame_PlayedFromItsDetails_EveryTargetHitInTime_ItsResultsScreenShowsThePerfectGains_ProceedingGivesThem(string activity)
		{
			Character boxer = Start();
			TrainingActivity mini = Minigame(boxer, activity);
			int energy = boxer.energy.value;
			MinigameConfiguration config = Play(boxer, mini);
			MiniGameController game = Scene(mini);
			Assert.Equal(energy - mini.GetEnergyCost(boxer), boxer.energy.value);
			Assert.True(f.RunUntil(() => game.gameHud.timeLabel.text != ""), "the minigame did not start");
			Assert.Equal("Minigame", GameManager.Instance.FSM.CurrentStateID);
			Assert.Equal(mini.duration.ToString(), game.gameHud.timeLabel.text);

			Animator target = UnityEngine.Object.FindObjectOfType<HitReceiver>().GetComponent<Animator>();
			int taps = TapTargetsToTheEnd(game);
			GameObject menu = MenuScene();
			Assert.True(taps > 10, taps + " targets");
			Assert.True(target.GetBool("hit"), "no punch reached the target");
			MiniResults results = config.results;
			Assert.Equal(taps, results.hits);
			Assert.Equal(taps, results.perfectShots);
			Assert.Equal(0, results.misses);
			Assert.Equal(QTERank.Perfect, results.performance);
			int multiplier = GameDatabase.Instance.TrainingMultipliers.GetGainMultiplier(boxer.Weight, boxer.trainingLevel);
			foreach (KeyValuePair<string, int> gain in mini.gains)
				Assert.Equal(gain.Value * multiplier * (100 + mini.miniParams.perfectMultiplier) / 10000, results.statsGains[gain.Key]);
			Assert.False(config.skipped);

			GameObject screen = menu.transform.FindChild("training/MinigameResults").gameObject;
			Assert.True(f.RunUntil(() => screen.activeSelf && GameManager.Instance.FSM.CurrentStateID == "MainMenu"), "no results in the main menu");
			Assert.Equal("Minigame", GameManager.Instance.LastState);
			MinigameResults view = screen.GetComponent<MinigameResults>();
			foreach (KeyValuePair<string, int> gain in results.statsGains)
				Assert.Equal("+" + gain.Value, GymScene.Gain(view.gains, gain.Key));

			int[] before = GymScene.ServerBoxer(f, boxer).GetList("stats.xp").Select(Convert.ToInt32).ToArray();
			int[] stats = CharacterAttributes.stats.Select(s => boxer.GetStat(s).baseXp).ToArray();
			GymScene.Tap(f, view.btnProceed);
			f.RunCommands(1);
			int[] after = GymScene.ServerBoxer(f, boxer).GetList("stats.xp").Select(Convert.ToInt32).ToArray();
			for (int i = 0; i < CharacterAttributes.numStats; i++)
			{
				int gain;
				results.statsGains.TryGetValue(CharacterAttributes.stats[i], out gain);
				Assert.Equal(before[i] + gain, after[i]);
				Assert.Equal(stats[i] + gain, boxer.GetStat(CharacterAttributes.stats[i]).baseXp);
			}
			Assert.Equal(1, MiniGameManager.Instance.GetMiniStatus(boxer.id, mini.id).counter);
			Assert.True(f.RunUntil(() => menu.transform.FindChild("training/TrainingDetails").gameObject.activeSelf && !screen.activeSelf), "not back to the details");
		}

		[Fact]
		public void Minigame_QuitEarly_TheSkipIsReported_ThePlayCountsWithNoGains_ASecondQuitIsIgnored()
		{
			Character boxer = Start();
			TrainingActivity pads = Minigame(boxer, "MINI_PADS");
			MinigameConfiguration config = Play(boxer, pads);
			MiniGameController game = Scene(pads);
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

		// A play started as the details start it, with no scene to load: paid and counted on the server.
		void StartPlay(Character boxer, TrainingActivity mini)
		{
			GameActivities.BeginPurchase(mini.price, () => MiniGameManager.Instance.StartMinigame(mini, boxer));
			f.RunCommands(1);
		}

		[Fact]
		public void Minigame_RestingAfterItsAllowedPlays_TheDetailsOfferTheUnlockAtItsPrice_PayingLetsItBePlayed()
		{
			Character boxer = Start();
			TrainingActivity bag = Minigame(boxer, "MINI_BAG");
			for (int i = 0; i < bag.miniParams.limit_counter; i++)
				StartPlay(boxer, bag);
			// The list brings the server's play counts.
			TrainingDetails details = GymScene.OpenDetails(f, boxer, bag);
			MinigameStatus status = MiniGameManager.Instance.GetMiniStatus(boxer.id, bag.id);
			Assert.Equal(bag.miniParams.limit_counter, status.counter);
			Assert.InRange((status.nextAvailableDate - ChallengeClient.Now).TotalSeconds, bag.miniParams.recovery_time - 5, bag.miniParams.recovery_time);
			int energy = boxer.energy.value, gems = PlayerData.Instance.Credits.Gems, requests = f.Server.Requests;

			// The whole rest left: the quick bucks by the boxer's level, in full.
			GymScene.Tap(f, details.btnStart);
			CompleteActivityDialog dialog = Shorcuts.GetQuickActionDialog().GetComponent<CompleteActivityDialog>();
			Assert.True(f.RunUntil(() => dialog.gameObject.activeInHierarchy && dialog.txtMessage.text != ""), "no unlock offered");
			PlayerLoop.Frame();
			int cost = MathUtils.CeilIntDiv(bag.quick * GameDatabase.Instance.QuickSkipMultipliers.GetChallengeMultiplier(boxer.Weight, boxer.level), 100, 1);
			Assert.Equal(TextManager.GetFormattedText("TXT_minigame_quick_unlock", cost, TextManager.GetText("TXT_gems")), dialog.txtMessage.text);
			Assert.Equal(UITools.FormatDecString(cost), dialog.price.transform.FindChild("txt_coins").GetComponent<UILabel>().text);
			Assert.Equal(requests, f.Server.Requests);

			GymScene.Tap(f, dialog.btnConfirm);
			f.RunCommands(1);
			Assert.Equal(gems - cost, PlayerData.Instance.Credits.Gems);
			Assert.Equal(0, status.counter);
			Assert.Equal(DateTime.MinValue, status.nextAvailableDate);
			Assert.Equal(energy, boxer.energy.value);
			GymScene.Tap(f, details.btnStart);
			Assert.True(f.RunUntil(() => SceneManager.GetActiveScene().name == bag.miniParams.minigameType), "the minigame did not load");
			Assert.Equal(energy - bag.GetEnergyCost(boxer), boxer.energy.value);
		}
	}
}
