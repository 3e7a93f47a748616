/*
 * Drives the game's timed trainings, energy and its shop, training boosts and injury healing end
 * to end, through the game's own UI components and against a server fixture whose clock the tests
 * move forward. GymScene builds a minimal running game: it signs in, syncs and hires a boxer,
 * installs a game manager whose Awake fills private GameManager fields by reflection, and builds
 * cameras, dialogs and screens as bare GameObjects carrying the components and child names those
 * components use. Tests tap buttons through UICamera, step frames with PlayerLoop and the
 * fixture's RunUntil and RunCommands, then compare client state with the server's JSON.
 * GymScene.Start must run first in every test, because it resets the static Root, MainMenu and
 * alert that every other builder hangs its objects on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BC_Json;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The objects of the booted game the gym's screens reach: the game manager, the UI manager with its cameras,
	// loading screen and alert dialog, the UI root with the main menu's shortcut components, the tutorial and the
	// juke box; then builders for what the screens' prefabs hold.
	static class GymScene
	{
		// The game manager once the game has started: the fixture started the services, so its Awake keeps the
		// instance, the boxer events and the scene states the loaders enter, and Start is left out. Its Update and
		// LateUpdate are the game's own.
		sealed class Game : GameManager
		{
			void Awake()
			{
				DontDestroyOnLoad(gameObject);
				// Both scene states get empty behaviour and the machine starts in MainMenu, so a
				// later switch to Minigame has a current state to leave.
				var fsm = new FSMSystem(this);
				fsm.AddState("MainMenu", FSMState.Empty);
				fsm.AddState("Minigame", FSMState.Empty);
				fsm.Start("MainMenu");
				// These fields are private to GameManager, so they are set by reflection; if one
				// is renamed, GetField returns null and SetValue throws a NullReferenceException,
				// failing every test inside Start.
				typeof(GameManager).GetField("_gameFsm", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, fsm);
				typeof(GameManager).GetField("_gameEvents", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, new GameEvents());
				// _instance is static, so the target passed to SetValue is null rather than this
				// object.
				typeof(GameManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, this);
				// An empty in-memory atlas database, so AtlasDB is not null for code that reads
				// it.
				AtlasDB = ScriptableObject.CreateInstance<AtlasDatabase>();
			}

			void Start()
			{
			}
		}

		/// <summary>
		/// Set by Start and used as parents by every screen builder; both are replaced on the next
		/// Start call.
		/// </summary>
		public static GameObject Root, MainMenu;
		/// <summary>
		/// The UI manager's alert dialog, read by Alert and AlertClose.
		/// </summary>
		static UIDialog s_Alert;

		// A signed-in player past the tutorials with a hired boxer (the current one), synced, the game running.
		public static Character Start(ServerFixture f)
		{
			f.SignIn();
			f.Sync();
			Character boxer = f.Hire();
			PlayerData.Instance.Tutorial.mainTutorial.Completed();
			PlayerData.Instance.Tutorial.secondTutorial.Completed();

			// Unity runs Awake during AddComponent on an active object, so the FSM, events and
			// instance exist before the UI objects below are built.
			var game = new GameObject("GameManager");
			game.AddComponent<Game>();
			GameObject manager = Go("UIManager", null);
			UIManager ui = manager.AddComponent<UIManager>();
			Camera(manager);
			// TopUI is moved to UI_Top before its camera and children are made, because Go copies
			// the parent's layer at creation; children made earlier would keep UI_Main and be
			// unreachable by the top camera.
			GameObject top = Go("TopUI", manager);
			top.layer = LayerMask.NameToLayer("UI_Top");
			Camera(top);
			ui.Top_UI = top;
			// Background, spinner, loading screen and alert start inactive, as the screens expect
			// before anything is shown.
			Go("black_bg", top, false);
			ui.uiSpinner = Go("Spinner", top, false);
			ui.loadingScreen = Go("LoadingScreen", top, false);
			ui.loadingScreen.AddComponent<MainLoadingScreen>().hintLabel = Label(ui.loadingScreen, "Hint");
			GameObject dialog = Go("DialogAlert", top, false);
			// Each alert button is built by Button, so it has a collider for UICamera to hit and a
			// "text" label under it.
			s_Alert = dialog.AddComponent<UIDialog>();
			s_Alert.text = Label(dialog, "Message");
			s_Alert.btnCancel = Button(dialog, "ibtn_cancel");
			s_Alert.btn1 = Button(dialog, "ibtn_opt1");
			s_Alert.btn2 = Button(dialog, "ibtn_opt2");
			ui.dialogAlert = dialog;

			Root = Go("UIRoot", null);
			Root.tag = "UI_Root";
			MainMenu = Go("MainMenu", Root);
			// NotEnoughEnergy gets its shop later, when the EnergyShop builder assigns energyShop.
			MainMenu.AddComponent<NotEnoughCredits>();
			MainMenu.AddComponent<NotEnoughEnergy>();
			new GameObject("Tutorial").AddComponent<Tutorial>();
			new GameObject("JukeBox", typeof(AudioSource)).AddComponent<JukeBox>();
			// One frame is stepped so every component added above has had its first frame before
			// the test acts.
			PlayerLoop.Frame();
			return boxer;
		}

		// The alert dialog's text once it is shown, else null.
		public static string Alert
		{
			// Null while the dialog is hidden or its text is still empty, so RunUntil(() => Alert
			// != null) waits for the message itself and not just the dialog's activation.
			get { return s_Alert.gameObject.activeInHierarchy && s_Alert.text.text != "" ? s_Alert.text.text : null; }
		}

		public static GameObject AlertClose
		{
			// Tests click this to dismiss an alert before they go on.
			get { return s_Alert.btnCancel; }
		}

		public static GameObject Go(string name, GameObject parent, bool active = true)
		{
			var go = new GameObject(name);
			// Objects without a parent go on UI_Main. The layer is copied once: changing a
			// parent's layer later does not move children that already exist.
			go.layer = parent != null ? parent.layer : LayerMask.NameToLayer("UI_Main");
			if (parent != null) go.transform.parent = parent.transform;
			// An object created inactive does not get Awake until it is first activated, so
			// builders can fill its fields before the component starts.
			go.SetActive(active);
			return go;
		}

		public static UILabel Label(GameObject parent, string name)
		{
			// Returns the new label component, not its GameObject, so callers can assign it
			// straight to UILabel fields.
			return Go(name, parent).AddComponent<UILabel>();
		}

		public static GameObject Button(GameObject parent, string name)
		{
			GameObject go = Go(name, parent);
			// The BoxCollider is what UICamera's hit test needs; without it a tap never reaches
			// the button.
			go.AddComponent<BoxCollider>();
			Label(go, "text");
			return go;
		}

		static void Camera(GameObject parent)
		{
			GameObject go = Go("Camera", parent);
			// Both masks hold just this object's layer: for UI_Main at layer 8 the mask is 1 << 8
			// = 256. Each camera therefore draws and takes input for one layer only, and the layer
			// a button inherits decides which camera reaches it.
			go.AddComponent<Camera>().cullingMask = 1 << go.layer;
			go.AddComponent<UICamera>().eventReceiverMask = 1 << go.layer;
		}

		// The server's view of a boxer, as GET /me/characters sends it.
		public static JsonObject ServerBoxer(ServerFixture f, Character boxer)
		{
			// Single throws when the list has no entry with the boxer's id or more than one, so a
			// missing or duplicated boxer fails the test here.
			var cmd = f.Run(new ChallengeCommand(HttpVerb.Get, "/me/characters"));
			return cmd.GetJsonObject().GetList("characters").Cast<JsonObject>().Single(c => c.ParseID("id") == boxer.id);
		}

		// Moves the server's clock on; the client's clock follows it with the next reply.
		public static void Wait(ServerFixture f, int seconds)
		{
			// TimeShift accumulates, so successive waits add up; Wait(f, 300) followed by Wait(f,
			// 11) leaves the server 311 seconds ahead.
			f.Server.TimeShift += TimeSpan.FromSeconds(seconds);
			// The trainings fetch is sent only so that a reply, carrying the shifted server time,
			// reaches the client.
			f.Run(new TrainingsActivitiesFetch());
		}

		// The training screens under the UI root as their prefabs hold them: the list with its row prefab (name,
		// energy, price, running mark), the details (title, energy, time, a gain per stat, price, start, boost,
		// finish-now and collect buttons), the minigame results (title, rank, gains, proceed), and the quick action
		// dialog the details ask to pay in.
		public static Trainings TrainingScreens(GameObject root)
		{
			GameObject training = Go("training", root);
			Trainings list = Go("Trainings", training, false).AddComponent<Trainings>();
			// The row prefab sits at the scene root on UI_Main and is deactivated after being
			// built, since Button has no active flag. Its clones are the list rows that
			// OpenDetails matches by txt_name.
			GameObject row = Button(null, "training_item");
			row.SetActive(false);
			Label(row, "txt_name");
			Label(row, "txt_energy");
			MarketTests.Screens.Price(row);
			Go("running", row, false);
			// The BasicList lives on "list" under "scroll", and its itemPrefab is the row above.
			list.scrollList = Go("list", Go("scroll", list.gameObject)).AddComponent<BasicList>();
			list.scrollList.itemPrefab = row;

			TrainingDetails details = Go("TrainingDetails", training, false).AddComponent<TrainingDetails>();
			list.detailsView = details.gameObject;
			// These three labels are only created, not assigned to fields on the details
			// component.
			foreach (string label in new[] { "txt_title", "txt_energy", "txt_time" })
				Label(details.gameObject, label);
			details.gains = Gains(details.gameObject);
			details.price = MarketTests.Screens.Price(details.gameObject);
			details.btnStart = Button(details.gameObject, "ibtn_start");
			details.btnBoost = Button(details.gameObject, "ibtn_boost");
			details.btnComplete = Button(details.gameObject, "ibtn_complete");
			details.btnCollect = Button(details.gameObject, "ibtn_collect");

			MinigameResults results = Go("MinigameResults", training, false).AddComponent<MinigameResults>();
			Label(results.gameObject, "txt_title");
			Label(results.gameObject, "txt_rank");
			results.gains = Gains(results.gameObject);
			results.btnProceed = Button(results.gameObject, "ibtn_proceed");

			GameObject dialogs = Go("dialogs", root);
			// Set before the dialog is created under it, so the dialog and its buttons inherit
			// UI_Top and are reached by the top camera.
			dialogs.layer = LayerMask.NameToLayer("UI_Top");
			CompleteActivityDialog dialog = Go("QuickActionDialog", dialogs, false).AddComponent<CompleteActivityDialog>();
			dialog.txtMessage = Label(dialog.gameObject, "txt_message");
			dialog.price = MarketTests.Screens.Price(dialog.gameObject);
			dialog.btnConfirm = Button(dialog.gameObject, "ibtn_confirm");
			dialog.btnCancel = Button(dialog.gameObject, "ibtn_cancel");
			return list;
		}

		static GameObject Gains(GameObject parent)
		{
			GameObject gains = Go("gains", parent);
			// One child per stat, named after the stat, with a txt_value label; Gain later finds a
			// stat's value by that name.
			foreach (string stat in CharacterAttributes.stats)
				Label(Go(stat, gains), "txt_value");
			return gains;
		}

		// The gym screen as far as the train button reaches (its Start and page are the roster's, left out) and the
		// current boxer's slot under it, opening the given training list.
		public static GameObject TrainButton(Character boxer, GameObject trainings)
		{
			// Created inactive so fields can be set before activation: trainingView and the item
			// prefab are in place before BoxerSelection's Awake runs, and the component is
			// disabled before activation so its later per-frame callbacks do not run.
			GameObject screen = Go("BoxerSelection", Root, false);
			BoxerSelection selection = screen.AddComponent<BoxerSelection>();
			selection.boxerItemPrefab = Go("boxer_item", null, false);
			selection.trainingView = trainings;
			selection.enabled = false;
			screen.SetActive(true);
			GameObject slot = Go("slot0", screen);
			CharacterSelectionItem item = slot.AddComponent<CharacterSelectionItem>();
			GameObject full = Go("BC_FullSlot", slot), empty = Go("BC_EmptySlot", slot);
			foreach (string button in new[] { "ibtn_equip", "ibtn_stat", "ibtn_train" })
				Button(full, button);
			Go("boxer_info", full);
			Button(empty, "ibtn_action");
			Go("price", empty);
			item.fullSlot = full.transform;
			item.emptySlot = empty.transform;
			// The slot item gets a frame with no data first; data is assigned afterwards, marking
			// the hired boxer as the current one.
			PlayerLoop.Frame();
			item.data = new BoxerData(0, false, 0, 0) { character = boxer, current = true };
			// FindChild looks only at direct children, and ibtn_train was made directly under the
			// full slot.
			return full.transform.FindChild("ibtn_train").gameObject;
		}

		// Taps a button once the screens let it be reached (no spinner, no screen change under way).
		public static void Tap(ServerFixture f, GameObject button)
		{
			// Polls until UICamera reports the button reachable; the failure message names the
			// button that stayed blocked.
			Assert.True(f.RunUntil(() => UICamera.IsReachable(button)), button.name + " can't be reached");
			Assert.True(UICamera.Click(button));
		}

		// From the gym: the Train button of the boxer's slot opens the list, the activity's row its details.
		public static TrainingDetails OpenDetails(ServerFixture f, Character boxer, TrainingActivity activity)
		{
			// Fresh screens are built on every call, so each call adds another training hierarchy
			// under the root.
			Trainings list = TrainingScreens(Root);
			Tap(f, TrainButton(boxer, list.gameObject));
			string name = TextManager.GetText(activity.activity_id);
			Transform row = null;
			// Only active rows count, so the inactive row prefab is skipped; the row is matched by
			// its localized name. The match is caught in the lambda's captured variable, so the
			// loop stops as soon as one appears.
			Assert.True(f.RunUntil(() => (row = list.scrollList.transform.Cast<Transform>()
				.FirstOrDefault(r => r.gameObject.activeSelf && r.FindChild("txt_name").GetComponent<UILabel>().text == name)) != null), "no row for " + name);
			Tap(f, row.gameObject);
			TrainingDetails details = list.detailsView.GetComponent<TrainingDetails>();
			// Waiting for btnStart as well as the screen means the details have been filled for a
			// training not yet running.
			Assert.True(f.RunUntil(() => details.gameObject.activeInHierarchy && details.btnStart.activeSelf), "no details");
			PlayerLoop.Frame();
			return details;
		}

		// A stat's gain as a details or results screen shows it.
		public static string Gain(GameObject gains, string stat)
		{
			Transform label = gains.transform.FindChild(stat);
			// Null when that stat's entry is hidden. A stat with no child at all makes FindChild
			// return null, and the next call throws.
			return label.gameObject.activeSelf ? label.GetComponentInChildren<UILabel>().text : null;
		}
	}

	// Timed trainings, energy and its shop, training boosts, injuries and their healing, through the game's own
	// components against the server stand-in.
	public class TrainingTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new class instance for each test, so every test gets its own fixture,
		/// and Dispose closes it afterwards.
		/// </summary>
		readonly ServerFixture f = new ServerFixture();

		public void Dispose()
		{
			f.Dispose();
		}

		static TrainingActivity Training(Character boxer, string activity)
		{
			// Single fails when the table holds no row, or more than one, for this activity in the
			// boxer's weight category.
			return GameDatabase.Instance.TrainingActivities.trainings.Single(t => t.weight_category == boxer.Weight && t.activity_id == activity);
		}

		// A training started as the details screen starts it, for the jobs that only need one running.
		void StartTraining(TrainingActivity training, Character boxer)
		{
			// The same purchase path the details screen uses; RunCommands(1) then lets one queued
			// command reach the server.
			GameActivities.BeginPurchase(training.price, () => TrainingManager.Instance.StartTraining(training, boxer));
			f.RunCommands(1);
		}

		// The completed-trainings badge of the gym screen: a counter label under it.
		static TrainingCompletedAdv Badge()
		{
			GameObject go = GymScene.Go("training_completed", GymScene.Root);
			// The test checks the badge's first child (this "badge") for visibility and reads
			// txt_count as the number of completed trainings.
			GymScene.Label(GymScene.Go("badge", go), "txt_count");
			return go.AddComponent<TrainingCompletedAdv>();
		}

		// The stats' XP as the server keeps them, in CharacterAttributes.stats' order.
		int[] ServerStats(Character boxer)
		{
			// The server's XP list is ordered like CharacterAttributes.stats, so index i here
			// matches stats[i] on the client.
			return GymScene.ServerBoxer(f, boxer).GetList("stats.xp").Select(Convert.ToInt32).ToArray();
		}

		[Theory]
		[InlineData("TRA_WEIGHTS")]
		[InlineData("TRA_RUN")]
		public void Training_StartedFromItsDetails_TakesEnergyAndCoins_RunsOnTheClock_ItsCollectionGivesTheTablesGains(string activity)
		{
			Character boxer = GymScene.Start(f);
			TrainingActivity training = Training(boxer, activity);
			TrainingDetails details = GymScene.OpenDetails(f, boxer, training);
			TrainingCompletedAdv badge = Badge();
			foreach (KeyValuePair<string, int> gain in training.gains)
				Assert.Equal("+" + gain.Value, GymScene.Gain(details.gains, gain.Key));
			// Energy, coins and every stat's XP are recorded before the start, so later asserts
			// can compare against them.
			int energy = boxer.energy.value, coins = PlayerData.Instance.Credits.Coins, trainingXp = boxer.GetTrainingLevel().baseXp;
			int[] stats = CharacterAttributes.stats.Select(s => boxer.GetStat(s).baseXp).ToArray();
			PlayerLoop.Frame();
			// With no training completed, the badge stays hidden.
			Assert.False(badge.transform.GetChild(0).gameObject.activeSelf);

			GymScene.Tap(f, details.btnStart);
			f.RunCommands(1);
			Assert.Equal(energy - training.energy, boxer.energy.value);
			Assert.Equal(coins - training.price.coins, PlayerData.Instance.Credits.Coins);
			Assert.True(boxer.IsTraining());
			// After the start reply, the energy the server holds equals what the client shows.
			Assert.Equal(boxer.energy.value, GymScene.ServerBoxer(f, boxer).ParseInt("energy"));
			PlayerLoop.Frame();
			Assert.False(details.btnStart.activeSelf);
			Assert.True(details.btnComplete.activeSelf);

			// Ten seconds short of the duration, the training still runs; the next eleven seconds
			// carry it one second past its end. For a 3600 s training: 3590, then 3601.
			GymScene.Wait(f, training.duration - 10);
			PlayerLoop.Run(3);
			Assert.True(boxer.IsTraining());
			Assert.False(details.btnCollect.activeSelf);
			GymScene.Wait(f, 11);
			Assert.True(f.RunUntil(() => details.btnCollect.activeSelf), "the training did not complete");
			Assert.False(boxer.IsTraining());
			// The badge now counts the one completed training.
			Assert.Equal("1", badge.GetComponentInChildren<UILabel>().text);

			GymScene.Tap(f, details.btnCollect);
			f.RunCommands(1);
			int[] server = ServerStats(boxer);
			for (int i = 0; i < stats.Length; i++)
			{
				int gain;
				// TryGetValue leaves gain at 0 for stats the training does not raise, so those
				// must stay unchanged. With strength at 40 XP and a gain of 5, both client and
				// server must show 45.
				training.gains.TryGetValue(CharacterAttributes.stats[i], out gain);
				Assert.Equal(stats[i] + gain, boxer.GetStat(CharacterAttributes.stats[i]).baseXp);
				Assert.Equal(stats[i] + gain, server[i]);
			}
			// The training level gains the sum of every stat gain; gains of 5 and 3 add 8.
			Assert.Equal(trainingXp + training.gains.Values.Sum(), boxer.GetTrainingLevel().baseXp);
			Assert.False(boxer.HasRunningTraining());
			Assert.False(badge.transform.GetChild(0).gameObject.activeSelf);
			PlayerLoop.Frame();
			Assert.True(details.btnStart.activeSelf);
			Assert.False(details.btnCollect.activeSelf);
		}

		[Fact]
		public void Training_FinishedNowFromItsDetails_CostsTheQuickBucksForTheShareOfTimeLeft_ThenIsCollected()
		{
			Character boxer = GymScene.Start(f);
			TrainingActivity training = Training(boxer, "TRA_SPARRING");
			TrainingDetails details = GymScene.OpenDetails(f, boxer, training);
			GymScene.Tap(f, details.btnStart);
			f.RunCommands(1);
			// Half the duration is waited, so half the time is left, which is why the reduction
			// below is looked up at 50.
			GymScene.Wait(f, training.duration / 2);
			int gems = PlayerData.Instance.Credits.Gems;

			GymScene.Tap(f, details.btnComplete);
			CompleteActivityDialog dialog = Shorcuts.GetQuickActionDialog().GetComponent<CompleteActivityDialog>();
			Assert.True(f.RunUntil(() => dialog.gameObject.activeInHierarchy && dialog.txtMessage.text != ""), "no offer to finish now");
			PlayerLoop.Frame();
			int multiplier = GameDatabase.Instance.QuickSkipMultipliers.GetChallengeMultiplier(boxer.Weight, boxer.level);
			// The quick price is scaled by the weight-and-level multiplier and by the 50%
			// reduction, then divided by 100*100. With quick 20, multiplier 150 and reduction 50:
			// 20*150*50 = 150000, over 10000 gives 15 gems.
			int cost = MathUtils.CeilIntDiv(training.quick * multiplier * GameDatabase.Instance.QuickSkipReduction.GetChallengeReduction(boxer.Weight, 50), 100 * 100, 1);
			Assert.Equal(TextManager.GetFormattedText("TXT_training_quick_complete", cost, TextManager.GetText("TXT_gems")), dialog.txtMessage.text);
			GymScene.Tap(f, dialog.btnConfirm);
			f.RunCommands(1);
			Assert.Equal(gems - cost, PlayerData.Instance.Credits.Gems);
			Assert.True(f.RunUntil(() => details.btnCollect.activeSelf), "the training was not finished");
			GymScene.Tap(f, details.btnCollect);
			f.RunCommands(1);
			Assert.False(boxer.HasRunningTraining());
			// Index 3 is the fourth entry of CharacterAttributes.stats, which the test compares
			// with the client's "attack" stat.
			Assert.Equal(boxer.GetStat("attack").baseXp, ServerStats(boxer)[3]);
		}

		[Fact]
		public void Training_ShortOfEnergy_TheStartIsRefusedWithTheGamesDialog_AndNothingIsSent()
		{
			Character boxer = GymScene.Start(f);
			TrainingActivity training = Training(boxer, "TRA_SPARRING");
			TrainingDetails details = GymScene.OpenDetails(f, boxer, training);
			// Leaves energy one point below the training's cost: with 30 energy and a cost of 10,
			// 21 is used and 9 remain.
			boxer.UseEnergy(boxer.energy.value - training.energy + 1);
			// The server's request count is kept so the test can show that the refused start sent
			// nothing.
			int energy = boxer.energy.value, coins = PlayerData.Instance.Credits.Coins, requests = f.Server.Requests;

			GymScene.Tap(f, details.btnStart);
			Assert.True(f.RunUntil(() => GymScene.Alert != null), "no alert");
			Assert.Equal(TextManager.GetText("TXT_alert_no_energy"), GymScene.Alert);
			// Extra frames give any late request time to appear before the count is compared.
			PlayerLoop.Run(5);
			Assert.Equal(requests, f.Server.Requests);
			Assert.Equal(energy, boxer.energy.value);
			Assert.Equal(coins, PlayerData.Instance.Credits.Coins);
			Assert.False(boxer.HasRunningTraining());
		}

		// The status bar's energy bar as its prefab holds it: icon with its colour tween, fill, value, regeneration
		// timer, the gain/loss overlay and the "+" button.
		static EnergyBar EnergyBar()
		{
			GameObject go = GymScene.Go("energybar", GymScene.Root);
			EnergyBar bar = go.AddComponent<EnergyBar>();
			bar.imgIcon = GymScene.Go("img_icon", go).AddComponent<UISprite>();
			bar.imgIcon.gameObject.AddComponent<TweenColor>();
			bar.levelBar = GymScene.Go("pgsb_energybar", go).AddComponent<UIFilledSprite>();
			bar.textValue = GymScene.Label(go, "txt_boxer_energy");
			bar.timer = GymScene.Go("timer", go);
			GymScene.Label(bar.timer, "txt_timer");
			bar.deltaEnergy = GymScene.Go("delta", go).AddComponent<UISpriteSlice>();
			// How long the gain/loss overlay is shown, in seconds.
			bar.deltaEffectTime = 0.5f;
			// OpenEnergyShop presses this button through UICamera; it is built by Button so it has
			// a collider.
			GymScene.Button(go, "btn_plus").AddComponent<UIEventListener>();
			return bar;
		}

		[Fact]
		public void Training_SpentEnergyComesBackAPointPerRechargePeriod_UpToTheMax_OnTheEnergyBar()
		{
			Character boxer = GymScene.Start(f);
			EnergyBar bar = EnergyBar();
			RestorableEnergy energy = boxer.energy;
			// The boxer starts at full energy, so after one weights training the value is the max
			// minus its cost.
			int max = energy.maxValue, spent = max - Training(boxer, "TRA_WEIGHTS").energy;
			StartTraining(Training(boxer, "TRA_WEIGHTS"), boxer);
			PlayerLoop.Frame();
			Assert.Equal(spent, energy.value);
			Assert.True(energy.restoring);
			Assert.Equal(spent.ToString(), bar.textValue.text);
			Assert.True(bar.timer.activeSelf);

			// Five seconds short of a recharge period nothing comes back; six more seconds carry
			// the clock one second past it. With a 300 s rate: 295, then 301.
			GymScene.Wait(f, energy.rate - 5);
			PlayerLoop.Run(3);
			Assert.Equal(spent, energy.value);
			GymScene.Wait(f, 6);
			Assert.True(f.RunUntil(() => energy.value == spent + 1), "no energy came back");
			PlayerLoop.Frame();
			Assert.Equal((spent + 1).ToString(), bar.textValue.text);

			// Five more periods; the test relies on these covering the points still missing, after
			// which restoring stops and the timer hides.
			GymScene.Wait(f, energy.rate * 5);
			Assert.True(f.RunUntil(() => !energy.restoring), "the recharge did not stop");
			PlayerLoop.Frame();
			Assert.Equal(max, energy.value);
			Assert.Equal(max.ToString(), bar.textValue.text);
			Assert.False(bar.timer.activeSelf);
			// The refilled max has also reached the server.
			Assert.Equal(max, GymScene.ServerBoxer(f, boxer).ParseInt("energy"));
		}

		// A shop row as its prefab holds it: icon, price slots, buy button, the flash it plays when bought.
		static T ShopRow<T>(GameObject list, string name) where T : ShopBaseItem
		{
			// Rows start inactive; the shop's list is what activates and fills them.
			GameObject row = GymScene.Go(name, list, false);
			T item = row.AddComponent<T>();
			item.imgIcon = GymScene.Go("img_icon", row);
			item.imgIcon.AddComponent<UISprite>();
			item.price = GymScene.Go("price", row);
			foreach (string slot in new[] { "coins", "dollars" })
				GymScene.Label(GymScene.Go(slot, item.price), "txt_" + slot);
			item.btnBuy = GymScene.Button(row, "ibtn_buy");
			// The buy button's enabled state is read from this UIImageButtonEx in the boost test.
			item.btnBuy.AddComponent<UIImageButtonEx>().target = GymScene.Go("bg", item.btnBuy).AddComponent<UISprite>();
			// The bought flash starts hidden, and a purchase activates it.
			GymScene.Go("flash", row, false).AddComponent<TweenAlpha>();
			GymScene.Go("sponsored", row, false);
			return item;
		}

		// The energy shop as the main menu's shortcut opens it: title, sponsor note and a list of energy bars.
		static EnergyShop EnergyShop()
		{
			GameObject go = GymScene.Go("EnergyShop", GymScene.Root, false);
			EnergyShop shop = go.AddComponent<EnergyShop>();
			shop.txtPageTitle = GymScene.Label(go, "txt_title").gameObject;
			shop.sponsoredBy = GymScene.Label(go, "sponsored_by").gameObject;
			shop.sponsoredBy.SetActive(false);
			GameObject list = GymScene.Go("list", go);
			shop.scrollList = list.AddComponent<UIArrayListWrapped>();
			// Three rows are built ahead of time for the wrapped list to fill.
			for (int i = 0; i < 3; i++)
				ShopRow<ShopEnergyBar>(list, "row" + i);
			// Lets the main menu's NotEnoughEnergy open this shop.
			GymScene.MainMenu.GetComponent<NotEnoughEnergy>().energyShop = go;
			return shop;
		}

		static ShopEnergyBar Row(EnergyShop shop, string product)
		{
			// Null when the shop does not show the product; throws if two rows show the same one.
			return shop.GetComponentsInChildren<ShopEnergyBar>().SingleOrDefault(r => r.product.ID == product);
		}

		// The energy bar's "+" opens the shop; its rows come from the table.
		EnergyShop OpenEnergyShop()
		{
			EnergyBar bar = EnergyBar();
			EnergyShop shop = EnergyShop();
			PlayerLoop.Frame();
			Assert.True(UICamera.Press(bar.transform.FindChild("btn_plus").gameObject, true));
			// GetComponentInChildren without arguments finds only active components, so this waits
			// until the shop has filled and shown at least one row.
			Assert.True(f.RunUntil(() => shop.gameObject.activeInHierarchy && shop.GetComponentInChildren<ShopEnergyBar>() != null), "the shop did not open");
			PlayerLoop.Frame();
			return shop;
		}

		[Fact]
		public void Energy_TheEnergyBarsPlusOpensTheShop_ABoughtBarRestoresItsShareOfTheMaxAndTakesItsPrice()
		{
			Character boxer = GymScene.Start(f);
			// The training spends energy first, so the bar bought next has room to restore.
			StartTraining(Training(boxer, "TRA_WEIGHTS"), boxer);
			EnergyShop shop = OpenEnergyShop();
			// The free bar is not offered in this shop.
			Assert.Null(Row(shop, "L_ENERGY_FREE"));
			ShopEnergyBar row = Row(shop, "L_ENERGY_01");
			int energy = boxer.energy.value, gems = PlayerData.Instance.Credits.Gems;
			// The bar's restore share, in percent of the max.
			int percent = row.item.actions[0].updgradeValues[0];

			Assert.True(UICamera.Click(row.btnBuy));
			f.RunCommands(1);
			// Integer division truncates: 25 percent of a 42 max gives 1050 / 100 = 10 points.
			Assert.Equal(energy + percent * boxer.energy.maxValue / 100, boxer.energy.value);
			Assert.Equal(gems - row.product.price.gems, PlayerData.Instance.Credits.Gems);
			Assert.True(row.transform.FindChild("flash").gameObject.activeSelf);
			Assert.Equal(boxer.energy.value, GymScene.ServerBoxer(f, boxer).ParseInt("energy"));
		}

		[Fact]
		public void Energy_ABarTheServerNoLongerSellsIsRefused_TheShopSaysSoAndDropsIt()
		{
			Character boxer = GymScene.Start(f);
			EnergyShop shop = OpenEnergyShop();
			ShopEnergyBar row = Row(shop, "L_ENERGY_01");
			ShopProductProxy product = row.product;
			var items = f.Server.Data.Items;
			// Marks the server's item row for this product and weight category as removed, so the
			// next buy is refused.
			items.Rows.First(r => r[0] == "ENERGY_01" && items.Get(r, "weight_category") == boxer.Weight)[items.Col("remove")] = "1";
			int energy = boxer.energy.value, gems = PlayerData.Instance.Credits.Gems;
			try
			{
				Assert.True(UICamera.Click(row.btnBuy));
				Assert.True(f.RunUntil(() => GymScene.Alert != null), "no alert");
				Assert.Equal(TextManager.GetFormattedText("TXT_shop_not_avail"), GymScene.Alert);
				Assert.Null(Row(shop, "L_ENERGY_01"));
				Assert.Equal(energy, boxer.energy.value);
				Assert.Equal(gems, PlayerData.Instance.Credits.Gems);
				// The refusal is an expected reply, not a server error.
				Assert.Empty(f.ServerErrors);
			}
			finally
			{
				// The catalogue is the process's: the product is on sale again for the other tests.
				product.UpdateItemStatusFromJSON(("{\"remove\":false,\"coins\":[" + product.price.coins + "],\"gems\":[" + product.price.gems + "]}").ObjectFromJson());
			}
		}

		// The training boosts shop as the main menu's shortcut opens it: title, and the list it fills with boost rows.
		static BoostShopController BoostShop()
		{
			GameObject go = GymScene.Go("TrainingBoosts", GymScene.Root, false);
			BoostShopController shop = go.AddComponent<BoostShopController>();
			shop.txtPageTitle = GymScene.Label(go, "txt_title").gameObject;
			shop.listView = GymScene.Go("scroll", go);
			// The list is looked up under listView; only the scroll object is assigned.
			GymScene.Go("list", shop.listView).AddComponent<BasicList>();
			// The boost row prefab is kept directly under the shop and given to the controller to
			// copy.
			shop.trainingBoost = ShopRow<ShopTrainingBoost>(go, "boost_item").gameObject;
			GymScene.MainMenu.AddComponent<ShopShortcut>().trainingBoosts = go;
			return shop;
		}

		// The details' boost button opens the boosts for their training.
		ShopTrainingBoost OpenBoosts(TrainingDetails details, BoostShopController shop)
		{
			GymScene.Tap(f, details.btnBoost);
			ShopTrainingBoost row = null;
			// Waits for a row that both exists and has its product set, since rows can appear
			// before they are filled.
			Assert.True(f.RunUntil(() => (row = shop.GetComponentInChildren<ShopTrainingBoost>()) != null && row.product != null), "no boosts shown");
			PlayerLoop.Frame();
			return row;
		}

		[Fact]
		public void Boost_BoughtFromATrainingsDetails_RaisesThatTrainingsGainsOnce()
		{
			Character boxer = GymScene.Start(f);
			BoostShopController shop = BoostShop();
			TrainingActivity training = Training(boxer, "TRA_WEIGHTS");
			TrainingDetails details = GymScene.OpenDetails(f, boxer, training);
			ShopTrainingBoost row = OpenBoosts(details, shop);
			// The boost offered belongs to the training's own category.
			Assert.Equal(training.category, row.item.train_cat);
			Assert.True(row.btnBuy.GetComponent<UIImageButtonEx>().isEnabled);
			int coins = PlayerData.Instance.Credits.Coins, price = row.product.price.coins;
			int boost = row.item.actions[0].updgradeValues[0];

			Assert.True(UICamera.Click(row.btnBuy));
			f.RunCommands(1);
			Assert.Equal(coins - price, PlayerData.Instance.Credits.Coins);
			// The boost is stored against this training's id, per stat.
			Assert.Equal(boost, boxer.GetTrainingBoost(training.id).GetBoost("strength"));
			Assert.True(f.RunUntil(() => !shop.gameObject.activeSelf && details.gameObject.activeSelf), "the shop did not go back to the details");
			// The details must show the gain as the boost raises it, computed by the game's own
			// formula.
			int boosted = TrainingActivity.GetGainValue(training.gains["strength"], boost);
			Assert.Equal("+" + boosted, GymScene.Gain(details.gains, "strength"));
			row = OpenBoosts(details, shop);
			// A second purchase is blocked while the boost is unused.
			Assert.False(row.btnBuy.GetComponent<UIImageButtonEx>().isEnabled);
			UIManager.Instance.Back(1);
			Assert.True(f.RunUntil(() => details.gameObject.activeSelf), "no details");

			int strength = boxer.GetStat("strength").baseXp;
			GymScene.Tap(f, details.btnStart);
			f.RunCommands(1);
			GymScene.Wait(f, training.duration + 1);
			Assert.True(f.RunUntil(() => details.btnCollect.activeSelf), "the training did not complete");
			GymScene.Tap(f, details.btnCollect);
			f.RunCommands(1);
			Assert.Equal(strength + boosted, boxer.GetStat("strength").baseXp);
			// Collecting the training uses the boost up, and the gain label falls back to the
			// table's value.
			Assert.Null(boxer.GetTrainingBoost(training.id));
			// Index 0 of the server's XP list is compared with the client's "strength" stat.
			Assert.Equal(boxer.GetStat("strength").baseXp, ServerStats(boxer)[0]);
			PlayerLoop.Frame();
			Assert.Equal("+" + training.gains["strength"], GymScene.Gain(details.gains, "strength"));
		}

		// An injury as a lost match's result sets it.
		static void Injure(Character boxer, int seconds, string severity = CharacterAttributes.InjuryMinor)
		{
			// The injury runs from the client's current time to that many seconds later.
			boxer.SetInjury(severity, ChallengeClient.Now.AddSeconds(seconds), ChallengeClient.Now);
		}

		// The quick skip dialog of the UI root as its prefab holds it (skip, reduce and cancel buttons, message,
		// time, cost), on the top layer its own input lock leaves clickable.
		static QuickSkipDialog QuickSkipDialog()
		{
			GameObject dialogs = GymScene.Go("dialogs", GymScene.Root);
			// Set before the dialog is created, so the dialog and its buttons inherit UI_Top.
			dialogs.layer = LayerMask.NameToLayer("UI_Top");
			GameObject go = GymScene.Go("QuickSkipDialog", dialogs, false);
			QuickSkipDialog dialog = go.AddComponent<QuickSkipDialog>();
			dialog.btnSkip = GymScene.Button(go, "Skip");
			dialog.btnReduce = GymScene.Button(go, "Reduce");
			dialog.btnCancel = GymScene.Button(go, "Cancel");
			dialog.text = GymScene.Label(go, "txt_message");
			dialog.time = GymScene.Label(go, "txt_time");
			dialog.cost = GymScene.Label(go, "txt_cost");
			dialog.skipText = GymScene.Label(dialog.btnSkip, "txt_skip");
			dialog.reductionText = GymScene.Label(dialog.btnReduce, "txt_reduce");
			return dialog;
		}

		// The bucks healing takes with the given share of the injury's time left.
		static int HealCost(Character boxer, int percentLeft)
		{
			int total = GameDatabase.Instance.Injuries.GetHealCost(boxer.Weight, boxer.InjurySeverity, boxer.level);
			// The full heal cost is scaled by the reduction for the given share left and divided
			// by 100: a total of 40 with a reduction of 50 gives 40*50/100 = 20.
			return MathUtils.CeilIntDiv(total * GameDatabase.Instance.QuickSkipReduction.GetHealingReduction(boxer.Weight, percentLeft), 100, 1);
		}

		// The current boxer's heal button on the gym screen (its healer asks the UI root's quick skip dialog).
		QuickSkipDialog HealNow(Character boxer)
		{
			Transform healer = GymScene.Root.transform.FindChild("BoxerSelection");
			// The first call in a test builds the dialog and the healer; later calls find
			// "BoxerSelection" by name and reuse them.
			if (healer == null)
			{
				QuickSkipDialog();
				healer = GymScene.Go("BoxerSelection", GymScene.Root).AddComponent<QuickSkipHealing>().transform;
			}
			healer.GetComponent<QuickSkipHealing>().QuickHeal(boxer);
			QuickSkipDialog dialog = Shorcuts.GetQuickSkipDialog().GetComponent<QuickSkipDialog>();
			Assert.True(f.RunUntil(() => dialog.gameObject.activeInHierarchy), "no heal dialog");
			PlayerLoop.Frame();
			return dialog;
		}

		[Fact]
		public void Heal_TheDialogPricesTheTimeLeft_SkippingPaysItAndHealsTheBoxer()
		{
			Character boxer = GymScene.Start(f);
			Injure(boxer, 600);
			// 300 of the injury's 600 seconds have passed, so 50 percent is left.
			GymScene.Wait(f, 300);
			QuickSkipDialog dialog = HealNow(boxer);
			int cost = HealCost(boxer, 50);
			Assert.Equal(UITools.FormatDecString(cost), dialog.cost.text);
			Assert.Equal(TextManager.GetText("TXT_popup_heal"), dialog.text.text);
			// The reduce option is not shown for healing.
			Assert.False(dialog.btnReduce.activeSelf);
			int gems = PlayerData.Instance.Credits.Gems;

			Assert.True(UICamera.Click(dialog.btnSkip));
			f.RunCommands(1);
			Assert.False(boxer.Injured);
			Assert.Equal(gems - cost, PlayerData.Instance.Credits.Gems);
			// A paid heal closes the dialog.
			Assert.False(dialog.gameObject.activeInHierarchy);
		}

		[Fact]
		public void Heal_CancelOrTheTimerRunningOutCloseTheDialogWithNoHealing_ShortOfBucksNothingIsSent()
		{
			Character boxer = GymScene.Start(f);
			Injure(boxer, 600, CharacterAttributes.InjurySevere);
			int requests = f.Server.Requests;
			QuickSkipDialog dialog = HealNow(boxer);
			Assert.True(UICamera.Click(dialog.btnCancel));
			Assert.True(f.RunUntil(() => !dialog.gameObject.activeInHierarchy), "the dialog stayed");
			Assert.True(boxer.Injured);
			Assert.Equal(requests, f.Server.Requests);

			// Bucks spent on energy drinks, as the energy shop buys them, until the healing costs more.
			int cost = HealCost(boxer, 100);
			while (PlayerData.Instance.Credits.Gems >= cost)
			{
				ShopProductProxy drink = GameDatabase.Instance.ShopDB.GetProductById("L_ENERGY_02");
				drink.UpdateItemStatus(ChallengeClient.Now);
				// A drink that cost nothing would let this loop run forever; this assert stops it
				// instead.
				Assert.True(drink.price.gems > 0);
				// The callback is null because the buy command is built and sent by hand below;
				// BeginPurchase is used for the price it records in LastPrice.
				GameActivities.BeginPurchase(drink.price, null);
				var buy = new ShopItemBuy(drink);
				buy.SetArg("character_id", boxer.id);
				buy.SetArg("cost.gems", GameActivities.LastPrice.gems);
				f.Run(buy);
				// Applies the server's returned balance, so the client's gems drop as they do when
				// the shop buys.
				GameActivities.ApplyPriceCost("EnergyShop", boxer.Weight, ServerBalance.ParseFromJSON(buy.GetJsonObject()));
			}
			int gems = PlayerData.Instance.Credits.Gems;
			requests = f.Server.Requests;
			dialog = HealNow(boxer);
			Assert.True(UICamera.Click(dialog.btnSkip));
			Assert.True(f.RunUntil(() => GymScene.Alert != null), "no alert");
			Assert.Equal(TextManager.GetFormattedText("TXT_alert_no_bucks", cost), GymScene.Alert);
			Assert.True(boxer.Injured);
			Assert.Equal(gems, PlayerData.Instance.Credits.Gems);
			// Refused for lack of gems on the client, so no request was sent.
			Assert.Equal(requests, f.Server.Requests);
			UICamera.Click(GymScene.AlertClose);

			dialog = HealNow(boxer);
			// Two seconds past the 600 s injury, the expiry closes the dialog without any payment.
			GymScene.Wait(f, 602);
			Assert.True(f.RunUntil(() => !dialog.gameObject.activeInHierarchy), "the dialog stayed");
			Assert.Equal(gems, PlayerData.Instance.Credits.Gems);
		}

		[Fact]
		public void Training_AnInjuryHealsWhenItsRecoveryTimeHasPassed()
		{
			Character boxer = GymScene.Start(f);
			Injure(boxer, 600);
			// 590 of 600 seconds: still injured. Eleven more bring the clock to 601, past
			// recovery.
			GymScene.Wait(f, 590);
			PlayerLoop.Run(3);
			Assert.True(boxer.Injured);

			GymScene.Wait(f, 11);
			Assert.True(f.RunUntil(() => !boxer.Injured), "the boxer did not heal");
			// Healing also clears the injury's severity.
			Assert.Null(boxer.InjurySeverity);
		}

		[Fact]
		public void Training_ABoxerOnSaleNeitherRechargesNorHeals()
		{
			Character boxer = GymScene.Start(f);
			StartTraining(Training(boxer, "TRA_WEIGHTS"), boxer);
			int energy = boxer.energy.value;
			Injure(boxer, 60);
			// On sale, as the market's sale marks the boxer.
			boxer.isOnSale = true;

			// Three full recharge periods pass, and the 60 s injury is long over, yet neither
			// recovers while the boxer is on sale.
			GymScene.Wait(f, boxer.energy.rate * 3);
			PlayerLoop.Run(5);
			Assert.Equal(energy, boxer.energy.value);
			Assert.True(boxer.Injured);

			boxer.isOnSale = false;
			// Once off sale, both pending recoveries happen without any further wait on the clock.
			Assert.True(f.RunUntil(() => !boxer.Injured && boxer.energy.value == boxer.energy.maxValue), "the boxer back in the gym did not recover");
		}

		[Fact]
		public void Training_TrainButtonOpensTheTrainings_NotWhenTrainingRunsTooFarAheadOrAChallengeRuns()
		{
			Character boxer = GymScene.Start(f);
			GameObject trainings = GymScene.TrainingScreens(GymScene.Root).gameObject;
			GameObject train = GymScene.TrainButton(boxer, trainings);
			GymScene.Tap(f, train);
			Assert.True(f.RunUntil(() => trainings.activeSelf), "the trainings did not open");
			Assert.Null(GymScene.Alert);
			// Hidden again, so the later checks see whether the next taps reopen the list.
			trainings.SetActive(false);

			// The training level run ahead of the boxer's level by the lock's delta.
			int xp = boxer.GetTrainingLevel().baseXp;
			// Sets the training XP to the amount for the boxer's level plus the lock delta, which
			// is enough to trigger the lock.
			boxer.GetTrainingLevel().SetCurrentXp(boxer.GetTrainingLevel().GetXpChart().GetXpForLevel(boxer.level + GameDatabase.Instance.Configuration.trainingLockLevelDelta));
			GymScene.Tap(f, train);
			Assert.True(f.RunUntil(() => GymScene.Alert != null), "no alert");
			Assert.Equal(TextManager.GetText("TXT_training_locked"), GymScene.Alert);
			UICamera.Click(GymScene.AlertClose);
			// The saved XP is restored, so the later challenge case is not refused by the lock.
			boxer.GetTrainingLevel().SetCurrentXp(xp);

			ChallengeManager.Instance.LoadMatches(boxer);
			f.RunCommands(1);
			Challenge challenge = ChallengeManager.Instance.GetChallengesArray(boxer)[0];
			// LastPrice is set to the challenge's cost before starting it, as a purchase would set
			// it.
			GameActivities.LastPrice = challenge.Cost;
			ChallengeManager.Instance.StartChallenge(challenge);
			f.RunCommands(1);
			// Waits for any alert raised while the challenge starts to clear, so the next alert
			// comes from the train tap.
			Assert.True(f.RunUntil(() => GymScene.Alert == null), "the alert stayed");
			GymScene.Tap(f, train);
			Assert.True(f.RunUntil(() => GymScene.Alert != null), "no alert");
			Assert.Equal(TextManager.GetText("TXT_alert_training_disabled"), GymScene.Alert);
			// Extra frames show the list stays closed rather than opening after the alert.
			PlayerLoop.Run(10);
			Assert.False(trainings.activeSelf);
		}
	}
}
