using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using UiKit = Game.Tests.SocialTests.Ui;

namespace Game.Tests
{
	// Presentation scripts and the developers' debug tools: one short check of what each one shows or moves.
	public class PresentationTests : IDisposable
	{
		readonly ServerFixture f = new ServerFixture();

		public void Dispose()
		{
			f.Dispose();
		}

		// Toasts: one queued by its title and message keys shows their texts.
		[Fact]
		public void Toast_ShowsTheTextsOfTheKeysItIsGiven()
		{
			GameObject go = new GameObject("UIToast");
			var toast = go.AddComponent<UIToast>();
			toast.anchor = go.transform;
			toast.toastView = UiKit.Child(go, "view");
			toast.toastView.AddComponent<UIPanel>();
			toast.toastView.AddComponent<BoxCollider>();
			UILabel title = UiKit.Label(toast.toastView, "txt_title"), message = UiKit.Label(toast.toastView, "txt_message");

			toast.EnqueueMessage("TXT_betting_results", "TXT_bet_won", "missions");

			Assert.Equal(TextManager.GetText("TXT_betting_results"), title.text);
			Assert.Equal(TextManager.GetText("TXT_bet_won"), message.text);
		}

		// Arena cameras: the scene fader clears from black on entering, then switches its panel off; leaving
		// fades back to black and keeps the cover.
		[Fact]
		public void SceneFader_ClearsOnEnter_CoversOnExit()
		{
			GameObject go = new GameObject("Fader");
			go.SetActive(false);
			var panel = go.AddComponent<UIPanel>();
			var fader = go.AddComponent<SceneFader>();
			fader.widget = UiKit.Child(go, "black").AddComponent<UISprite>();
			fader.curve = new AnimationCurve();
			fader.fadeToClearTime = 0.5f;
			fader.fadeToBlackTime = 0.5f;
			go.SetActive(true);

			PlayerLoop.Frame();
			Assert.True(fader.IsFading);
			Assert.True(PlayerLoop.RunUntil(() => !fader.IsFading, 60));
			Assert.True(fader.widget.alpha <= 0.05f);
			Assert.False(panel.enabled);

			fader.ExitScene();
			Assert.True(PlayerLoop.RunUntil(() => !fader.IsFading, 60));
			Assert.True(fader.widget.alpha >= 0.95f);
			Assert.True(panel.enabled);
		}

		// Fighter animation and hits: a punch on the boxing bag sets the hit reaction's side and break flag on
		// its animator and plays the hit particles at that attack's offset.
		[Fact]
		public void BoxingBag_HitSetsTheReactionAndPlaysParticlesAtTheAttack()
		{
			GameObject go = new GameObject("Bag");
			var bag = go.AddComponent<BoxingBag>();
			Animator animator = UiKit.Child(go, "model").AddComponent<Animator>();
			bag.hitParticles = UiKit.Child(go, "hit").AddComponent<ParticleSystem>();
			bag.hitOffsets = Enumerable.Range(0, 10).Select(i => new Vector3(i, 0f, 0f)).ToArray();
			PlayerLoop.Frame();

			bag.SetConfiguration(true);
			bag.OnHit(AttackID.SWORD_SWING_HIGH_RIGHT);

			Assert.Equal(1, animator.GetInteger("direction"));
			Assert.True(animator.GetBool("breaking"));
			Assert.True(animator.GetBool("hit"));
			Assert.True(bag.hitParticles.isPlaying);
			Assert.Equal(new Vector3((int)AttackID.SWORD_SWING_HIGH_RIGHT, 0f, 0f), bag.hitParticles.transform.localPosition);
		}

