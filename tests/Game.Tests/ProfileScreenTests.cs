using System;
using System.Collections.Generic;
using System.Linq;
using BC_Json;
using UnityEngine;
using Xunit;
using UiKit = Game.Tests.SocialTests.Ui;

namespace Game.Tests
{
	// The player's own screens: the gym overview, a boxer's details, naming the gym and the tutorials that walk
	// through them, trophies, the platform leaderboard button, the rating prompt and the local reminders.
	public class ProfileScreenTests : IDisposable
	{
		readonly ServerFixture f = new ServerFixture();

		public void Dispose()
		{
			f.Dispose();
		}

		static void FinishMainTutorial()
		{
			PlayerData.Instance.Tutorial.mainTutorial.Completed();
		}

		// The tutorial's scene object: the tutor popup and the help page (tapped to close, on the top layer the input
		// lock leaves clickable) and its arrows.
		static Tutorial TutorialObject()
		{
			var tutorial = new GameObject("Tutorial").AddComponent<Tutorial>();
			tutorial.tutorPanel = UiKit.Button(UIManager.Instance.Top_UI, "TutorPanel");
			tutorial.helpPanel = UiKit.Button(UIManager.Instance.Top_UI, "HelpPanel");
			tutorial.arrows = UiKit.Child(UiKit.Root, "Arrows").transform;
			foreach (GameObject panel in new[] { tutorial.tutorPanel, tutorial.helpPanel })
			{
				UiKit.Label(panel, "txt");
				panel.SetActive(false);
			}
			foreach (string arrow in new[] { "MarketArrow", "SmallLeftArrow" })
				UiKit.Child(tutorial.arrows.gameObject, arrow).SetActive(false);
			return tutorial;
		}

		static string Shown(Tutorial tutorial)
		{
			return tutorial.tutorPanel.activeSelf ? tutorial.tutorPanel.GetComponentInChildren<UILabel>().text : null;
		}

		// The gym tab's screen: global stats, a belt panel per weight class, the gym panel with its power and the
		// LoginFB panel, and the side buttons.
		static global::Gym GymScreen()
		{
			GameObject go = UiKit.Child(UiKit.Root, "Gym");
			go.SetActive(false);
			var gym = go.AddComponent<global::Gym>();
			gym.global = UiKit.Child(go, "global").transform;
			UiKit.Labels(gym.global.gameObject, "Missions/txt_value", "Bettings/txt_value", "TotalBelts/txt_value", "MatchesWon/txt_value",
				"MatchesLost/txt_value", "WonByKO/txt_value", "LostByKO/txt_value", "TotalRounds/txt_value");
			gym.flyStats = BeltStats(go, "fly");
			gym.lightStats = BeltStats(go, "light");
			gym.heavyStats = BeltStats(go, "heavy");
			gym.gymPanel = UiKit.Child(go, "gymPanel");
			UiKit.Label(gym.gymPanel, "GymPower/txt_value");
			UiKit.Child(gym.gymPanel, "LoginFB");
			gym.buttons = UiKit.Child(go, "buttons").transform;
			UiKit.Button(gym.buttons.gameObject, "ibtn_missions");
			return gym;
		}

		static Transform BeltStats(GameObject gym, string name)
		{
			GameObject go = UiKit.Child(gym, name);
			UiKit.Labels(go, "txt_total", "belts_counters/bronze", "belts_counters/silver", "belts_counters/gold");
			return go.transform;
		}

