/*
 * Runs the game's arena, combat tutorial and boxer stage end to end on a server fixture that each
 * test instance creates and disposes. LoadArena starts the match and waits for the Arena scene to
 * become active. Arena then adds the objects and assets the fight needs to the scene BattleTests
 * builds. Once the fighters load, LoadArena swaps each fighter's animation event delegate for a
 * HitFrames, which records blows into the shared blows list. The tests advance frames through the
 * fixture's RunUntil, pressing HUD buttons on each frame with Press, then compare the recorded
 * blows, the scores and the round marks with the fight logic and the result screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	// The arena from the program's start: a career match loaded as the match list starts it, the Arena scene's objects built as
	// the scene holds them (its asset fields on the project's models, fighter animator controller and tuning assets), fought with
	// the HUD's strategy buttons until the menu shows the match result; a new player's combat tutorial; the menus' 3D boxer stage.
	public class ArenaTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test and disposes it afterwards, so each test gets
		/// its own fixture and an empty blows list.
		/// </summary>
		readonly ServerFixture f = new ServerFixture();
		/// <summary>
		/// Filled by the HitFrames delegates that LoadArena installs on both fighters. The list is
		/// shared, and Blow.index tells the two attackers apart.
		/// </summary>
		readonly List<Blow> blows = new List<Blow>();

		public void Dispose()
		{
			f.Dispose();
		}

		/// <summary>
		/// The child takes its parent's layer. This matters for the HUD camera below, whose culling
		/// and event masks cover only the layer of the object it sits on.
		/// </summary>
		static GameObject Child(GameObject parent, string name)
		{
			var go = new GameObject(name);
			go.layer = parent.layer;
			go.transform.parent = parent.transform;
			return go;
		}

		/// <summary>
		/// Writes a non-public instance field looked up on the object's runtime type. If the name
		/// is not found there, GetField gives null, SetValue then throws NullReferenceException,
		/// and the test fails during setup.
		/// </summary>
		static void Set(object target, string field, object value)
		{
			target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
		}

		// Sounds are art: blank clips where the scene's fields hold them.
		static AudioClip[] Clips(int n)
		{
			// Each element is a separate empty clip. An n of 0 gives an empty array.
			return Enumerable.Range(0, n).Select(i => new AudioClip()).ToArray();
		}

		// A blow an attacker's hit frame delivered: the damage the fight's logic computed, and the defender's hp around it.
		sealed class Blow
		{
			/// <summary>
			/// index is the attacker's model index, which the tests compare with 0 for the player
			/// and 1 for the opponent. damage is read from the defender's defense data after the
			/// hit.
			/// </summary>
			public int index, damage, hpBefore, hpAfter;
		}

		// A fighter's animation events as its controller takes them, with each blow its hit frame delivers written down.
		sealed class HitFrames : FighterAnimEventDelegate
		{
			readonly FighterController fighter;
			readonly List<Blow> blows;

			public HitFrames(FighterController fighter, List<Blow> blows)
			{
				this.fighter = fighter;
				this.blows = blows;
			}

			public void OnAttackStartFrame()
			{
				// Forwarded unchanged, so the controller receives the same event sequence it would
				// get without the recorder.
				fighter.OnAttackStartFrame();
			}

			public void OnAttackHitFrame()
			{
				// Captured before forwarding, so the check uses the state the hit frame started
				// in. A hit is forwarded but not recorded when the fighter is not attacking or the
				// attack is a counter-attack.
				bool blow = fighter.isAttacking && !fighter.counterAttack;
				Fighter defender = fighter.opponent.fighterModel;
				// Read before the forward, so hpBefore and hpAfter bracket exactly this one hit.
				int before = defender.hp.current;
				fighter.OnAttackHitFrame();
				if (blow)
					blows.Add(new Blow { index = fighter.fighterModel.index, damage = defender.defenseData.damage, hpBefore = before, hpAfter = defender.hp.current });
			}
		}

		// The Arena scene's objects, as it holds them: the simulation with the attack data asset, its intro paths, fader, referee and
		// effects; the fighters on the fighter controller and movement assets, with their sounds; the cameras; the HUD with its strategy
		// bar, splats and flyers, on its own UI camera.
		static BoxingSimulation Arena()
		{
			// Starts from the scene objects BattleTests builds, then adds the assets, effects,
			// cameras and HUD parts listed above.
			BoxingSimulation sim = BattleTests.ArenaScene();
			sim.attackData = Resources.Load<GladiatorAttackDefenseData>("Arena/GladiatorAttackDefenseData");
			sim.slowMoValue = 0.3f;
			sim.slowMoUpTime = 0.5f;
			sim.celebrationParticles = Child(sim.gameObject, "celebration").AddComponent<ParticleSystem>();
			// Added here so that the tutorial test can fetch it with GetComponent. The other arena
			// tests mark the combat tutorial as completed before loading.
			sim.gameObject.AddComponent<CombatTutorial>();

			sim.referee = new GameObject("Referee").AddComponent<Referee>();
			sim.referee.gameObject.AddComponent<AudioSource>();
			sim.referee.counterClips = Clips(10);
			sim.sceneFader = new GameObject("Fader").AddComponent<SceneFader>();
			sim.sceneFader.gameObject.AddComponent<UIPanel>();
			sim.sceneFader.widget = Child(sim.sceneFader.gameObject, "black").AddComponent<UISprite>();
			sim.sceneFader.curve = new AnimationCurve();
			sim.sceneFader.fadeToClearTime = sim.sceneFader.fadeToBlackTime = 0.5f;

			var effects = new GameObject("Effects").AddComponent<ParticleEffects>();
			// One inactive object with a particle system is repeated five times, so every entry of
			// prefabs is this same blank object.
			var prefab = new GameObject("particles", typeof(ParticleSystem));
			prefab.SetActive(false);
			Set(effects, "prefabs", Enumerable.Repeat(prefab, 5).ToArray());
			Set(effects, "deathPuddle", Child(effects.gameObject, "puddle").AddComponent<ParticleSystem>());

			CameraManager cameras = sim.cameraMng;
			foreach (string shot in new[] { "Intro", "Celebration" })
				Child(cameras.gameObject, shot).AddComponent<FixedCamera>();
			Child(cameras.gameObject, "EndRound").AddComponent<EndRoundCamera>().tweenCurve = new AnimationCurve();
			cameras.koCamera = Child(cameras.gameObject, "Knockout").AddComponent<KnockoutCamera>();
			cameras.strategyCamera.config = ScriptableObject.CreateInstance<HIDCameraConfig>();

			var intro = sim.gameObject.AddComponent<CombatIntro>();
			intro.cameraManager = cameras;
			intro.player = sim.GetFighterController(0);
			intro.opponent = sim.GetFighterController(1);
			// Built back to front so that each path's nextAnimation is the path played after it.
			// The loop ends with next on Intro1, and the chain runs Intro1, Intro2, ClosePlayer,
			// CloseOpponent, then null.
			CameraPathBezierAnimator next = null;
			foreach (string path in new[] { "CloseOpponent", "ClosePlayer", "Intro2", "Intro1" })
			{
				var animator = Child(cameras.gameObject, path).AddComponent<CameraPathBezierAnimator>();
				animator.nextAnimation = next;
				next = animator;
			}
			// The intro's four path fields are read off that chain. Reordering the loop's names
			// therefore changes which path each field receives.
			intro.pathAnimatorIntro1 = next;
			intro.pathAnimatorIntro2 = next.nextAnimation;
			intro.pathAnimatorClosePlayer = intro.pathAnimatorIntro2.nextAnimation;
			intro.pathAnimatorCloseOpponent = intro.pathAnimatorClosePlayer.nextAnimation;

			var fighterAnimator = Resources.Load<RuntimeAnimatorController>("Arena/FighterAnimator");
			var fx = ScriptableObject.CreateInstance<GladiatorFx>();
			var swords = ScriptableObject.CreateInstance<SwordFx>();
			// A single one-clip array serves as every sword sound set.
			swords.woodInpacts = swords.metalInpacts = swords.swingsSmall = swords.swingsNormal = swords.swingsLarge = swords.clash = Clips(1);
			// Both controllers get the same animator controller, movement data, hit areas and
			// audio assets.
			for (int i = 0; i < 2; i++)
			{
				FighterController fighter = sim.GetFighterController(i);
				fighter.animController = fighterAnimator;
				fighter.data = Resources.Load<MovementScriptData>("Arena/MovementScriptData");
				fighter.HitAreas = new[] { HumanBodyBones.Hips, HumanBodyBones.Hips, HumanBodyBones.Hips, HumanBodyBones.Head }
					.Select(bone => new FighterController.HitArea { bone = bone }).ToArray();
				GladiatorAudio audio = fighter.GetComponent<GladiatorAudio>();
				// Both voice fields hold the same blank instance, so whichever one the audio
				// component reads finds clips.
				Set(audio, "maleData", fx);
				Set(audio, "femaleData", fx);
				Set(audio, "swordFx", swords);
			}

			HUDController hud = sim.hud;
			GameObject camera = Child(hud.gameObject, "Camera");
			// Both masks are built from the layer Child copied down from the HUD object. The
			// camera therefore draws, and takes UI events, only on the HUD's layer.
			camera.AddComponent<Camera>().cullingMask = 1 << camera.layer;
			camera.AddComponent<UICamera>().eventReceiverMask = 1 << camera.layer;
			foreach (GameObject stats in hud.statsbar)
				foreach (string stat in CharacterAttributes.stats)
					Child(Child(stats, stat), "white").AddComponent<TweenAlpha>();
			hud.skipBtn.AddComponent<BoxCollider>();
			hud.skipBtn.AddComponent<UISprite>();
			hud.bloodSplats = Child(hud.gameObject, "splats").AddComponent<UIPanel>();
			hud.bloodSplats.gameObject.AddComponent<TweenAlpha>();
			// Walks the flyers already under flyersGroup and gives each one its two labels.
			foreach (Transform flyer in hud.flyersGroup.transform)
			{
				Child(flyer.gameObject, "txt_event").AddComponent<UILabel>();
				Child(flyer.gameObject, "txt_detail").AddComponent<UILabel>();
			}
			// Find returns null if the base scene has no flyer named knockdown, and the
			// .gameObject access would then throw.
			var countdown = hud.flyersGroup.transform.Find("knockdown").gameObject.AddComponent<HUDCountdown>();
			countdown._sim = sim;
			countdown.timer = Child(countdown.gameObject, "txt_count").AddComponent<UILabel>();
			var bar = hud.strategyBar.AddComponent<HUDStrategyBar>();
			bar.sim = sim;
			bar.tutAtt = Child(hud.strategyBar, "tut_attack").transform;
			bar.tutDef = Child(hud.strategyBar, "tut_defense").transform;
			// Both tutorial arrows start hidden. The tutorial test treats the defence arrow
			// becoming active as the end of the attack step.
			bar.tutAtt.gameObject.SetActive(false);
			bar.tutDef.gameObject.SetActive(false);
			var atlas = new UIAtlas();
			// Each name is both the HUDStrategyBar public field the button is stored in and the
			// child name that Press looks up, so renaming one breaks both.
			foreach (string button in new[] { "attack", "superAttack", "defense", "superDefense" })
			{
				GameObject go = Child(hud.strategyBar, button);
				go.AddComponent<BoxCollider>();
				var strategy = go.AddComponent<HUDStrategyButton>();
				strategy.targetBG = Child(go, "bg").AddComponent<UISprite>();
				// All four backgrounds share one atlas instance.
				strategy.targetBG.atlas = atlas;
				strategy.energy = Child(go, "energy").AddComponent<HUDStrategyEnergy>();
				// GetField with only a name finds public fields. A name with no matching public
				// field gives null, and SetValue would then throw.
				typeof(HUDStrategyBar).GetField(button).SetValue(bar, strategy);
			}
			return sim;
		}

		// The menu scene as far as the return from the arena reaches: the main menu with its fight tab, and the fight screen with
		// its match result view.
		static GameObject MenuScene()
		{
			GameObject root = GymScene.Go("UIRoot", null);
			root.tag = "UI_Root";
			new GameObject("JukeBox", typeof(AudioSource)).AddComponent<JukeBox>();
			GameObject menu = GymScene.Go("MainMenu", root, false);
			MainMenu main = menu.AddComponent<MainMenu>();
			main.menubar = GymScene.Go("Menubar", root).AddComponent<Menubar>();
			main.menubar.enabled = false;
			main.menubar.menu1 = GymScene.Go("menu1", main.menubar.gameObject);
			GameObject tab = GymScene.Go("tab_fight", main.menubar.menu1);
			GymScene.Button(tab, "btn").AddComponent<UIImageButtonEx>().target = GymScene.Go("bg", tab).AddComponent<UISprite>();
			GameObject screen = GymScene.Go("TournamentChallenges", root);
			var fight = screen.AddComponent<TournamentChallengesController>();
			fight.tournamentListView = GymScene.Go("TournamentList", screen, false);
			fight.matchResultsView = CareerTests.MatchResultsView(screen.transform);
			main.challengeController = screen;
			// Activated last, after its menubar and challenge screen fields are set.
			menu.SetActive(true);
			// The first test waits for this view to become active.
			return fight.matchResultsView;
		}

		// The match list's fight button on the challenge's next match: the match started on the server (a tutorial match is already),
		// then the loader, to the Arena scene with its fighters loaded; the game manager's machine holds the state the load enters.
		BoxingSimulation LoadArena(Challenge challenge)
		{
			SingletonMonobehavior<GladiatorLoader>.CreateInstance();
			// Registered as an empty state so the machine has an entry under that ID. The first
			// test asserts that the machine passed through it.
			GameManager.Instance.FSM.AddState("Simulation", FSMState.Empty);
			// In either case, the wait below holds the test until the challenge's CurrentBattle is
			// set.
			if (challenge.CurrentBattle == null)
				ChallengeManager.Instance.StartMatch(challenge, false);
			Assert.True(f.RunUntil(() => challenge.CurrentBattle != null), "the match did not start");
			new GameObject("MatchLoader").AddComponent<MatchLoader>().StartChallengeMatch(challenge);
			Assert.True(f.RunUntil(() => SceneManager.GetActiveScene().name == "Arena"), "the arena did not load");
			// Built only once the active scene is Arena and before the wait for Battle.
			BoxingSimulation sim = Arena();
			Assert.True(f.RunUntil(() => sim.Battle != null), "the fighters were not loaded");
			// Each fighter's FighterAnimEvents gets a HitFrames bound to its own controller. Blows
			// landed before this point are not recorded.
			for (int i = 0; i < 2; i++)
			{
				FighterController fighter = sim.GetFighterController(i);
				fighter.target.GetComponent<FighterAnimEvents>().eventDelegate = new HitFrames(fighter, blows);
			}
			return sim;
		}

		// Holds the HUD's buttons down as a player does, frame after frame, while they are shown.
		static void Press(BoxingSimulation sim, params string[] buttons)
		{
			// Returns at once when sim compares equal to null. This lets the match loops keep
			// calling it on every frame until the menu scene is active.
			if (sim == null)
				return;
			foreach (string button in buttons)
			{
				// Looks up by child name, so each name must be one that Arena created under the
				// strategy bar. An unknown name gives null, and .gameObject then throws.
				GameObject go = sim.hud.strategyBar.transform.Find(button).gameObject;
				// Hidden buttons are skipped. Pressing attack and defence on every frame therefore
				// presses only the buttons the HUD currently shows.
				if (go.activeInHierarchy)
					UICamera.Press(go, true);
			}
		}

		[Fact]
		public void Arena_AMatchFoughtWithTheStrategyButtonsLandsComputedBlows_EndsItsRoundsWithScores_AndTheResultScreenShowsTheWinner()
		{
			Character boxer = GymScene.Start(f);
			PlayerData.Instance.Tutorial.CombatTutorialCompleted = true;
			Challenge challenge = f.StartChallenge(boxer);
			BoxingSimulation sim = LoadArena(challenge);
			Fighter player = sim.Logic.GetFighter(0), opponent = sim.Logic.GetFighter(1);
			// Collects every state ID seen on any frame, checked afterwards for Simulation.
			var states = new HashSet<string>();
			var scores = new string[2];
			var rounds = new int[2];
			// On each frame this records the state, presses the buttons and copies both HUD
			// scores, stopping once the MainMenu scene is active. The assertions use the last
			// values copied while sim was still non-null.
			Assert.True(f.RunUntil(() =>
			{
				states.Add(GameManager.Instance.FSM.CurrentStateID);
				Press(sim, "attack", "defense");
				for (int i = 0; sim != null && i < 2; i++)
				{
					HUDScore score = sim.hud.scoreInfo[i].GetComponent<HUDScore>();
					scores[i] = score.score.text;
					// A round counts as won on the HUD when its sprite name equals the score's
					// checkOnName. For example, two checked marks out of three give 2.
					rounds[i] = score.rounds.Count(r => r.GetComponent<UISprite>().spriteName == score.checkOnName);
				}
				return SceneManager.GetActiveScene().name == "MainMenu";
			}), "the match did not end");

			Assert.Contains("Simulation", states);
			// Each fighter must have landed at least one damaging blow, and every recorded blow
			// must have lowered hp by exactly its damage, floored at zero.
			Assert.Contains(blows, b => b.index == 0 && b.damage > 0);
			Assert.Contains(blows, b => b.index == 1 && b.damage > 0);
			Assert.All(blows, b => Assert.Equal(Math.Max(0, b.hpBefore - b.damage), b.hpAfter));
			ChallengeMatchResults results = challenge.CurrentResults;
			// The match either ended in a knockout or ran the logic's full number of rounds.
			Assert.True(results.ko || results.roundResults.Count == sim.Logic.consts.NUM_ROUNDS);
			Assert.True(player.score > 0);
			// The HUD's score texts and round marks, as last copied, must match the logic's
			// fighters.
			Assert.Equal(new[] { player.score.ToString(), opponent.score.ToString() }, scores);
			Assert.Equal(new[] { player.numRoundWon, opponent.numRoundWon }, rounds);
			// The player's rounds won must equal the number of round results whose winner is 0.
			Assert.Equal(results.roundResults.Count(r => r.winner == 0), player.numRoundWon);
			Assert.InRange(results.winner, 0, 1);

			// Built only after the loop has seen the MainMenu scene active.
			GameObject view = MenuScene();
			Assert.True(f.RunUntil(() => view.activeInHierarchy && GameManager.Instance.FSM.CurrentStateID == "MainMenu"), "the match result was not shown");
			var shown = view.GetComponent<ChallengeMatchResultsController>();
			// Only the winner's banner is active, and the rounds object shows one active entry per
			// round result.
			Assert.Equal(results.winner == 0, shown.playerWin.activeSelf);
			Assert.Equal(results.winner == 1, shown.opponentWin.activeSelf);
			Assert.Equal(results.roundResults.Count, shown.rounds.transform.Cast<Transform>().Count(r => r.gameObject.activeSelf));
		}

		[Fact]
		public void Arena_AKnockoutWhoseAnimationALongFrameCarriesPastBothItsParticleAndDeathTimes_StillEndsTheMatch()
		{
			Character boxer = GymScene.Start(f);
			PlayerData.Instance.Tutorial.CombatTutorialCompleted = true;
			Challenge challenge = f.StartChallenge(boxer);
			BoxingSimulation sim = LoadArena(challenge);
			// The opponent is left on 1 hp, so any damaging blow to it can end the match.
			sim.Logic.GetFighter(1).hp.current = 1;
			Animator knockedOut = sim.GetFighterController(1).target.GetComponent<Animator>();
			// Saved so that every frame outside the window below returns to the normal step.
			float frame = PlayerLoop.FrameTime;
			Assert.True(f.RunUntil(() =>
			{
				Press(sim, "attack");
				// One long frame carries the KO animation past both its particle and death times.
				AnimatorStateInfo state = knockedOut.GetCurrentAnimatorStateInfo(0);
				// Inside the last 3% of the KO state, for example at a normalizedTime of 0.98, the
				// next frame lasts 0.5 seconds. Past 1, or outside that state, the saved step is
				// used again.
				PlayerLoop.FrameTime = state.IsName("KO") && state.normalizedTime > 0.97f && state.normalizedTime < 1f ? 0.5f : frame;
				return SceneManager.GetActiveScene().name == "MainMenu";
			}), "the match did not end");
			Assert.True(challenge.CurrentResults.ko);
		}

		[Fact]
		public void CombatTutorial_CountsTheAttacksThenTheDefencesPressed_ThenUnlocksSkipAndTheRoundClock()
		{
			Character boxer = GymScene.Start(f);
			TutorialStatus tutorial = PlayerData.Instance.Tutorial;
			// Puts the main tutorial at the arrow-fight step with the combat tutorial not yet
			// completed, which the next assertion checks.
			tutorial.mainTutorial.SetStep((int)TutorialPhase.Step13_ArrowFight);
			Assert.True(tutorial.mainTutorial.IsRunning && !tutorial.CombatTutorialCompleted);
			ChallengeManager.Instance.StartTutorialChallenge();
			Challenge challenge = null;
			// Waits until the running challenge exists and its battle has started, so LoadArena
			// does not call StartMatch.
			Assert.True(f.RunUntil(() => (challenge = ChallengeManager.Instance.GetRunningChallenge(boxer)) != null && challenge.CurrentBattle != null), "no tutorial match");

			BoxingSimulation sim = LoadArena(challenge);
			HUDStrategyBar bar = sim.hud.GetStrategyBar();
			CombatTutorial combat = sim.GetComponent<CombatTutorial>();
			// A value of -1 means not yet taken. It is set once, on the first frame the defence
			// arrow shows, to the number of player blows recorded so far.
			int attacksTaught = -1;
			Assert.True(f.RunUntil(() =>
			{
				Press(sim, "attack", "defense");
				if (attacksTaught < 0 && bar.tutDef.gameObject.activeSelf)
					attacksTaught = blows.Count(b => b.index == 0);
				// Finishes when the tutorial component has disabled itself and the round clock has
				// passed one second.
				return combat.enabled == false && sim.Logic.roundTime > 1f;
			}), "the tutorial did not let the player go on");

			Assert.True(tutorial.mainTutorial.IsPhase(TutorialPhase.Step14_StartMatch));
			// The number of player blows when the defence step began must equal the number of
			// attacks the tutorial asks for.
			Assert.Equal(combat.attacksToLearn, attacksTaught);
			// Once the tutorial is over, neither arrow may remain shown, and the skip button's
			// collider must be enabled.
			Assert.False(bar.tutAtt.gameObject.activeSelf || bar.tutDef.gameObject.activeSelf);
			Assert.True(sim.hud.skipBtn.GetComponent<Collider>().enabled);
		}

		[Fact]
		public void BoxerStage_ShowsTheBoxerOnItsModelWithItsOutfit_ThenAnotherInItsPlace()
		{
			Character first = GymScene.Start(f);
			Character second = f.Hire("MIDDLE");
			var stage = new GameObject("Stage").AddComponent<Character3DSelection>();
			stage.rootTransform = Child(stage.gameObject, "boxer").transform;
			Child(stage.gameObject, "Light").AddComponent<Light>();
			Child(stage.gameObject, "CameraLarge").AddComponent<Camera>();
			PlayerLoop.Frame();
			stage.InitRenderStage("CameraLarge");

			// The second boxer replaces the first. After each change, the root must hold exactly
			// one child: the avatar named after that boxer's model.
			foreach (Character boxer in new[] { first, second })
			{
				stage.ChangeCharacter(boxer);
				GladiatorAvatar avatar = null;
				Assert.True(f.RunUntil(() => (avatar = stage.rootTransform.GetComponentInChildren<GladiatorAvatar>()) != null && avatar.name == boxer.Model),
					"the boxer was not shown");
				Assert.Equal(1, stage.rootTransform.childCount);
				// Every slot from FIRST up to but not including NUMCLASSES must have its item
				// object directly under the avatar, with a name ending in that slot's item model.
				for (EquipmentClass slot = EquipmentClass.FIRST; slot < EquipmentClass.NUMCLASSES; slot++)
				{
					GameObject item = avatar.GetItem(slot);
					Assert.EndsWith(boxer.visualItems.GetByItemClass(slot).item.model, item.name);
					Assert.Same(avatar.transform, item.transform.parent);
				}
			}
		}

		[Fact]
		public void BoxerModels_EveryModelTheServersTemplatesNameLoadsAsAGladiator()
		{
			SingletonMonobehavior<GladiatorLoader>.CreateInstance();
			GladiatorLoader loader = SingletonMonobehavior<GladiatorLoader>.Instance;
			// The loader is given a recycle bin before any load is requested.
			loader.SetGladiatorBin(new RecycleBin<GameObject>(10, "Gladiators"));
			GameServer.Table templates = f.Server.Data.Templates;
			// Not empty, so the loop below checks at least one model.
			Assert.NotEmpty(templates.Rows);
			// Loads each template row's model column in turn and waits for each request before
			// starting the next. A model named by several rows is loaded once per row.
			foreach (string model in templates.Rows.Select(t => templates.Get(t, "model")))
			{
				LoadAssetRequest request = loader.LoadGladiatorAsync(model);
				Assert.True(f.RunUntil(() => request.isDone), model + " did not load");
				// The loaded asset must carry a GladiatorAvatar, with the model's name in the
				// failure message.
				Assert.True(request.asset.GetComponent<GladiatorAvatar>() != null, model + " has no gladiator prefab");
			}
		}
	}
}