		// Visual effects: a gain flies from where it was won to the cash panel's coin counter; when it lands the
		// panel pops the amount.
		[Fact]
		public void GainAnimation_CoinsFlyToTheCashPanel_WhichPopsTheAmount()
		{
			f.SignIn();
			f.Sync();
			UiKit.Manager();
			CashPanel cash = UiKit.Wallet();
			cash.spawner.popupPrefab = new GameObject("Popup");
			UiKit.Label(cash.spawner.popupPrefab, "txt");
			GameObject gain = UiKit.Child(UiKit.Root, "gain");
			UiKit.Child(gain, "img_ico_coins").transform.localPosition = new Vector3(-200f, -300f, 0f);
			PlayerLoop.Frame();

			GameActivities.PlayGainAnimation(100, 0, gain.transform);
			Assert.True(BonusAnimations.Instance.HasActiveAnimations);
			Assert.True(PlayerLoop.RunUntil(() => !BonusAnimations.Instance.HasActiveAnimations, 300));

			UILabel popup = cash.spawner.GetComponentsInChildren<UILabel>().Single();
			Assert.Equal(UITools.FormatRelValue(100), popup.text);
		}

		// Sound: the music fades out and stops before a match; a won jingle ducks the music, which comes back
		// to full once the jingle is over.
		[Fact]
		public void JukeBox_MusicFadesOut_JingleDucksAndRestoresIt()
		{
			GameObject go = new GameObject("JukeBox");
			AudioSource music = go.AddComponent<AudioSource>();
			music.clip = new AudioClip { length = 100f };
			music.loop = true;
			var jukebox = go.AddComponent<JukeBox>();
			jukebox.musicFadeoutSec = 0.5f;
			jukebox.jingleWin = new AudioClip { length = 0.5f };
			PlayerLoop.Frame();
			Assert.True(music.isPlaying);

			jukebox.FadeOutMusic(true);
			Assert.True(PlayerLoop.RunUntil(() => !music.isPlaying, 60));
			Assert.Equal(0f, music.volume);

			music.Play();
			music.volume = 1f;
			jukebox.PlayJingle(true);
			PlayerLoop.Frame();
			Assert.Equal(0.1f, music.volume);
			Assert.True(PlayerLoop.RunUntil(() => music.volume == 1f, 120));
			Assert.True(music.isPlaying);
		}

		// Fight HUD: a boxer's score shows its points, and the round markers light for the rounds won.
		[Fact]
		public void HudScore_ShowsPointsAndLightsTheRoundsWon()
		{
			GameObject go = new GameObject("Score");
			var score = go.AddComponent<HUDScore>();
			score.score = UiKit.Label(go, "txt_score");
			score.rounds = new[] { 0, 1, 2 }.Select(i => UiKit.Child(go, "round" + i)).ToArray();
			foreach (GameObject round in score.rounds)
				round.AddComponent<UISprite>();

			score.Reset();
			score.UpdateScore(12);
			score.UpdateRounds(2);

			Assert.Equal("12", score.score.text);
			Assert.Equal(new[] { "checkOn", "checkOn", "checkOff" }, score.rounds.Select(r => r.GetComponent<UISprite>().spriteName));
		}

		// 3D boxer display: the stage's camera and light come on for the view and the zoom eases the boxer's
		// turn, height and the camera size to the wanted values; closing switches them off. (The boxer models are
		// art and are not written.)
		[Fact]
		public void BoxerStage_CameraZoomEasesToTheTarget_ResetSwitchesOff()
		{
			GameObject go = new GameObject("Stage");
			var stage = go.AddComponent<Character3DSelection>();
			stage.rootTransform = UiKit.Child(go, "root").transform;
			stage.rotSpeed = stage.posSpeed = stage.fovSpeed = 10f;
			Camera camera = UiKit.Child(go, "CameraLarge").AddComponent<Camera>();
			camera.enabled = false;
			Light light = UiKit.Child(go, "Light").AddComponent<Light>();
			PlayerLoop.Frame();

			stage.InitRenderStage("CameraLarge", true);
			Assert.Same(camera, stage.currentCamera);
			Assert.True(camera.enabled && light.enabled);
			stage.Zoom(40f, 1.5f, 3f, true);
			Assert.True(PlayerLoop.RunUntil(() => camera.orthographicSize == 3f, 200));
			Assert.Equal(40f, stage.rootTransform.localEulerAngles.y, 3);
			Assert.Equal(1.5f, stage.rootTransform.localPosition.y, 3);

			stage.ResetRenderStage();
			Assert.False(camera.enabled || light.enabled);
		}