		// The main menu's object and its tab bar (the bar's buttons hidden, as in the first access) with the gym tab.
		// The menu's own start-of-session flow is not part of these jobs: its component stays disabled.
		static MainMenu MainMenuWithGymTab(global::Gym gym)
		{
			var menu = new GameObject("MainMenu").AddComponent<MainMenu>();
			menu.enabled = false;
			GameObject bar = UiKit.Child(UiKit.Root, "Menubar");
			var menubar = bar.AddComponent<Menubar>();
			menubar.menu1 = UiKit.Child(bar, "menu");
			menubar.menu1.SetActive(false);
			menubar.deco = UiKit.Child(bar, "deco");
			Tab<ButtonActiveCondtion>(menubar.menu1, "tab_gym").GetComponent<ActivateScreen>().screen = gym.gameObject;
			Tab<FeatureLockCondition>(menubar.menu1, "tab_market").feature = GameFeature.MARKET;
			Tab<FeatureLockCondition>(menubar.menu1, "tab_betting").feature = GameFeature.BETTING;
			menu.menubar = menubar;
			return menu;
		}

		// A tab of the bar: its button, the screen it opens and the condition that enables it.
		static T Tab<T>(GameObject menu, string name) where T : ButtonActiveCondtion
		{
			GameObject tab = UiKit.Child(menu, name);
			tab.AddComponent<ActivateScreen>();
			UiKit.ImageButton(tab, "ibtn");
			T condition = tab.AddComponent<T>();
			condition.button = tab;
			var locked = condition as FeatureLockCondition;
			if (locked != null)
				locked.imgLock = UiKit.Child(tab, "img_lock").AddComponent<UISprite>();
			return condition;
		}

		// The first-access panel: the naming dialog with its input (a label 20 units a character, 200 wide), error
		// label and confirm button.
		static ChangeUsername FirstAccess()
		{
			GameObject go = UiKit.Child(UiKit.Root, "FirstAccess");
			go.SetActive(false);
			var change = go.AddComponent<ChangeUsername>();
			GameObject dialog = UiKit.Child(go, "Dialog");
			dialog.SetActive(false);
			change.btnConfirm = UiKit.ImageButton(dialog, "ibtn_confirm");
			change.txtError = UiKit.Label(dialog, "txt_error");
			GameObject input = UiKit.Button(dialog, "input");
			UILabel label = UiKit.Label(input, "Label");
			label.font = new UIFont();
			label.lineWidth = 200;
			label.transform.localScale = new Vector3(20f, 20f, 1f);
			change.inputField = input.AddComponent<UIInput>();
			return change;
		}

		static GameObject Dialog(ChangeUsername change)
		{
			return change.transform.FindChild("Dialog").gameObject;
		}

		static void Retype(UIInput input, string text)
		{
			input.text = "";
			Assert.True(UICamera.Type(input.gameObject, text));
		}

		// The first access during the main tutorial: the welcome tutor, then the naming dialog; the name is saved on
		// the server and the tutorial moves on to the gym, whose tutor greets the gym by its new name.
		[Fact]
		public void NameYourGym_TutorThenDialog_NameIsSavedAndTheGymGreetsIt()
		{
			f.SignIn();
			f.Sync();
			UiKit.Manager();
			Tutorial tutorial = TutorialObject();
			global::Gym gym = GymScreen();
			MainMenuWithGymTab(gym);
			ChangeUsername change = FirstAccess();
			PlayerLoop.Frame();

			UIManager.ShowView(change.gameObject, UIManager.OpenMode.Panel);
			Assert.True(f.RunUntil(() => Shown(tutorial) != null));
			PlayerLoop.Frame();
			Assert.Equal(TextManager.GetText("TUTOR_GYM_STEP_1"), Shown(tutorial));
			Assert.True(tutorial.MainTutorial.IsPhase(TutorialPhase.Step1_PopupTutGym1));

			Assert.True(UICamera.Click(tutorial.tutorPanel));
			Assert.True(Dialog(change).activeSelf);
			Assert.Equal(PlayerData.Instance.Player.playerName, change.inputField.text);
			Assert.True(tutorial.MainTutorial.IsPhase(TutorialPhase.Step2_InsertName));
			Retype(change.inputField, "Rocky Gym");
			Assert.True(UICamera.Click(change.btnConfirm.gameObject));

			Assert.True(f.RunUntil(() => gym.gameObject.activeSelf && Shown(tutorial) != null));
			Assert.Equal("Rocky Gym", PlayerData.Instance.Player.playerName);
			Assert.Empty(f.ServerErrors);
			Assert.True(tutorial.MainTutorial.IsPhase(TutorialPhase.Step3_PopupTutGym3));
			Assert.Equal(TextManager.GetFormattedText("TUTOR_GYM_STEP_3", "Rocky Gym"), Shown(tutorial));
			Assert.False(gym.gymPanel.transform.FindChild("LoginFB").gameObject.activeSelf);

			Assert.True(UICamera.Click(tutorial.tutorPanel));
			Assert.True(tutorial.arrows.FindChild("MarketArrow").gameObject.activeSelf);
		}

