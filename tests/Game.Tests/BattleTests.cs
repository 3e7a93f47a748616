using System;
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
		readonly ServerFixture f = new ServerFixture();

		public void Dispose()
		{
			f.Dispose();
		}

		static Character Boxer(string id, int statXp, params string[] fightItems)
		{
			string json = "{\"id\":\"" + id + "\",\"name\":\"Boxer " + id + "\",\"alias\":\"" + id + "\",\"nation\":\"NAT_Italy\"," +
				"\"weight\":\"LIGHT\",\"max_items_slot\":4,\"energy\":10,\"regenStart\":0,\"level.xp\":0,\"level\":{\"xp\":0}," +
				"\"training.xp\":0,\"training\":{\"xp\":0},\"model\":\"M_LIGHT_01\",\"gender\":\"M\"," +
				"\"stats.name\":[\"strength\",\"stamina\",\"agility\",\"attack\",\"defense\"]," +
				"\"stats.xp\":[" + string.Join(",", new[] { statXp, statXp, statXp, statXp, statXp }) + "]," +
				"\"career\":{\"stats\":{},\"belts\":[]},\"fight_items\":[\"" + string.Join("\",\"", fightItems) + "\"]}";
			return CharacterManager.ParseCharacter(json.ObjectFromJson(), true, true);
		}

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
			avatar.AddMountPoint("WEAPON").gameObject = new GameObject("weapon");
			avatar.AddMountPoint("SHIELD").gameObject = new GameObject("shield");
			go.AddComponent<FighterAnimEvents>();
			go.AddComponent<FighterCollider>();
			return go;
		}

		// The arena scene's objects, then BoxingSimulation.Init on the challenge's current battle.
		static BoxingSimulation Arena(Challenge challenge, SimulationConfig.SimulationMode mode)
		{
			var sim = new GameObject("Simulation").AddComponent<BoxingSimulation>();
			sim.simParams = ScriptableObject.CreateInstance<SimulationParams>();
			sim.data = sim.simParams;
			sim.cameraMng = new GameObject("Cameras").AddComponent<CameraManager>();
			sim.cameraMng.strategyCamera = Child(sim.cameraMng.gameObject, "Strategy").AddComponent<StrategyCamera>();
			sim.crowd = new GameObject("Crowd").AddComponent<Crowd>();

			var fighters = new FighterController[2];
			var hud = new GameObject("HUD").AddComponent<HUDController>();
			hud.sim = sim;
			hud.energybar = new GameObject[2];
			hud.statsbar = new GameObject[2];
			hud.items = new GameObject[2];
			hud.scoreInfo = new GameObject[2];
			for (int i = 0; i < 2; i++)
			{
				var fighter = new GameObject("Fighter" + i);
				fighter.AddComponent<MeleeWeaponTrail>();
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
				var score = Child(hud.gameObject, "score" + i).AddComponent<HUDScore>();
				score.score = Child(score.gameObject, "txt_score").AddComponent<UILabel>();
				score.rounds = new GameObject[3];
				for (int r = 0; r < 3; r++)
				{
					score.rounds[r] = Child(score.gameObject, "round" + r);
					score.rounds[r].AddComponent<UISprite>();
				}
				hud.scoreInfo[i] = score.gameObject;
			}
			hud.events = Child(hud.gameObject, "events").AddComponent<HUDBoxerEvents>();
			hud.events.skin = ScriptableObject.CreateInstance<HUDEventSkin>();
			sim.hud = hud;
			typeof(BoxingSimulation).GetField("fighters", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sim, fighters);
			sim.playerNAV = Nav("PlayerNAV");
			sim.opponentNAV = Nav("OpponentNAV");

			var config = new SimulationConfig();
			config.currentChallenge = challenge;
			config.mode = mode;
			sim.Init(config, Gladiator("Player"), Gladiator("Opponent"));
			return sim;
		}

		static Transform Nav(string name)
		{
			var nav = new GameObject(name);
			foreach (string point in new[] { "corner", "center", "celebration", "entrance", "entranceEnd" })
				Child(nav, point);
			return nav.transform;
		}

		static BoxingSimulation Match(long seed, Character player, Character opponent,
			SimulationConfig.SimulationMode mode = SimulationConfig.SimulationMode.ChallengeMode)
		{
			var challenge = new Challenge(seed, player, opponent);
			challenge.MakeCurrentBattle(0, false, false);
			return Arena(challenge, mode);
		}

		static string Played(long seed, Character player, Character opponent)
		{
			BoxingSimulation sim = Match(seed, player, opponent);
			sim.ContinueMatchSimulation();
			return op.Serialize(sim.Results.ToJSON());
		}

		[Fact]
		public void Match_IsPlayedToAWinnerFromTwoBoxersAndASeed_TheSameSeedPlaysTheSameMatch()
		{
			Character player = Boxer("p1", 700), opponent = Boxer("o1", 100);

			BoxingSimulation sim = Match(42, player, opponent);
			sim.ContinueMatchSimulation();

			ChallengeMatchResults results = sim.Results;
			Assert.Equal(42, results.match_seed);
			Assert.InRange(results.winner, 0, 1);
			Assert.Equal(results.winner == 0, sim.Battle.Won());
			Assert.NotEmpty(results.roundResults);
			Assert.Equal(Played(42, player, opponent), op.Serialize(results.ToJSON()));
		}
	}
}