		// Layout helpers: a label and its value side by side, the value placed after the label's printed width
		// and the spacing, and moved again when the label changes.
		[Fact]
		public void RelativeLayout_PlacesTheValueAfterTheLabel()
		{
			GameObject go = new GameObject("Row");
			go.SetActive(false);
			var layout = go.AddComponent<RelativeLayout>();
			UILabel name = UiKit.Label(go, "txt_gym");
			UILabel value = UiKit.Label(go, "txt_gym_name");
			foreach (UILabel label in new[] { name, value })
			{
				label.transform.localScale = new Vector3(20f, 20f, 1f);
				label.pivot = UIWidget.Pivot.Left;
			}
			name.text = "Gym:";
			layout.widgets = new UIWidget[] { name, value };
			layout.spacing = 10f;
			go.SetActive(true);
			PlayerLoop.Frame();
			float width = name.relativeSize.x * 20f;
			Assert.Equal(width + 10f, value.transform.localPosition.x, 3);

			name.text = "Gym name:";
			layout.DoLayout();
			Assert.Equal(name.relativeSize.x * 20f + 10f, value.transform.localPosition.x, 3);
			Assert.True(value.transform.localPosition.x > width + 10f);
		}

		// Badges: the gym tab's badge counts a trophy not yet seen, besides missions to redeem; the trophy's count
		// goes once it has been shown, at the next mission event; the active tab hides its own badge.
		[Fact]
		public void GymBadge_CountsTheNewTrophy_ClearsWhenShown()
		{
			f.SignIn();
			f.Sync();
			int missions = MissionManager.Instance.GetNumMissionToRedeem() > 0 ? 1 : 0;
			GameEventsTrigger.NewTrophy = GameDatabase.Instance.TournamentCategories[0].id;
			GameObject go = new GameObject("note");
			var badge = go.AddComponent<GymNotification>();
			UiKit.Child(go, "bubble").AddComponent<UISprite>();
			UILabel count = UiKit.Label(go, "txt_count");
			PlayerLoop.Frame();
			Assert.True(count.gameObject.activeSelf);
			Assert.Equal((missions + 1).ToString(), count.text);

			badge.Toggle(false);
			Assert.False(count.gameObject.activeSelf);
			badge.Toggle(true);
			Assert.True(count.gameObject.activeSelf);

			GameEventsTrigger.NewTrophy = null;
			Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.MISSION_REWARD);
			Assert.Equal(missions > 0, count.gameObject.activeSelf);
		}

		// Receives the loading screen's end.
		public class LoadingReceiver : MonoBehaviour
		{
			public bool completed;
			void OnChallengeLoadingCompleted() { completed = true; }
		}

		// Loading screens: the tournament's loading screen slides in a row for each opponent of the challenges
		// (match number, name and alias, gym), holding the spinner, then tells its parent to go on.
		[Fact]
		public void ChallengeLoading_ShowsEachOpponentThenContinues()
		{
			f.SignIn();
			f.Sync();
			f.Hire();
			UiKit.Manager();
			new GameObject("GameManager").AddComponent<UiKit.GameManagerObject>();
			GameObject parent = UiKit.Child(UiKit.Root, "Tournament");
			var receiver = parent.AddComponent<LoadingReceiver>();
			parent.AddComponent<UIPanel>().clipRange = new Vector4(0f, 0f, 800f, 2000f);
			GameObject go = UiKit.Child(parent, "ChallengeLoading");
			go.SetActive(false);
			var title = go.AddComponent<ChallengePageTitle>();
			title.pageTitle = UiKit.Label(go, "title").gameObject;
			title.pageTitle2 = UiKit.Label(go, "title2").gameObject;
			var loading = go.AddComponent<ChallengeLoading>();
			loading.rightAnchor = UiKit.Child(go, "anchor");
			loading.afterLastMatch = 0.2f;
			loading.tweenTime = 0.05f;
			loading.matches = UiKit.Child(go, "matches").transform;
			loading.matches.gameObject.AddComponent<UIGrid>().cellHeight = 100f;
			var rows = new List<Transform>();
			for (int i = 0; i < 30; i++)
			{
				GameObject row = UiKit.Child(loading.matches.gameObject, "row" + i);
				row.AddComponent<ChallengeLoadingRow>();
				row.AddComponent<TextRelativeLayout>();
				UiKit.Labels(row, "txt_match", "txt_name", "txt_gym", "txt_gym_name");
				UiKit.Child(row, "tex_head").AddComponent<SnapTexture>();
				UiKit.Child(row, "level").AddComponent<LevelBar>().value = UiKit.Label(row, "level/txt_value");
				rows.Add(row.transform);
			}

			// The fight tab asks for the boxer's running challenge before the tournament screen opens this one.
			Assert.False(ChallengeManager.Instance.HasRunningChallenge(CharacterManager.CurrentCharacter()));
			UIManager.ShowView(go, UIManager.OpenMode.View);
			Assert.True(f.RunUntil(() => receiver.completed));

			Character boxer = CharacterManager.CurrentCharacter();
			List<Character> opponents = ChallengeManager.Instance.GetChallengesArray(boxer)
				.SelectMany(c => Enumerable.Range(0, c.NumMatches).Select(m => c.GetMatch(m))).ToList();
			Assert.NotEmpty(opponents);
			for (int i = 0; i < opponents.Count; i++)
			{
				Assert.Equal(opponents[i].Name + " \"" + opponents[i].Alias + "\"", UiKit.Text(rows[i].gameObject, "txt_name"));
				Assert.False(string.IsNullOrEmpty(UiKit.Text(rows[i].gameObject, "txt_gym_name")));
			}
			Assert.Equal(TextManager.GetFormattedText("TXT_match_num", 1), UiKit.Text(rows[0].gameObject, "txt_match"));
			Assert.False(UIManager.Instance.uiSpinner.activeSelf);
		}