		// A name under three letters is refused on the spot and one wider than the label is cut while typing; a name
		// the server refuses keeps the dialog open with its error; the unchanged name goes on without a request.
		[Fact]
		public void NameYourGym_ShortWideOrTakenNamesAreRefused_UnchangedNameSendsNothing()
		{
			f.SignIn();
			string taken = PlayerData.Instance.Player.playerName;
			f.Client.CloseSession();
			f.SignIn();
			f.Sync();
			string own = PlayerData.Instance.Player.playerName;
			UiKit.Manager();
			TutorialObject();
			global::Gym gym = GymScreen();
			MainMenuWithGymTab(gym);
			ChangeUsername change = FirstAccess();
			change.gameObject.SetActive(true);
			PlayerLoop.Frame();
			change.ShowDialog();
			int requests = f.Server.Requests;

			Retype(change.inputField, "Al");
			Assert.True(change.txtError.gameObject.activeSelf);
			Assert.True(UICamera.Click(change.btnConfirm.gameObject));
			PlayerLoop.Run(5);
			Assert.Equal(requests, f.Server.Requests);
			Assert.Equal(TextManager.GetFormattedText("TXT_error_boxer_name_length", ChangeUsername.MIN_USER_NICK_CHARS), change.txtError.text);

			Retype(change.inputField, new string('W', 30));
			Assert.Equal(new string('W', 19), change.inputField.text);
			Assert.False(change.txtError.gameObject.activeSelf);

			Retype(change.inputField, taken);
			Assert.True(UICamera.Click(change.btnConfirm.gameObject));
			f.RunCommands(1);
			Assert.Equal(TextManager.GetText("TXT_error_gym_name"), change.txtError.text);
			Assert.True(Dialog(change).activeSelf);
			Assert.Equal(own, PlayerData.Instance.Player.playerName);

			requests = f.Server.Requests;
			Retype(change.inputField, own);
			Assert.True(UICamera.Click(change.btnConfirm.gameObject));
			Assert.True(f.RunUntil(() => gym.gameObject.activeSelf));
			Assert.Equal(requests, f.Server.Requests);
			Assert.False(Dialog(change).activeSelf);
		}

