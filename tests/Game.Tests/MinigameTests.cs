/*
 * Plays the bag minigame through one tapped target and one expired target, then checks the score
 * and the written results. Scene, Bag, Boxer and Gladiator build every object the controller reads
 * from plain GameObjects. Bag and Boxer are internal so that MinigameJobTests can build its scenes
 * from them. The fixture supplies the signed-in player and the hired boxer, whose weight and
 * training level choose the gain multiplier. SetFighter has to come before Play, so the boxer is
 * on a model with its weapon mount when the game starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The boxing-bag training minigame: its scene's objects (controller and beat tracker, HUD with the target
	// spawner, bag, boxer on the gladiator model) played from the minigame's table row, with the taps NGUI
	// delivers.
	public class MinigameTests : IDisposable
	{
		readonly ServerFixture f = new ServerFixture();

		public void Dispose()
		{
			f.Dispose();
		}

		static GameObject Child(GameObject parent, string name)
		{
			var go = new GameObject(name);
			go.transform.parent = parent.transform;
			return go;
		}

		static MiniGame02Controller Scene()
		{
			var game = new GameObject("Minigame").AddComponent<MiniGame02Controller>();
			game.gameObject.AddComponent<MinigameTracker>();
			game.validAttacks = new[] { AttackID.SWORD_SMASH, AttackID.SWORD_THRUST_MID };
			game.gameHud = new GameObject("HUD").AddComponent<Mini_HUD>();
			// The target prefab here is a bare object, so Target finds spawned targets only as
			// active children of the HUD.
			game.gameHud.gameObject.AddComponent<HitTargetSpawner>().targetPrefab = new GameObject("target");
			game.gameHud.gameObject.AddComponent<PopupSpawner>();
			game.audioEvents = new GameObject("Audio").AddComponent<MiniAudioEvents>();
			game.boxingBag = Bag();
			game.boxer = Boxer();
			return game;
		}

		// The bag with its animator and hit particles.
		internal static BoxingBag Bag()
		{
			BoxingBag bag = new GameObject("Bag").AddComponent<BoxingBag>();
			bag.gameObject.AddComponent<Animator>();
			bag.hitParticles = new GameObject("Hit").AddComponent<ParticleSystem>();
			// One offset per AttackID value, so any attack can index the array; every offset is
			// the zero vector.
			bag.hitOffsets = new Vector3[Enum.GetValues(typeof(AttackID)).Length];
			return bag;
		}

		// The boxer's fighter control with its animator controller, voice and swings.
		internal static MiniFighterControl Boxer()
		{
			MiniFighterControl boxer = new GameObject("Boxer").AddComponent<MiniFighterControl>();
			boxer.animController = Resources.Load<RuntimeAnimatorController>("Arena/MiniFighterAnimator");
			boxer.gameObject.AddComponent<AudioSource>();
			boxer.fx = boxer.gameObject.AddComponent<GladiatorAudio>();
			var voices = ScriptableObject.CreateInstance<GladiatorFx>();
			voices.attacks = new AudioClip[0];
			// GladiatorAudio keeps its voice and swing data in private fields, so they are set by
			// reflection: no attack voices, and one clip in each swing list.
			typeof(GladiatorAudio).GetField("maleData", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(boxer.fx, voices);
			var swings = ScriptableObject.CreateInstance<SwordFx>();
			swings.swingsSmall = swings.swingsNormal = swings.swingsLarge = new[] { new AudioClip() };
			typeof(GladiatorAudio).GetField("swordFx", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(boxer.fx, swings);
			return boxer;
		}

		// The gladiator model the loader delivers.
		static GameObject Gladiator()
		{
			var go = new GameObject("M_LIGHT_01");
			go.AddComponent<Animator>();
			var avatar = go.AddComponent<GladiatorAvatar>();
			avatar.AddMountPoint("WEAPON");
			var weapon = new GameObject("weapon");
			weapon.AddComponent<MountHandle>();
			weapon.AddComponent<ItemProperties>();
			avatar.SetEquipment(weapon, EquipmentClass.WEAPON);
			go.AddComponent<FighterAnimEvents>();
			return go;
		}

		/// <summary>
		/// Returns the first active child of the HUD other than `other`, or null while there is
		/// none, which keeps RunUntil looping.
		/// </summary>
		static GameObject Target(MiniGameController game, GameObject other = null)
		{
			foreach (Transform t in game.gameHud.transform)
				if (t.gameObject != other && t.gameObject.activeSelf)
					return t.gameObject;
			return null;
		}

		[Fact]
		public void BagMinigame_ATappedTargetScoresOnceByReactionTime_AnExpiredOneIsAMiss_TheMeanRankSetsTheGains()
		{
			f.SignIn();
			f.Sync();
			Character boxer = f.Hire();
			TrainingActivity bag = GameDatabase.Instance.TrainingActivities.GetById("L_MINI_BAG");
			var config = new MinigameConfiguration { gameInfo = bag, boxer = boxer };
			MiniGame02Controller game = Scene();
			game.boxer.SetFighter(Gladiator());
			game.Play(config);

			GameObject first = null, second = null;
			Assert.True(f.RunUntil(() => (first = Target(game)) != null), "no target");
			Assert.True(UICamera.Click(first));
			// The first target, tapped as soon as it shows, scores once as a perfect hit.
			Assert.True(f.RunUntil(() => game.Score.Total == 1), "the tap was not counted");
			Assert.Equal(1, game.Score.PerfectHit);
			Assert.True(f.RunUntil(() => (second = Target(game, first)) != null), "no second target");
			// The second target is never tapped, so Total reaching 2 means it expired and was
			// counted as a miss.
			Assert.True(f.RunUntil(() => game.Score.Total == 2), "the expired target was not counted");

			MiniGameScore score = game.Score;
			Assert.Equal(1, score.Hits);
			Assert.Equal(1, score.Misses);
			// Integer mean of 100 and percent_perfect: with percent_perfect 80, (100 + 80) / 2 =
			// 90.
			Assert.Equal((100 + bag.miniParams.percent_perfect) / 2, score.Points);
			Assert.Equal(QTERank.Normal, score.MeanRank());

			// Written as the game over does.
			typeof(MiniGameController).GetMethod("WriteResults", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, null);
			MiniResults results = config.results;
			Assert.Equal(1, results.perfectShots);
			Assert.Equal(0, results.poorShots);
			Assert.Equal(1, results.hits);
			Assert.Equal(1, results.misses);
			Assert.Equal(QTERank.Normal, results.performance);
			int multiplier = GameDatabase.Instance.TrainingMultipliers.GetGainMultiplier(boxer.Weight, boxer.trainingLevel);
			Assert.Equal(bag.gains.Keys, results.statsGains.Keys);
			foreach (KeyValuePair<string, int> gain in bag.gains)
				Assert.Equal(gain.Value * multiplier * (100 + bag.miniParams.normalMultiplier) / 10000, results.statsGains[gain.Key]);
			// The fixture collects the exceptions logged during the run, and this play must have
			// logged none.
			Assert.Empty(f.Exceptions);
		}
	}
}