		// Minigame score counters: the debug panel shows the hits by rank, misses, points, total and the mean.
		[Fact]
		public void MinigameDebug_ShowsTheScoreCounters()
		{
			GameObject go = new GameObject("MinigameDebug");
			var debug = go.AddComponent<MinigameDebug>();
			UiKit.Labels(go, "perfect", "good", "normal", "poor", "miss", "points", "totals", "mean");
			var score = new MiniGameScore();
			score.AddPoints(QTERank.Perfect);
			score.AddPoints(QTERank.Good);
			score.AddPoints(QTERank.Null);

			debug.OnStatsUpdate(score);

			Func<string, string> text = name => UiKit.Text(go, name);
			Assert.Equal(new[] { "1", "1", "0", "0", "1", "3" }, new[] { "perfect", "good", "normal", "poor", "miss", "totals" }.Select(text));
			Assert.Equal(score.Points.ToString(), text("points"));
			Assert.Equal((score.Points * 0.01f / 3f).ToString("F2"), text("mean"));
		}

		// Fighter AI readouts: pressing the debug HUD shows and hides its panel.
		[Fact]
		public void HudDebugAI_PressTogglesThePanel()
		{
			GameObject go = new GameObject("HUD_DebugAI");
			go.AddComponent<BoxCollider>();
			go.AddComponent<HUD_DebugAI>().fighter = new GameObject("Fighter").AddComponent<FighterController>();
			GameObject panel = UiKit.Child(go, "panel");
			PlayerLoop.Frame();

			Assert.True(UICamera.Press(go, true));
			Assert.False(panel.activeSelf);
			UICamera.Press(go, false);
			Assert.True(UICamera.Press(go, true));
			Assert.True(panel.activeSelf);
		}

		// Test switches: the cash panel's test animation counts its coin counter from the start to the end value
		// and overwrites the wallet with it.
		[Fact]
		public void CashPanelTestSwitch_AnimatesTheCounterAndOverwritesTheWallet()
		{
			f.SignIn();
			f.Sync();
			UiKit.Manager();
			CashPanel cash = UiKit.Wallet();
			PlayerLoop.Frame();
			cash.testStartCoins = 100;
			cash.testEndCoins = 400;
			cash.testAnim = true;

			PlayerLoop.Frame();
			Assert.Equal(400, PlayerData.Instance.Credits.Coins);
			Assert.Equal(0, PlayerData.Instance.Credits.Gems);
			Assert.True(PlayerLoop.RunUntil(() => cash.coinsFx.label.text == "400", 120));
			Assert.False(cash.testAnim);
		}
	}
}