		// The gym tab after the tutorial: won and lost matches, KOs, rounds, bet wins, belts, completed missions, the
		// boxers and belts of each weight class and the gym power; the Facebook login panel is offered.
		[Fact]
		public void GymOverview_ShowsTheGlobalStatsBeltsBoxersAndPower()
		{
			f.SignIn();
			f.Sync();
			f.Hire("MIDDLE");
			FinishMainTutorial();
			PlayerData.Instance.Stats.ParseFromJSON(("{\"totalWins\":7,\"totalLosses\":2,\"totalWinsKO\":3,\"totalLossesKO\":1," +
				"\"totalRounds\":25,\"totalBettingWins\":4,\"totalBelts\":2,\"totalBronzeMIDDLE\":1,\"totalGoldMIDDLE\":1}").ObjectFromJson());
			UiKit.Manager();
			TutorialObject();
			global::Gym gym = GymScreen();

			UIManager.ShowView(gym.gameObject, UIManager.OpenMode.Panel);
			Assert.True(f.RunUntil(() => UiKit.Text(gym.global.gameObject, "MatchesWon/txt_value") != ""));

			GameObject global = gym.global.gameObject;
			Assert.Equal(new[] { "7", "2", "3", "1", "25", "4", "2" }, new[] { "MatchesWon", "MatchesLost", "WonByKO", "LostByKO",
				"TotalRounds", "Bettings", "TotalBelts" }.Select(stat => UiKit.Text(global, stat + "/txt_value")));
			Assert.Equal(TextManager.GetFormattedText("TXT_ratio", MissionManager.Instance.GetCompletedMissionCount(), MissionManager.Instance.TotalMissions),
				UiKit.Text(global, "Missions/txt_value"));
			Assert.Equal(new[] { "1", "1", "0", "1" }, new[] { "txt_total", "belts_counters/bronze", "belts_counters/silver",
				"belts_counters/gold" }.Select(label => UiKit.Text(gym.lightStats.gameObject, label)));
			Assert.Equal("0", UiKit.Text(gym.flyStats.gameObject, "txt_total"));
			Assert.Equal(PlayerData.Instance.gymPower.ToString(), UiKit.Text(gym.gymPanel, "GymPower/txt_value"));
			Assert.True(gym.gymPanel.transform.FindChild("LoginFB").gameObject.activeSelf);
		}

