/*
 * Drives arena matches through the game's own battle code: Boxer turns character JSON into a
 * Character, Match wraps two of them in a seeded Challenge and can swap its dice for a queue of
 * chosen values (Rolls), and Arena builds the scene objects with ArenaScene and calls
 * BoxingSimulation.Init with two fresh Gladiator models. Tests then either simulate the whole
 * match at once or call BattleLogic steps one by one (InitNewRound, DamageAndKo, UpdateScore,
 * EndRound, ComputeMatchResults) and check results, hp, energy, items and HUD state. The
 * server-backed tests also need the fixture's SignIn, Sync, RunUntil and Run, and the skip test
 * waits for the stored result there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BC_Json;
using BoxingRules;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Matches in the arena: two boxers from the character JSON the server sends, a seeded challenge match, the
	// arena scene's objects (simulation, fighters on their gladiator models, cameras, HUD) and the game's own
	// simulation, without animation.
	public class BattleTests : IDisposable
	{
		/// <summary>
		/// xUnit constructs the class once per test, so each test gets its own fixture, and Dispose
		/// releases it when that test ends.
		/// </summary>
		readonly ServerFixture f = new ServerFixture();

		public void Dispose()
		{
			f.Dispose();
		}

		/// <summary>
		/// All five stats get the same statXp, so two boxers differ only in that one number;
		/// Boxer("p1", 700) against Boxer("o1", 100) is the gap the win-rate test relies on. The
		/// weight LIGHT is also the key the scoring tests read from scoreMultipliers.
		/// </summary>
		static Character Boxer(string id, int statXp)
		{
			string json = "{\"id\":\"" + id + "\",\"name\":\"Boxer " + id + "\",\"alias\":\"" + id + "\",\"nation\":\"NAT_Italy\"," +
				"\"weight\":\"LIGHT\",\"max_items_slot\":4,\"energy\":10,\"regenStart\":0,\"level.xp\":0,\"level\":{\"xp\":0}," +
				"\"training.xp\":0,\"training\":{\"xp\":0},\"model\":\"M_LIGHT_01\",\"gender\":\"M\"," +
				"\"stats.name\":[\"strength\",\"stamina\",\"agility\",\"attack\",\"defense\"]," +
				"\"stats.xp\":[" + string.Join(",", new[] { statXp, statXp, statXp, statXp, statXp }) + "]," +
				"\"career\":{\"stats\":{},\"belts\":[]},\"fight_items\":[]}";
			// The string becomes a JsonObject through the BC_Json extension, and ParseCharacter
			// reads the fields named above, including the flat "stats.xp" array in the same order
			// as "stats.name".
			return CharacterManager.ParseCharacter(json.ObjectFromJson(), true, true);
		}

		/// <summary>
		/// Names matter: the HUD and result panel are later searched with FindChild for children
		/// such as "boxer_ko", "energy/txt_value" and "txt_sum", so a renamed child makes those
		/// lookups return null.
		/// </summary>
		static GameObject Child(GameObject parent, string name)
		{
			var go = new GameObject(name);
			go.transform.parent = parent.transform;
			return go;
		}

		// The gladiator model the loader would mount: animator, avatar with weapon and shield, its event and
		// collider scripts.
		static GameObject Gladiator(string name)
		{
			var go = new GameObject(name);
			go.AddComponent<Animator>();
			var avatar = go.AddComponent<GladiatorAvatar>();
			// Six named mount points are registered, but only two items are mounted below, each
			// with a MountHandle.
			foreach (string slot in new[] { "WEAPON", "SHIELD", "HELMET", "ARMOUR", "GAUNTLETS", "GREAVES" })
				avatar.AddMountPoint(slot);
			foreach (EquipmentClass item in new[] { EquipmentClass.WEAPON, EquipmentClass.FIRST })
			{
				var mounted = new GameObject(item.ToString());
				mounted.AddComponent<MountHandle>();
				avatar.SetEquipment(mounted, item);
			}
			go.AddComponent<FighterAnimEvents>();
			go.AddComponent<FighterCollider>();
			return go;
		}

		// The arena scene's objects, then BoxingSimulation.Init on the challenge's current battle.
		static BoxingSimulation Arena(Challenge challenge)
		{
			BoxingSimulation sim = ArenaScene();
			var config = new SimulationConfig();
			config.currentChallenge = challenge;
			config.mode = SimulationConfig.SimulationMode.ChallengeMode;
			// Each call builds two new gladiator models, so matches built one after another never
			// share a model.
			sim.Init(config, Gladiator("Player"), Gladiator("Opponent"));
			return sim;
		}

		// The arena scene's objects: simulation, cameras, crowd, the two fighters, the HUD.
		internal static BoxingSimulation ArenaScene()
		{
			var sim = new GameObject("Simulation").AddComponent<BoxingSimulation>();
			// simParams and data hold the same instance, so anything that reads either sees the
			// same parameters.
			sim.simParams = ScriptableObject.CreateInstance<SimulationParams>();
			sim.data = sim.simParams;
			sim.cameraMng = new GameObject("Cameras").AddComponent<CameraManager>();
			sim.cameraMng.gameObject.AddComponent<Camera>();
			sim.cameraMng.strategyCamera = Child(sim.cameraMng.gameObject, "Strategy").AddComponent<StrategyCamera>();
			// The strategy camera starts disabled.
			sim.cameraMng.strategyCamera.enabled = false;
			sim.crowd = new GameObject("Crowd").AddComponent<Crowd>();
			sim.crowd.gameObject.AddComponent<AudioSource>();
			sim.backgroundMusic = sim.gameObject.AddComponent<AudioSource>();

			// Filled inside the loop and assigned to the simulation's private fighters field near
			// the end; index 0 is the player side and 1 the opponent, matching GetFighter and the
			// winner values in the results.
			var fighters = new FighterController[2];
			var hud = new GameObject("HUD").AddComponent<HUDController>();
			hud.sim = sim;
			hud.energybar = new GameObject[2];
			hud.statsbar = new GameObject[2];
			hud.items = new GameObject[2];
			hud.scoreInfo = new GameObject[2];
			// Everything the HUD keeps per side is built twice in this loop, with the side number
			// in each name: fighter, energy bar, stats bar, item slots and score panel.
			for (int i = 0; i < 2; i++)
			{
				var fighter = new GameObject("Fighter" + i);
				fighter.AddComponent<MeleeWeaponTrail>();
				fighter.AddComponent<AudioSource>();
				fighter.AddComponent<GladiatorAudio>();
				fighters[i] = fighter.AddComponent<FighterController>();

				hud.energybar[i] = Child(hud.gameObject, "energy" + i);
				Child(hud.energybar[i], "txt_name").AddComponent<UILabel>();
				Child(hud.energybar[i], "img_focus");
				Child(hud.energybar[i], "boxer_ko").AddComponent<HUDEnergyBar>();
				Child(hud.energybar[i], "snap").AddComponent<SnapTexture>();
				hud.statsbar[i] = Child(hud.gameObject, "stats" + i);
				hud.statsbar[i].AddComponent<HUDStats>();
				hud.items[i] = Child(hud.gameObject, "items" + i);
				// Four item slots, the same count as max_items_slot in the character JSON built by
				// Boxer.
				for (int slot = 0; slot < 4; slot++)
				{
					var icon = Child(hud.items[i], "slot" + slot).AddComponent<ChallengeEquipIcon>();
					icon.icon = Child(icon.gameObject, "icon");
					icon.icon.AddComponent<UISprite>();
					icon.barSmall = Child(icon.gameObject, "consum_bar_small");
				}
				var score = Child(hud.gameObject, "score" + i).AddComponent<HUDScore>();
				score.score = Child(score.gameObject, "txt_score").AddComponent<UILabel>();
				// Three round markers under each score panel.
				score.rounds = new GameObject[3];
				for (int r = 0; r < 3; r++)
				{
					score.rounds[r] = Child(score.gameObject, "round" + r);
					score.rounds[r].AddComponent<UISprite>();
				}
				hud.scoreInfo[i] = score.gameObject;
			}
			hud.flyersGroup = Child(hud.gameObject, "flyers");
			foreach (string flyer in new[] { "round", "result", "knockdown", "knockout" })
				Child(hud.flyersGroup, flyer);
			hud.skipBtn = Child(hud.gameObject, "ibtn_skip");
			hud.strategyBar = Child(hud.gameObject, "strategy");
			hud.roundTimer = Child(hud.gameObject, "txt_timer").AddComponent<UILabel>();
			hud.roundDetail = Child(hud.gameObject, "txt_round").AddComponent<UILabel>();

			// The recovery panel is both stored on the HUD and filled through the local variable;
			// its simulation link lets it act on the match when its buttons are pressed.
			HUDRecovery recovery = hud.recoveryHUD = Child(hud.gameObject, "recovery").AddComponent<HUDRecovery>();
			recovery.simulation = sim;
			recovery.koRecoveryItem = Child(recovery.gameObject, "item");
			// The label sits at energy/txt_value below the item, the path the KO-restore test
			// reads the offered percentage from.
			Child(Child(recovery.koRecoveryItem, "energy"), "txt_value").AddComponent<UILabel>();
			foreach (string part in new[] { "sponsored", "ibtn_buy", "ibtn_use" })
				Child(recovery.koRecoveryItem, part);
			recovery.txtCriticalKo = Child(recovery.gameObject, "txt_critical");
			recovery.offeredBy = Child(recovery.gameObject, "offered_by");
			// Found by name, so it works only because the loop above already gave energybar[0] its
			// "boxer_ko" child.
			recovery.playerKoBar = hud.energybar[0].transform.FindChild("boxer_ko");

			hud.events = Child(hud.gameObject, "events").AddComponent<HUDBoxerEvents>();
			hud.events.texts = Child(hud.events.gameObject, "texts").transform;
			hud.events.leftGroup = Child(hud.events.gameObject, "left").transform;
			hud.events.rightGroup = Child(hud.events.gameObject, "right").transform;
			hud.events.skin = ScriptableObject.CreateInstance<HUDEventSkin>();
			// The skin is read from the EventSkin text: the damage tier table followed by one line
			// per HUDEventSkin.Events name, each with the last column set to 1.
			hud.events.skin.Load(EventSkin);
			sim.hud = hud;
			// The field is non-public, so reflection is the only way in; if it is renamed GetField
			// returns null and SetValue throws a NullReferenceException.
			typeof(BoxingSimulation).GetField("fighters", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sim, fighters);
			sim.playerNAV = Nav("PlayerNAV");
			sim.opponentNAV = Nav("OpponentNAV");
			return sim;
		}

		// The HUD's feedback skin asset: the damage tiers, and every feedback text switched off.
		static readonly string EventSkin = "SKIN;VALUE\ntype;value\nWEAKEST;10\nWEAK;30\nSTRONG;70\nSTRONGEST;90\nCRITICAL_MUL;1.2\n" +
			"ev;text;size;color;start;end;x;moveDelay;fadeDelay;moveTime;fadeTime;useSign;off\n" +
			string.Concat(Enum.GetNames(typeof(HUDEventSkin.Events)).Select(ev => ev + ";HUD_" + ev + ";20;FFFFFFFF;0;0;0;0;0;0;0;;1\n"));

		/// <summary>
		/// Each navigation root gets the five named points, the same set for the player and
		/// opponent sides.
		/// </summary>
		static Transform Nav(string name)
		{
			var nav = new GameObject(name);
			foreach (string point in new[] { "corner", "center", "celebration", "entrance", "entranceEnd" })
				Child(nav, point);
			return nav.transform;
		}

		/// <summary>
		/// The challenge's first battle (index 0) is made current; a Rolls argument replaces its
		/// generator, and without one the challenge's seeded generator decides every roll.
		/// </summary>
		static BoxingSimulation Match(long seed, Character player, Character opponent, Rolls rolls = null)
		{
			var challenge = new Challenge(seed, player, opponent);
			challenge.MakeCurrentBattle(0, false, false);
			if (rolls != null)
				challenge.CurrentBattle.generator = rolls;
			return Arena(challenge);
		}

		// Dice the test sets: each Range gives the next queued value (or Default), kept in [min, max[.
		sealed class Rolls : Boxing.Common.IRandomGenerator
		{
			/// <summary>
			/// Values a test enqueues are handed out one per Range call, in call order, so the
			/// order of queued values must follow the order in which the logic rolls.
			/// </summary>
			public readonly Queue<int> Next = new Queue<int>();
			/// <summary>
			/// Used once the queue is empty; 50 is the middle of a 0 to 100 range, 1 forces low
			/// rolls and 99 high ones.
			/// </summary>
			public int Default = 50;

			/// <summary>
			/// Clamps the chosen value into [min, max - 1]: for Range(0, 100) a queued 150 gives
			/// 99, a queued -5 gives 0, and an empty queue gives Default. When max is at or below
			/// min the result is min.
			/// </summary>
			public int Range(int min, int max)
			{
				return Math.Max(min, Math.Min(max - 1, Next.Count > 0 ? Next.Dequeue() : Default));
			}

			/// <summary>
			/// Any float roll is always the midpoint, whatever the queue holds.
			/// </summary>
			public float Random()
			{
				return 0.5f;
			}
		}

		/// <summary>
		/// A fresh arena for the seed, simulated to the end in one call; calling it twice with the
		/// same arguments is how the determinism check compares two runs.
		/// </summary>
		static ChallengeMatchResults Played(long seed, Character player, Character opponent)
		{
			BoxingSimulation sim = Match(seed, player, opponent);
			sim.ContinueMatchSimulation();
			return sim.Results;
		}

		/// <summary>
		/// Results are compared as serialized JSON so two separate result objects can be checked
		/// field for field.
		/// </summary>
		static string Json(ChallengeMatchResults results)
		{
			return op.Serialize(results.ToJSON());
		}

		// The result screen's score panel, its details button pressed: the panel with the score details.
		static Transform ScoreDetails(ChallengeMatchResults results)
		{
			// The tutorial singleton is created before the score panel is set up.
			Tutorial.CreateInstance();
			var score = new GameObject("score").AddComponent<ChallengeMatchScore>();
			score.scoreDetails = Child(score.gameObject, "details").transform;
			Child(score.scoreDetails.gameObject, "txt_sum").AddComponent<UILabel>();
			score.scoreObject = Child(score.gameObject, "score");
			Child(score.scoreObject, "txt_score").AddComponent<UILabel>();
			Child(score.scoreObject, "txt_score_value").AddComponent<UILabel>();
			score.gymPower = Child(score.gameObject, "gym_power");
			score.gymPower.AddComponent<UILabel>();
			// Setup receives the player's current gym power, which the points test sets to 1.5
			// before computing results.
			score.Setup(results, PlayerData.Instance.gymPower.current);
			// Toggling opens the details panel only when there is something to show; the KO test
			// finds it inactive for a player score of 0 and the points test finds it active.
			score.ToggleDetails();
			return score.scoreDetails;
		}

		[Fact]
		public void Match_IsPlayedToAWinnerFromTwoBoxersAndASeed_TheSameSeedPlaysTheSameMatch_TheStrongerWinsMore()
		{
			// Strong has 700 xp in every stat, weak 100.
			Character strong = Boxer("p1", 700), weak = Boxer("o1", 100);

			BoxingSimulation sim = Match(42, strong, weak);
			sim.ContinueMatchSimulation();

			ChallengeMatchResults results = sim.Results;
			Assert.Equal(42, results.match_seed);
			Assert.InRange(results.winner, 0, 1);
			Assert.Equal(results.winner == 0, sim.Battle.Won());
			Assert.InRange(results.roundResults.Count, 1, sim.Logic.consts.NUM_ROUNDS);
			// Replaying seed 42 must give identical JSON, while seed 43 must differ, so the seed
			// really steers the match.
			Assert.Equal(Json(Played(42, strong, weak)), Json(results));
			Assert.NotEqual(Json(Played(43, strong, weak)), Json(results));

			int strongWins = 0;
			// Five seeds with each boxer on each side give ten matches; at least eight strong wins
			// leaves room for two upsets, and swapping sides shows the edge does not come from
			// sitting on side 0.
			for (long seed = 1; seed <= 5; seed++)
			{
				if (Played(seed, strong, weak).winner == 0) strongWins++;
				if (Played(seed, weak, strong).winner == 1) strongWins++;
			}
			Assert.True(strongWins >= 8, "the stronger boxer won " + strongWins + " of 10");
		}

		// The same two boxers swapped between the sides: each keeps its own hit range, and a KO ends the match only
		// for a boxer below its KO threshold, also when the match is simulated on from a knockdown being got up from.
		[Fact]
		public void Sides_ABoxerHasItsOwnHitRangeOnEitherSide_AndIsKnockedOutOnlyBelowItsKoThreshold()
		{
			Character strong = Boxer("p1", 700), weak = Boxer("o1", 0);
			// Both lines read the weak boxer: side 0 of the first match and side 1 of the second,
			// so its hit range must not depend on the side it stands on.
			Fighter.DamageData left = Match(1, weak, strong).Logic.GetFighter(0).damageInfo;
			Fighter.DamageData right = Match(1, strong, weak).Logic.GetFighter(1).damageInfo;
			Assert.Equal(new[] { left.minAttack, left.maxAttack, left.maxDefense }, new[] { right.minAttack, right.maxAttack, right.maxDefense });

			// Eight seeds, with and without a prepared knockdown, and with each boxer first: 32
			// matches in all.
			for (long seed = 1; seed <= 8; seed++)
				foreach (bool knockedDown in new[] { false, true })
					foreach (Character first in new[] { strong, weak })
					{
						BoxingSimulation sim = Match(seed, first, first == strong ? weak : strong);
						BattleLogic logic = sim.Logic;
						if (knockedDown)
						{
							logic.InitNewRound();
							// The weak boxer is chosen by side: index 0 when it came first,
							// otherwise 1; it takes 80 percent of its max hp and koHit is set, so
							// the simulation carries on from a knockdown.
							logic.fighterKO = logic.GetFighter(first == weak ? 0 : 1);
							logic.fighterKO.ApplyDamage(logic.fighterKO.hp.max * 8 / 10);
							logic.koHit = true;
						}
						sim.ContinueMatchSimulation();
						// The winner is 0 or 1, so xor with 1 yields the other side, the loser.
						Fighter loser = logic.GetFighter(sim.Results.winner ^ 1);
						// A KO result is accepted only with the loser at 0 hp or under its own
						// KoHpThreshold percentage.
						Assert.True(!sim.Results.ko || loser.hp.current == 0 || loser.hp.percentace < logic.GetDerivateStatValue("KoHpThreshold", loser),
							"seed " + seed + ": " + loser.id + " knocked out at " + loser.hp.percentace + "% hp");
					}
		}

		[Fact]
		public void Hits_TakeTheDefencePercentOffTheAttack_AtLeastMinDamage_DodgedOrMissedOnesDealNothing()
		{
			BoxingSimulation sim = Match(1, Boxer("p", 250), Boxer("o", 250), new Rolls());
			BattleLogic logic = sim.Logic;
			Fighter player = logic.GetFighter(0), opponent = logic.GetFighter(1);
			logic.InitNewRound();
			int hp = opponent.hp.current;
			int min = logic.consts.MIN_DAMAGE;

			// 50 attack against 30 percent defence: 30 percent of 50 is 15, so the hit deals 50 -
			// 15 = 35.
			player.attackData.totalAttackBonus = 50;
			opponent.defenseData.totalDefenseBonus = 30;
			Assert.Equal(35, logic.DamageAndKo(opponent, player.attackData, opponent.defenseData));
			// Full defence would remove the whole attack, so the damage is raised to MIN_DAMAGE.
			opponent.defenseData.totalDefenseBonus = 100;
			Assert.Equal(min, logic.DamageAndKo(opponent, player.attackData, opponent.defenseData));
			// Dodged and missed hits both deal 0 and leave hp untouched, so only the 35 and min
			// hits land.
			opponent.defenseData.dodge.dodged = true;
			Assert.Equal(0, logic.DamageAndKo(opponent, player.attackData, opponent.defenseData));
			opponent.defenseData.dodge.dodged = false;
			player.attackData.missed = true;
			Assert.Equal(0, logic.DamageAndKo(opponent, player.attackData, opponent.defenseData));

			Assert.Equal(hp - 35 - min, opponent.hp.current);
			Assert.False(logic.koHit);
			logic.EndRound();
			// EndRound adds the landed damage to attackBonus: 35 + min, the dodged and missed hits
			// adding nothing.
			Assert.Equal(35 + min, sim.Results.attackBonus);
		}

		[Fact]
		public void Ko_UnderTheThresholdACriticalHitKnocksDownAndTheRecoveryRollDecides_NoHpLeftIsAKoThatDecidesTheMatch()
		{
			var rolls = new Rolls();
			BoxingSimulation sim = Match(1, Boxer("p", 250), Boxer("o", 250), rolls);
			BattleLogic logic = sim.Logic;
			Fighter player = logic.GetFighter(0), opponent = logic.GetFighter(1);
			ScoreParams scores = logic.scoreSystem.scoreMultipliers["LIGHT"];
			logic.InitNewRound();

			// The opponent at 10 hp takes a 1-point hit: the critical roll and then the recovery roll succeed.
			opponent.ApplyDamage(opponent.hp.current - 10);
			player.attackData.totalAttackBonus = 1;
			// Two queued 1s: the critical roll and then the recovery roll, in that order, both
			// succeed.
			rolls.Next.Enqueue(1);
			rolls.Next.Enqueue(1);
			logic.DamageAndKo(opponent, player.attackData, opponent.defenseData);
			Assert.True(logic.koHit);
			Assert.False(logic.ko);
			Assert.Same(opponent, logic.fighterKO);
			// Damage class 4 scored during a knockdown earns damageScores[4] plus KoScore.
			logic.UpdateScore(player, 4);
			Assert.Equal(scores.damageScores[4] + scores.KoScore, player.score);
			logic.HpRecoveryAfterKO(opponent);
			// The 1-point hit left 9 hp, and getting up adds HpRecoveryAfterKO on top of that.
			Assert.Equal(9 + logic.GetDerivateStatValue("HpRecoveryAfterKO", opponent), opponent.hp.current);

			// A hit that takes the player's last hp is a KO whatever the rolls: the player has won the round on
			// points but loses the match.
			rolls.Default = 99;
			// The attack equals the player's remaining hp, which is meant to empty it; with no hp
			// left the KO needs no rolls.
			opponent.attackData.totalAttackBonus = player.hp.current;
			logic.DamageAndKo(player, opponent.attackData, player.defenseData);
			Assert.True(logic.ko);
			Assert.Same(player, logic.fighterKO);
			logic.EndRound();
			logic.ComputeMatchResults();
			ChallengeMatchResults results = sim.Results;
			// The player still took the round on points, yet the KO gives the match to side 1 and
			// a player score of 0.
			Assert.Equal(0, results.roundResults[0].winner);
			Assert.True(results.roundResults[0].playerKO);
			Assert.True(results.ko);
			Assert.Equal(1, results.winner);
			Assert.False(sim.Battle.Won());
			Assert.Equal(0, results.playerScore);
			Assert.False(ScoreDetails(results).gameObject.activeSelf);

			// The same knockdown with a failed recovery roll is a KO.
			rolls = new Rolls();
			logic = Match(1, Boxer("p", 250), Boxer("o", 250), rolls).Logic;
			logic.InitNewRound();
			opponent = logic.GetFighter(1);
			opponent.ApplyDamage(opponent.hp.current - 10);
			logic.GetFighter(0).attackData.totalAttackBonus = 1;
			// A critical roll of 1 succeeds but a recovery roll of 99 fails, so the knockdown
			// becomes a KO.
			rolls.Next.Enqueue(1);
			rolls.Next.Enqueue(99);
			logic.DamageAndKo(opponent, logic.GetFighter(0).attackData, opponent.defenseData);
			Assert.True(logic.ko);
			Assert.Same(opponent, logic.fighterKO);

			// A KO in the first round gives the winner RoundScore for each round left after it.
			int before = logic.GetFighter(0).score;
			logic.EndRound();
			// The winner gets RoundScore once for each round that was not played; if NUM_ROUNDS
			// were 3 that would be two RoundScores after a first-round KO.
			Assert.Equal(before + (logic.consts.NUM_ROUNDS - 1) * scores.RoundScore, logic.GetFighter(0).score);
		}

		[Fact]
		public void Ko_AnAttackThatMissesKnocksNobodyDown_TheSameAttackThatLandsDoes()
		{
			var rolls = new Rolls();
			// Same setup as the failed recovery above: 10 hp, a 1-point hit, a critical of 1 and a
			// recovery of 99 queued.
			BattleLogic logic = Match(1, Boxer("p", 250), Boxer("o", 250), rolls).Logic;
			Fighter player = logic.GetFighter(0), opponent = logic.GetFighter(1);
			logic.InitNewRound();
			opponent.ApplyDamage(opponent.hp.current - 10);
			player.attackData.totalAttackBonus = 1;
			rolls.Next.Enqueue(1);
			rolls.Next.Enqueue(99);

			// The missed attack leaves koHit, ko and fighterKO as they were, and the landing
			// attack afterwards, with the same queue, ends in a KO.
			player.attackData.missed = true;
			logic.DamageAndKo(opponent, player.attackData, opponent.defenseData);
			Assert.False(logic.koHit);
			Assert.False(logic.ko);
			Assert.Null(logic.fighterKO);

			player.attackData.missed = false;
			logic.DamageAndKo(opponent, player.attackData, opponent.defenseData);
			Assert.True(logic.ko);
			Assert.Same(opponent, logic.fighterKO);
		}

		[Fact]
		public void Points_HitsScoreByDamageClass_ARoundGoesToTheHigherTotal_TheMatchToWhoWinsEnoughRounds_TimesGymPower()
		{
			BoxingSimulation sim = Match(1, Boxer("p", 250), Boxer("o", 250), new Rolls());
			BattleLogic logic = sim.Logic;
			Fighter player = logic.GetFighter(0), opponent = logic.GetFighter(1);
			int[] damageScores = logic.scoreSystem.scoreMultipliers["LIGHT"].damageScores;

			// Round scores accumulate: round 1 is 4 against 0, round 2 adds an opponent class 3,
			// round 3 another one; the expected winners 0, 0, 1 mean damageScores[4] beats
			// damageScores[0] + damageScores[3] but not damageScores[0] + 2 * damageScores[3].
			logic.InitNewRound();
			logic.UpdateScore(player, 4);
			logic.UpdateScore(opponent, 0);
			logic.EndRound();
			logic.InitNewRound();
			logic.UpdateScore(opponent, 3);
			logic.EndRound();
			logic.InitNewRound();
			logic.UpdateScore(opponent, 3);
			logic.EndRound();
			// Gym power multiplies the player's base score: a base of 100 at 1.5 becomes 150, and
			// txt_sum shows the 50 difference.
			PlayerData.Instance.gymPower.current = 1.5f;
			logic.ComputeMatchResults();

			ChallengeMatchResults results = sim.Results;
			Assert.Equal(damageScores[4], player.score);
			Assert.Equal(damageScores[0] + 2 * damageScores[3], opponent.score);
			Assert.Equal(new[] { 0, 0, 1 }, results.roundResults.ConvertAll(r => r.winner));
			// The player took two rounds, which is NUM_ROUNDS_TO_WIN, so the match goes to side 0
			// although round 3 went the other way.
			Assert.Equal(logic.consts.NUM_ROUNDS_TO_WIN, results.numRoundsWon);
			Assert.Equal(0, results.winner);
			Assert.Equal(damageScores[4], results.playerScoreBase);
			Assert.Equal(Mathf.RoundToInt(damageScores[4] * 1.5f), results.playerScore);
			Transform details = ScoreDetails(results);
			Assert.True(details.gameObject.activeSelf);
			Assert.Equal((results.playerScore - results.playerScoreBase).ToString(), details.FindChild("txt_sum").GetComponent<UILabel>().text);
		}

		[Fact]
		public void SuperMoves_NeedTheirActivationEnergy_AndTheAiTakesThemOnlyWhenTheyAreAvailable()
		{
			// Default 1 makes every roll low; the AI choices asserted below follow from that low
			// roll.
			BattleLogic logic = Match(1, Boxer("p", 250), Boxer("o", 250), new Rolls { Default = 1 }).Logic;
			Fighter player = logic.GetFighter(0), opponent = logic.GetFighter(1);

			// Super energy starts at SUPER_ATTACK_START, below activation, so the AI falls back to
			// Attack2 and Defense2.
			Assert.Equal(logic.consts.SUPER_ATTACK_START, player.att1Energy.current);
			Assert.False(logic.IsStrategyAvailable(player, Strategy.Attack1));
			Assert.False(logic.IsStrategyAvailable(player, Strategy.Defense1));
			Assert.True(logic.IsStrategyAvailable(player, Strategy.Attack2));
			Assert.True(logic.IsStrategyAvailable(player, Strategy.Defense2));
			logic.SelectRandomAIAttack(player, opponent);
			logic.SelectRandomAIDefense(player, opponent);
			Assert.Equal(Strategy.Attack2, player.attack);
			Assert.Equal(Strategy.Defense2, player.defense);

			// Raising both energies to their Activation values makes the super moves available,
			// and the same low rolls now pick them.
			player.att1Energy.current = logic.strategies[Strategy.Attack1].GetStatValue("Activation", player);
			player.def1Energy.current = logic.strategies[Strategy.Defense1].GetStatValue("Activation", player);
			Assert.True(logic.IsStrategyAvailable(player, Strategy.Attack1));
			Assert.True(logic.IsStrategyAvailable(player, Strategy.Defense1));
			logic.SelectRandomAIAttack(player, opponent);
			logic.SelectRandomAIDefense(player, opponent);
			Assert.Equal(Strategy.Attack1, player.attack);
			Assert.Equal(Strategy.Defense1, player.defense);
		}

		[Fact]
		public void Exchanges_ChargeTheEnergyOfTheStrategyUsed_SuperAttacksAtTheirMultiplier_DodgesAtTheDodgeCost()
		{
			// Default 99 makes rolls high; only the dodge case below queues a 1 to change that.
			var rolls = new Rolls { Default = 99 };
			BattleLogic logic = Match(1, Boxer("p", 250), Boxer("o", 250), rolls).Logic;
			Fighter player = logic.GetFighter(0), opponent = logic.GetFighter(1);
			logic.InitNewRound();

			player.attack = Strategy.Attack2;
			logic.StartNewAttack(player);
			opponent.defense = Strategy.Defense2;
			logic.StartNewDefense(opponent);
			// Energies are snapshotted after StartNewAttack and StartNewDefense and before the
			// exchange, so the asserts see only what DamageAndKo charged.
			int att1 = player.att1Energy.current, att2 = player.att2Energy.current, def2 = opponent.def2Energy.current;
			logic.DamageAndKo(opponent, player.attackData, opponent.defenseData);
			Assert.NotEqual(0, player.attackData.baseCost);
			Assert.Equal(att2 - player.attackData.baseCost, player.att2Energy.current);
			Assert.Equal(def2 - opponent.defenseData.baseCost, opponent.def2Energy.current);
			// A normal attack draws on att2 only, leaving att1 as it was until
			// RestoreEnergyInAttack adds Attack1Regen.
			Assert.Equal(att1, player.att1Energy.current);
			logic.RestoreEnergyInAttack(player);
			Assert.Equal(att1 + logic.GetAttackStrategyStatValue("Attack1Regen", player), player.att1Energy.current);

			player.attackData.Reset();
			opponent.defenseData.Reset();
			player.att1Energy.current = 100;
			player.attack = Strategy.Attack1;
			logic.StartNewAttack(player);
			opponent.defense = Strategy.None;
			att2 = player.att2Energy.current;
			logic.DamageAndKo(opponent, player.attackData, opponent.defenseData);
			// The super cost is baseCost scaled by EnergyCostMult through MultiplyValues, taken
			// from att1 only: with 100 energy and a cost of 30 the asserts expect 70 left.
			int superCost = BattleLogic.MultiplyValues(player.attackData.baseCost, logic.GetAttackStrategyStatValue("EnergyCostMult", player));
			Assert.True(superCost > player.attackData.baseCost);
			Assert.Equal(100 - superCost, player.att1Energy.current);
			Assert.Equal(att2, player.att2Energy.current);

			player.attackData.Reset();
			opponent.defenseData.Reset();
			player.attack = Strategy.Attack2;
			logic.StartNewAttack(player);
			opponent.defense = Strategy.Defense2;
			// Queued before StartNewDefense so the defence draws it; the dodge leaves 0 damage and
			// def2 is charged DodgeCost instead of a base cost.
			rolls.Next.Enqueue(1);
			logic.StartNewDefense(opponent);
			def2 = opponent.def2Energy.current;
			Assert.Equal(0, logic.DamageAndKo(opponent, player.attackData, opponent.defenseData));
			Assert.Equal(def2 - logic.GetDerivateStatValue("DodgeCost", opponent), opponent.def2Energy.current);
		}

		[Fact]
		public void KoRestoreItem_CollectedAtTheStart_TheAiUsesItAtTheRoundBreakAtOrBelowItsTrigger()
		{
			BoxingSimulation sim = Match(1, Boxer("p", 250), Boxer("o", 250), new Rolls());
			BattleLogic logic = sim.Logic;
			Fighter opponent = logic.GetFighter(1);
			// Items are shown on the HUD through the game's atlas catalogue, which needs the booted game, so the
			// boxer gets its item here and the match is restarted, which collects the items as Init does.
			opponent.Items = new List<string> { "L_KORESTORE_01" };
			logic.Restart();
			ShopItem item = Assert.Single(opponent.koRestoreItems);
			Assert.Equal("L_KORESTORE_01", item.id);
			// The item is used once hp falls to this percentage of max.
			int trigger = item.actions[0].descriptor.trigger;
			int recovery = logic.GetDerivateStatValue("HpRecovery", opponent);

			// Leaves hp at about trigger percent of max plus recovery plus one, above the trigger
			// whether it is checked before or after the round's recovery; with max 100, trigger 30
			// and recovery 5 that is 36 hp.
			opponent.ApplyDamage(opponent.hp.max * (100 - trigger) / 100 - recovery - 1);
			logic.HpRecoveryEndRound(opponent);
			Assert.Single(opponent.koRestoreItems);

			// Half of max more puts hp well under the trigger, so the AI spends the item: hp plus
			// recovery plus the item's percentage of max, e.g. 20 + 5 + 20 = 45 for max 100 and a
			// 20 percent item.
			opponent.ApplyDamage(opponent.hp.max / 2);
			int hp = opponent.hp.current;
			logic.HpRecoveryEndRound(opponent);
			Assert.Equal(hp + recovery + opponent.hp.max * item.actions[0].updgradeValues[0] / 100, opponent.hp.current);
			Assert.Empty(opponent.koRestoreItems);
			UseItemEvent used = Assert.Single(logic.figtherActions.OfType<UseItemEvent>());
			Assert.Same(opponent, used.fighter);
			Assert.Equal(item.id, used.itemId);
		}

		[Fact]
		public void KoRestoreItem_IsOfferedToThePlayerAtTheRoundBreakBelowItsTrigger_UsingItRestoresHpAndSpendsIt()
		{
			// No Rolls here, so the challenge's seeded generator decides.
			BoxingSimulation sim = Match(1, Boxer("p", 250), Boxer("o", 250));
			BattleLogic logic = sim.Logic;
			Fighter player = logic.GetFighter(0);
			// Two copies are owned, so after one is used a second offer must appear.
			player.Items = new List<string> { "L_KORESTORE_01", "L_KORESTORE_01" };
			logic.Restart();
			ShopItem item = player.koRestoreItems[0];
			logic.InitNewRound();
			logic.EndRound();

			player.ApplyDamage(player.hp.max * 9 / 10);
			// The break is entered directly, and the fixture steps frames until the panel shows
			// and the queued fighter actions are played out.
			sim.ChangeState(BoxingSimulation.InternalState.END_ROUND_RECOVERY);
			Assert.True(f.RunUntil(() => sim.hud.recoveryHUD.IsShown && logic.figtherActions.Count == 0), "no KO restore offered");
			// The offered item's label shows its percentage as "+N%".
			Assert.Equal("+" + item.actions[0].updgradeValues[0] + "%",
				sim.hud.recoveryHUD.koRecoveryItem.transform.FindChild("energy/txt_value").GetComponent<UILabel>().text);
			int hp = player.hp.current;

			// SendMessage calls the handler by name, as pressing the use button would.
			sim.hud.recoveryHUD.SendMessage("OnUseKORecharge");
			Assert.True(f.RunUntil(() => !sim.hud.recoveryHUD.IsShown && logic.figtherActions.Count == 0), "the item was not used");
			Assert.Equal(hp + player.hp.max * item.actions[0].updgradeValues[0] / 100, player.hp.current);
			Assert.Single(player.koRestoreItems);
			// The used copy is removed from the Items list by nulling its slot, and one restore
			// item remains.
			Assert.Null(player.Items[0]);

			// The second item owned is offered with its use button active again.
			player.ApplyDamage(player.hp.max * 9 / 10);
			// One frame of ROUND_SIM lies between the two breaks, so the second break is entered
			// from a running round.
			sim.ChangeState(BoxingSimulation.InternalState.ROUND_SIM);
			PlayerLoop.Frame();
			sim.ChangeState(BoxingSimulation.InternalState.END_ROUND_RECOVERY);
			Assert.True(f.RunUntil(() => sim.hud.recoveryHUD.IsShown && logic.figtherActions.Count == 0), "no second KO restore offered");
			// The use button must be active again after the first item was spent.
			Assert.True(sim.hud.recoveryHUD.koRecoveryItem.transform.FindChild("ibtn_use").gameObject.activeSelf, "the use button stayed off");
			sim.hud.recoveryHUD.SendMessage("OnUseKORecharge");
			Assert.True(f.RunUntil(() => !sim.hud.recoveryHUD.IsShown && logic.figtherActions.Count == 0), "the second item was not used");
			Assert.Empty(player.koRestoreItems);
			Assert.Empty(f.Exceptions);
		}

		[Fact]
		public void Skip_InACareerMatch_SimulatesTheRestAtOnce_RecordsIt_FreezesTheArena_AndPostsTheResult()
		{
			// The career match needs the signed-in, synced account, a hired boxer and a challenge
			// started on the fixture's server.
			f.SignIn();
			f.Sync();
			Challenge challenge = f.StartChallenge(f.Hire());
			ChallengeManager.Instance.StartMatch(challenge, false);
			Assert.True(f.RunUntil(() => challenge.CurrentBattle != null), "the match did not start");

			BoxingSimulation sim = Arena(challenge);
			// The loader that delivered the gladiators takes them back when the arena closes.
			SingletonMonobehavior<GladiatorLoader>.CreateInstance();
			SingletonMonobehavior<GladiatorLoader>.Instance.SetGladiatorBin(new RecycleBin<GameObject>(2, "Gladiators"));
			// Skipping needs a round under way; canSkipMatch must be true first.
			sim.Logic.InitNewRound();
			Assert.True(sim.canSkipMatch);
			sim.OnSkip();

			ChallengeMatchResults results = sim.Results;
			// A skip from inside a round is recorded as skip2, not skip1.
			Assert.True(results.skip2);
			Assert.False(results.skip1);
			Assert.Equal(challenge.MatchSeed, results.match_seed);
			Assert.InRange(results.winner, 0, 1);
			// The rest is simulated at once: the match ends on a KO or after all its rounds.
			Assert.True(results.ko || results.roundResults.Count == sim.Logic.consts.NUM_ROUNDS);
			Assert.Equal(0f, Time.timeScale);
			// The arena is frozen with timeScale 0 and the simulation paused.
			Assert.True(sim.simPaused);
			string played = op.Serialize(results.ToJSON());
			// A second skip must not replay the match: the serialized results stay the same.
			sim.OnSkip();
			Assert.Equal(played, op.Serialize(results.ToJSON()));

			// Storing the result and deactivating fighter 0 happen over later frames, so the
			// fixture keeps running until both are seen.
			Assert.True(f.RunUntil(() => challenge.HasCurrentBattleResults() && !sim.GetFighterController(0).gameObject.activeSelf),
				"the result was not stored");
			Assert.False(sim.canSkipMatch);
			Assert.Same(results, challenge.CurrentResults);
			// The server's running challenge must hold the result at the current match's index
			// with the same winner and skip2 set.
			var running = f.Run(new ChallengeCommand(HttpVerb.Get, "/challenges/matches/running"));
			JsonObject current = running.GetJsonList().Cast<JsonObject>().Single().GetObject("current");
			Assert.Equal(challenge.ChallengeId, current.GetObject("data").ParseString("challenge_id"));
			var stored = current.GetList("results")[challenge.CurrentMatch] as JsonObject;
			Assert.Equal(results.winner, stored.ParseInt("winner"));
			Assert.True(stored.ParseBool("skip2"));
			Assert.Empty(f.Exceptions);
		}

		[Fact]
		public void MountPointCopy_GivesABoneMountItsOwnNode_WhereARootOneWas()
		{
			var dest = new GameObject("Dest");
			dest.AddComponent<Animator>();
			MountPoints destMounts = dest.AddComponent<MountPoints>();
			// The destination's HELMET is a plain mount point, while the source's HELMET is bound
			// to the head bone.
			destMounts.AddMountPoint("HELMET");
			var source = new GameObject("Source");
			source.AddComponent<Animator>();
			MountPoints sourceMounts = source.AddComponent<MountPoints>();
			sourceMounts.AddMountPoint("HELMET", ReferenceBone.Head);

			MountPointUtils.Copy(destMounts, sourceMounts);

			MountPoint helmet = destMounts.GetMP("HELMET");
			Assert.Equal("Dest", dest.name);
			// After copying, the helmet's node must hang under the destination animator's head
			// bone, while the destination object keeps its own name.
			Assert.Equal(dest.GetComponent<Animator>().GetBoneTransform(HumanBodyBones.Head), helmet.nodeObject.transform.parent);
		}
	}
}