		// The end of the main tutorial: back in the gym after the tutorial fight's reward, the gym congratulates and points
		// at the missions; the missions view redeems the first win's mission, then the gym shows the closing tutor; tapping
		// it completes the tutorial, starts the fight tutorial and gives back the Facebook login panel. A help page shows
		// the first time only.
		[Fact]
		public void Tutorials_TheFirstWinsMissionIsRedeemedInTheMissionsView_TheClosingTutorCompletesTheMainTutorial_HelpPagesShowOnce()
		{
			f.SignIn();
			f.Sync();
			f.Hire();
			UiKit.Manager();
			Tutorial tutorial = TutorialObject();
			global::Gym gym = GymScreen();
			MainMenu menu = MainMenuWithGymTab(gym);
			new GameObject("GameManager").AddComponent<UiKit.GameManagerObject>();
			UiKit.Wallet();
			MissionListController missions = RewardTests.MissionsView(UiKit.Root);
			typeof(MainMenu).GetField("missionGoto", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.SetValue(menu, new MenuGoTo { tab = "tab_gym", view = missions.gameObject });
			PlayerLoop.Frame();
			// The tutorial fight won (ChallengeManager's match completion: the stats, then the event the missions follow).
			PlayerData.Instance.Stats.ParseFromJSON("{\"totalArenaWins\":1}".ObjectFromJson());
			EventPublisher.Instance.notifyEvent(GameEvent.CHALLENGE_MATCH_COMPLETED);
			tutorial.MainTutorial.SetStep((int)TutorialPhase.Step16_Reward);

			UIManager.ShowView(gym.gameObject, UIManager.OpenMode.Panel);
			Assert.True(f.RunUntil(() => Shown(tutorial) != null));
			Assert.Equal(TextManager.GetText("TUTOR_GYM_STEP_17"), Shown(tutorial));
			Assert.True(UICamera.Click(tutorial.tutorPanel));
			Assert.True(tutorial.arrows.FindChild("SmallLeftArrow").gameObject.activeSelf);

			menu.GoToMissions();
			Assert.True(f.RunUntil(() => missions.gameObject.activeSelf && missions.listView.Contents != null));
			PlayerLoop.Frame();
			Assert.False(gym.gameObject.activeSelf);
			Assert.True(UICamera.Click(RewardTests.MissionRow(missions, "MIS_WIN_1").btnRedeem.gameObject));
			Assert.True(f.RunUntil(() => tutorial.MainTutorial.IsPhase(TutorialPhase.Step19_RedeemMission)));
			UIManager.Instance.Back(1);
			Assert.True(f.RunUntil(() => Shown(tutorial) != null));
			PlayerLoop.Frame();
			Assert.Equal(TextManager.GetText("TUTOR_GYM_STEP_20"), Shown(tutorial));
			Assert.False(gym.gymPanel.transform.FindChild("LoginFB").gameObject.activeSelf);
			Assert.True(UICamera.Click(tutorial.tutorPanel));

			Assert.True(PlayerData.Instance.Tutorial.Completed);
			Assert.True(tutorial.SecondTutorial.IsRunning);
			Assert.True(gym.gymPanel.transform.FindChild("LoginFB").gameObject.activeSelf);

			tutorial.ShowHelpScreem(TutorText.HELP_BOXERS);
			Assert.Equal(TextManager.GetText("HELP_BOXERS"), tutorial.helpPanel.GetComponentInChildren<UILabel>().text);
			Assert.True(tutorial.helpPanel.activeSelf);
			Assert.True(UICamera.Click(tutorial.helpPanel));
			Assert.False(tutorial.helpPanel.activeSelf);
			tutorial.ShowHelpScreem(TutorText.HELP_BOXERS);
			Assert.False(tutorial.helpPanel.activeSelf);
		}

		// No platform games service here: sign-in fails, so the leaderboard does not open. The button is locked during
		// the main tutorial.
		[Fact]
		public void PlatformLeaderboard_LockedDuringTutorial_SignInFailsSoNothingOpens()
		{
			f.SignIn();
			f.Sync();
			new GameObject("Tutorial").AddComponent<Tutorial>();
			GameObject go = new GameObject("ibtn_leaderboard");
			go.AddComponent<BoxCollider>();
			UiKit.Child(go, "brand_ios");
			UiKit.Child(go, "brand_android").SetActive(false);
			go.AddComponent<SocialPlatformButton>().showUI = SocialPlatformButton.ShowUI.Leaderboard;
			PlayerLoop.Frame();
			Assert.False(UICamera.Click(go));
			Assert.True(go.transform.FindChild("brand_android").gameObject.activeSelf);
			Assert.False(go.transform.FindChild("brand_ios").gameObject.activeSelf);

			FinishMainTutorial();
			go.SetActive(false);
			go.SetActive(true);
			Assert.True(UICamera.Click(go));

			Assert.False(SocialServices.Authenticated);
			Assert.Contains("Social: no games service here, sign-in refused", f.Log);
			Assert.DoesNotContain(f.Log, line => line.Contains("GYM_RANKING"));
		}

		// One trophy per tier: one won twice shows its count, the one just won plays its animation (its sound starts)
		// and is centred, one never won has no counter. The new trophy is shown once.
		[Fact]
		public void Trophies_OnePerTier_CountsShownAndTheNewOneAnimatesOnce()
		{
			f.SignIn();
			f.Sync();
			List<TournamentCategory> tiers = GameDatabase.Instance.TournamentCategories;
			PlayerData.Instance.UpdateTrophies(("{\"" + tiers[0].id + "\":2}").ObjectFromJson());
			PlayerData.Instance.UpdateTrophies(("{\"" + tiers[1].id + "\":1}").ObjectFromJson());
			Assert.Equal(tiers[1].id, GameEventsTrigger.NewTrophy);

			GameObject prefab = new GameObject("Trophy");
			UiKit.Label(prefab, "txt_name");
			UiKit.Label(prefab, "counter/txt_count");
			prefab.AddComponent<Animation>();
			prefab.AddComponent<AudioSource>().clip = new AudioClip { length = 2f };
			GameObject go = new GameObject("Trophies");
			go.SetActive(false);
			var controller = go.AddComponent<TrophiesController>();
			controller.trophyPrefab = prefab;
			controller.trophies = UiKit.Child(go, "grid").transform;
			controller.trophies.gameObject.AddComponent<UIGrid>();
			var center = controller.trophies.gameObject.AddComponent<UICenterOnChild>();
			go.SetActive(true);
			PlayerLoop.Run(2);

			Assert.Equal(tiers.Count, controller.trophies.childCount);
			Transform won = controller.trophies.GetChild(0), fresh = controller.trophies.GetChild(1), never = controller.trophies.GetChild(2);
			Assert.Equal(TextManager.GetText(tiers[0].id), UiKit.Text(won.gameObject, "txt_name"));
			Assert.Equal("2", UiKit.Text(won.gameObject, "counter/txt_count"));
			Assert.True(won.FindChild("counter").gameObject.activeSelf && !won.GetComponent<AudioSource>().isPlaying);
			Assert.False(fresh.FindChild("counter").gameObject.activeSelf);
			Assert.True(fresh.GetComponent<AudioSource>().isPlaying);
			Assert.False(never.FindChild("counter").gameObject.activeSelf);
			Assert.Same(fresh.gameObject, center.centeredObject);
			Assert.Null(GameEventsTrigger.NewTrophy);
		}

		// The rating prompt as the challenge list asks for it after a won match: the first one exactly at the second
		// win (declining it is not kept), the next after five wins while not rated; once rated it stops.
		[Fact]
		public void RateApp_FirstPromptAtTheSecondWin_LaterPromptUntilRated()
		{
			f.SignIn();
			RateUs.Instance.Initialize(PlayerData.Instance);
			f.Sync();
			UiKit.Manager();
			GameObject go = UiKit.Child(UiKit.Root, "dialogs/RateDialog");
			go.SetActive(false);
			var dialog = go.AddComponent<RatingDialog>();
			dialog.txtTitle = UiKit.Label(go, "txt_title");
			dialog.txtBody = UiKit.Label(go, "txt_body");
			dialog.btnRate = UiKit.Button(go, "ibtn_rate");
			dialog.btnDecline = UiKit.Button(go, "ibtn_decline");
			PlayerLoop.Frame();

			Assert.Null(WinAndAsk(1, go));
			Assert.Equal(TextManager.GetText("TXT_rateus_first"), WinAndAsk(2, go));
			Assert.True(UICamera.Click(dialog.btnDecline));
			PlayerLoop.Run(3);
			Assert.False(go.activeSelf);
			Assert.Null(WinAndAsk(3, go));
			Assert.Null(WinAndAsk(4, go));
			Assert.Equal(TextManager.GetText("TXT_rateus_next"), WinAndAsk(5, go));
			Assert.True(UICamera.Click(dialog.btnRate));
			PlayerLoop.Run(3);
			Assert.Equal(1, PlayerData.Instance.LocalData.GetInt("RateUs_Rated"));
			for (int wins = 6; wins <= 12; wins++)
				Assert.Null(WinAndAsk(wins, go));
		}

		// A won match (the win count the match stats leave, the challenge manager's event), then the challenge list's
		// refresh; the prompt's body if it opened.
		string WinAndAsk(int totalWins, GameObject dialog)
		{
			PlayerData.Instance.Stats.ParseFromJSON(("{\"totalWins\":" + totalWins + "}").ObjectFromJson());
			Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.CHALLENGE_MATCH_WON);
			Singleton<RateUs>.Instance.ShowRateApp();
			PlayerLoop.Run(10);
			return dialog.activeSelf ? dialog.GetComponent<RatingDialog>().txtBody.text : null;
		}

		// Joining a tournament schedules its three reminders (the configured minutes before the end, and just after
		// it); an injured boxer gets a "recovered" reminder at its recovery time, cancelled when it heals.
		[Fact]
		public void Notifications_TournamentRemindersAndInjuryRecovery_AreScheduledAndCancelled()
		{
			f.SignIn();
			f.Sync();
			Character boxer = f.Hire();
			TournamentManager.Instance.Join(null);
			f.RunCommands(1);
			DateTime end = TournamentManager.Instance.activeTournament.endDate;
			var conf = GameDatabase.Instance.Configuration;
			Assert.Equal(end.AddMinutes(-conf.tournamentPushFirst), Scheduled("TNM_Remainder1"));
			Assert.Equal(end.AddMinutes(-conf.tournamentPushSecond), Scheduled("TNM_Remainder2"));
			Assert.Equal(end.AddMinutes(1), Scheduled("TNM_Remainder3"));
			Assert.True(f.Log.IndexOf("Local notification TNM_Remainder1 cancelled") < f.Log.FindIndex(l => l.StartsWith("Local notification TNM_Remainder1 scheduled")));

			DateTime now = ChallengeClient.Now;
			DateTime recovery = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond)).AddHours(2);
			boxer.SetInjury("INJ_LIGHT", recovery, ChallengeClient.Now);
			Assert.Equal(recovery, Scheduled("INJ_" + boxer.id));
			string message = f.Log.Last(l => l.StartsWith("Local notification INJ_"));
			Assert.EndsWith(TextManager.GetText("TXT_local_notif_title") + " - " + TextManager.GetText("TXT_push_recovered"), message);
			Assert.DoesNotContain("{0}", message);
			boxer.Heal();
			Assert.Contains("Local notification INJ_" + boxer.id + " cancelled", f.Log);
		}

		// The due time (UTC) of a notification's last scheduling, from the plugin's log line (local time, 10 s late).
		DateTime Scheduled(string id)
		{
			string prefix = "Local notification " + id + " scheduled for ";
			string line = f.Log.Last(l => l.StartsWith(prefix));
			string time = line.Substring(prefix.Length, "yyyy-MM-dd HH:mm:ssZ".Length);
			DateTime local = DateTime.ParseExact(time, "yyyy-MM-dd HH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture,
				System.Globalization.DateTimeStyles.AdjustToUniversal);
			return DateTime.SpecifyKind(local, DateTimeKind.Local).AddSeconds(-10).ToUniversalTime();
		}

		// A boxer's view from its stats button: name, nickname, weight class, stats, level and the belts it holds; the
		// stats toggle swaps the description for the career record; back returns to the screen it came from.
		[Fact]
		public void BoxerDetails_ShowNameStatsLevelBelts_CareerOnToggle_BackReturns()
		{
			f.SignIn();
			f.Sync();
			Character boxer = f.Hire("HEAVY");
			boxer.career.stats.totalWins = 7;
			boxer.career.stats.totalWinsKO = 3;
			boxer.career.stats.totalLosses = 2;
			boxer.career.stats.totalRounds = 31;
			boxer.career.stats.totalCoins = 1250;
			boxer.career.belts.unlocked.Add(GameDatabase.Instance.Belts[1].id);
			FinishMainTutorial();
			UiKit.Manager();
			new GameObject("GameManager").AddComponent<UiKit.GameManagerObject>();
			new GameObject("Tutorial").AddComponent<Tutorial>();
			GameObject roster = UiKit.Child(UiKit.Root, "BoxerSelection");
			roster.SetActive(false);
			CharacterView view = BoxerView();
			PlayerLoop.Frame();
			// The stage loads no boxer model (models are art, not written): once started it stops.
			view.stage.GetComponent<Character3DSelection>().enabled = false;
			UIManager.ShowView(roster, UIManager.OpenMode.Panel);
			Assert.True(f.RunUntil(() => roster.activeSelf));

			UIManager.Context.SetObject("CharacterViewData", boxer);
			UIManager.ShowView(view.gameObject, UIManager.OpenMode.SubPanel);
			Assert.True(f.RunUntil(() => view.gameObject.activeSelf));
			PlayerLoop.Run(2);

			GameObject details = view.details;
			Assert.Equal(boxer.Name, UiKit.Text(details, "info/txt_name"));
			Assert.Equal(boxer.Alias, UiKit.Text(details, "info/txt_nickname"));
			Assert.Equal(TextManager.GetText("HEAVY"), UiKit.Text(details, "info/txt_category"));
			Assert.Equal(boxer.GetStat("strength").value.ToString(), UiKit.Text(details, "stats/strength/txt_strengthValue"));
			Assert.Equal(boxer.GetLevel().value.ToString(), UiKit.Text(details, "level/txt_value"));
			var belts = details.GetComponentInChildren<BeltsList>();
			Assert.Equal(new[] { false, true, false }, belts.icons.Select(icon => icon.gameObject.activeSelf));
			Assert.False(details.transform.FindChild("statistics").gameObject.activeSelf);

			Assert.True(UICamera.Click(details.transform.FindChild("ibtn_stat").gameObject));
			Assert.True(details.transform.FindChild("statistics").gameObject.activeSelf);
			Assert.False(details.transform.FindChild("info").gameObject.activeSelf);
			Assert.Equal(new[] { "7", "3", "2", "31", "1250" }, new[] { "wins", "winsKO", "losses", "rounds", "coins" }
				.Select(stat => UiKit.Text(details, "statistics/txt_" + stat + "_value")));

			Assert.True(UICamera.Click(view.btnBack));
			Assert.True(f.RunUntil(() => roster.activeSelf && !view.gameObject.activeSelf));
		}

		// The boxer view's prefab: the details panel (info, stats, level, belts, career statistics and their toggle),
		// the 3D stage with its camera and light, the boxer texture and the back button.
		static CharacterView BoxerView()
		{
			GameObject go = UiKit.Child(UiKit.Root, "CharacterView");
			go.SetActive(false);
			var view = go.AddComponent<CharacterView>();
			view.btnBack = UiKit.Button(go, "ibtn_back");
			UiKit.Child(go, "texture").AddComponent<UIBoxerTexture>();
			UiKit.Child(go, "texture/img").AddComponent<UITexture>();
			view.stage = new GameObject("Stage");
			var stage = view.stage.AddComponent<Character3DSelection>();
			stage.rootTransform = UiKit.Child(view.stage, "root").transform;
			UiKit.Child(view.stage, "CameraLarge").AddComponent<Camera>();
			UiKit.Child(view.stage, "Light").AddComponent<Light>();

			view.details = UiKit.Child(go, "details");
			view.details.AddComponent<CharacterSelectionDetails>();
			UiKit.Button(view.details, "ibtn_stat");
			UiKit.Labels(view.details, "info/txt_name", "info/txt_nickname", "info/txt_category");
			GameObject stats = UiKit.Child(view.details, "stats");
			stats.AddComponent<StatsPanel>();
			foreach (string stat in CharacterAttributes.stats)
			{
				var bar = UiKit.Child(stats, stat).AddComponent<CharacterStat>();
				bar.value = UiKit.Label(stats, stat + "/txt_" + stat + "Value");
				bar.xpFill = UiKit.Child(stats, stat + "/pgsb_" + stat).AddComponent<UIFilledSprite>();
				bar.levelBar = UiKit.Child(stats, stat + "/img_orangeBG").AddComponent<UIFilledSprite>();
			}
			UiKit.Child(view.details, "level").AddComponent<LevelBar>().value = UiKit.Label(view.details, "level/txt_value");
			var belts = UiKit.Child(view.details, "belts").AddComponent<BeltsList>();
			belts.icons = GameDatabase.Instance.Belts.Select(b => UiKit.Child(belts.gameObject, b.id).AddComponent<UISprite>()).ToArray();
			GameObject career = UiKit.Child(view.details, "statistics");
			career.AddComponent<CharacterCareerPanel>();
			UiKit.Labels(career, "txt_wins_value", "txt_winsKO_value", "txt_losses_value", "txt_lossesKO_value", "txt_rounds_value",
				"txt_coins_value", "txt_gems_value");
			return view;
		}
	}
}
