/*
 * Drives the career screens end to end without prefabs. Boot and Player build the persistent game
 * objects and a signed-in player against ServerFixture. Scene and the view builders make
 * GameObject trees whose names, child order and component fields match what the screen scripts
 * look up. Each fact then clicks through UICamera, sends the scene's button messages, or calls the
 * managers directly, and Until pumps the fixture until a condition holds. The order matters:
 * server cells set with Category come before the player and the first load, Player comes before
 * Scene, and Roster comes only after Scene, because it fills the boxersView node that Scene makes.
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
	// The career: the fight tab's screens (challenge loading and list, match selection, match and challenge
	// results) and the gym roster, built as their prefabs hold them, driven by the clicks NGUI delivers and the
	// messages the scene's buttons send, against the server stand-in.
	public class CareerTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance of this class for each fact and calls Dispose after it, so
		/// every test gets its own fixture and server data.
		/// </summary>
		readonly ServerFixture f = new ServerFixture();
		/// <summary>
		/// These fields are null until Scene (and ListView, for rows) assigns them. The helpers
		/// that read them must therefore run after Scene.
		/// </summary>
		TournamentChallengesController fight;
		GameObject list, matchSelection, matchResults, challengeResults, beltView, boxersView, alert, quickSkip, quickAction;
		UIArrayListWrapped rows;
		FeatureLockCondition market;

		public void Dispose()
		{
			f.Dispose();
		}

		// The boot scene's objects kept across scenes: the game manager (its Awake registered the services the
		// fixture started once, so the fields Awake sets are set here and it stays asleep) and the tutorial.
		static void Boot()
		{
			var game = new GameObject("GameManager");
			// The object is deactivated before AddComponent so that Unity does not call the
			// manager's Awake when the component is added.
			game.SetActive(false);
			GameManager manager = game.AddComponent<GameManager>();
			manager.AtlasDB = ScriptableObject.CreateInstance<AtlasDatabase>();
			// _gameEvents and _instance are private, so they are written by reflection: a fresh
			// GameEvents on the manager, and the manager itself in the static field, which needs
			// no target object.
			typeof(GameManager).GetField("_gameEvents", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, new GameEvents());
			typeof(GameManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, manager);
			// Tutorial is added to an active object, so its Awake runs at once.
			new GameObject("Tutorial").AddComponent<Tutorial>();
		}

		// A returning player: signed in, synced, one hired boxer, both tutorials done.
		Character Player()
		{
			// Boot has to come first so the singletons exist before signing in, syncing and
			// hiring. The two tutorials are then marked completed only locally, on the synced
			// PlayerData.
			Boot();
			f.SignIn();
			f.Sync();
			Character boxer = f.Hire();
			TutorialStatus tutorial = PlayerData.Instance.Tutorial;
			tutorial.mainTutorial.Completed();
			tutorial.secondTutorial.Completed();
			return boxer;
		}

		// A cell of the server's challenge category for level-1 boxers (challenges are made from it on the first list).
		void Category(string column, string value)
		{
			var table = f.Server.Data.Categories;
			// LINQ First throws if no row has "CAT_LEVEL_1" in column 0. The value is written as
			// text into the named column. It only takes effect for challenges loaded afterwards,
			// which is why tests call this before Player and Load.
			table.Rows.First(r => r[0] == "CAT_LEVEL_1")[table.Col(column)] = value;
		}

		static GameObject Node(string name, Transform parent, bool active = true)
		{
			var go = new GameObject(name);
			// A node takes its parent's layer at the moment it is created, or "UI_Main" when it
			// has no parent. A later change to the parent's layer therefore reaches only children
			// created after that change.
			go.layer = parent != null ? parent.gameObject.layer : LayerMask.NameToLayer("UI_Main");
			if (parent != null) go.transform.parent = parent;
			// Activation is set last, after the parent is assigned. Nodes made with active false
			// stay asleep until a screen script or a test turns them on.
			go.SetActive(active);
			return go;
		}

		static GameObject Label(string name, Transform parent)
		{
			GameObject go = Node(name, parent);
			go.AddComponent<UILabel>();
			return go;
		}

		static T Add<T>(string name, Transform parent) where T : Component
		{
			return Node(name, parent).AddComponent<T>();
		}

		static GameObject Button(string name, Transform parent, bool skinned = false)
		{
			GameObject go = Node(name, parent);
			// The BoxCollider is what UICamera's raycast hits, so without it a click on the button
			// reaches nothing.
			go.AddComponent<BoxCollider>();
			// Both kinds are held as UIImageButtonEx, so a skinned button is still found by later
			// GetComponent<UIImageButtonEx> calls. The Background sprite is its target, and the
			// Label child is what Text reads.
			UIImageButtonEx button = skinned ? go.AddComponent<UIImageButtonSkinned>() : go.AddComponent<UIImageButtonEx>();
			button.target = Add<UISprite>("Background", go.transform);
			Label("Label", go.transform);
			return go;
		}

		static void Price(Transform parent)
		{
			// Every price block has the same four children by name, so lookups such as "txt_coins"
			// or "price/txt_coins" find them under any parent.
			Label("txt_coins", parent);
			Add<UISprite>("img_ico_coins", parent);
			Label("txt_dollars", parent);
			Add<UISprite>("img_ico_dollars", parent);
		}

		static void Level(string name, Transform parent)
		{
			var bar = Add<LevelBar>(name, parent);
			// The bar's value points at its own txt_level label child.
			bar.value = Label("txt_level", bar.transform).GetComponent<UILabel>();
		}

		static void Title(GameObject view)
		{
			var title = view.AddComponent<ChallengePageTitle>();
			title.pageTitle = Label("txt_title", view.transform);
			title.pageTitle2 = Label("txt_title2", view.transform);
		}

		static string Text(GameObject go)
		{
			// Unity's GetComponentInChildren checks the object itself first and then its active
			// children. A label object therefore returns its own text, and a button returns the
			// text of its Label child.
			return go.GetComponentInChildren<UILabel>().text;
		}

		static void Camera(Transform parent)
		{
			GameObject go = Node("Camera", parent);
			// Each camera's culling mask and event mask are both 1 << layer, so it draws and
			// receives clicks only on its own layer. For example, layer n gives a mask with only
			// bit n set.
			go.AddComponent<Camera>().cullingMask = 1 << go.layer;
			go.AddComponent<UICamera>().eventReceiverMask = 1 << go.layer;
		}

		// The menu scene's objects the career screens use: music, the UI manager with its cameras, black screen and alert, the UI root with the shared
		// dialogs, the bonus animations, the main menu's shortcut components and tab bar, then the fight screens.
		void Scene(bool matchList = false)
		{
			var music = new GameObject("JukeBox");
			music.AddComponent<AudioSource>();
			music.AddComponent<JukeBox>();

			GameObject managerObject = Node("UIManager", null);
			// The manager object has no parent, so it and its first camera are on UI_Main.
			UIManager ui = managerObject.AddComponent<UIManager>();
			Camera(managerObject.transform);
			GameObject top = Node("TopUI", managerObject.transform);
			// The layer is switched before the camera is added under it, so this second camera
			// covers UI_Top.
			top.layer = LayerMask.NameToLayer("UI_Top");
			Camera(top.transform);
			ui.Top_UI = top;
			// The spinner, loading screen, black screen and alert all start inactive. The tests
			// read the alert's and black screen's active state as the signal that the screen
			// scripts opened or closed them.
			Node("black_bg", top.transform, false);
			ui.uiSpinner = Node("Spinner", top.transform, false);
			ui.loadingScreen = Node("LoadingScreen", top.transform, false);
			GameObject black = Node("BlackScreen", top.transform, false);
			black.AddComponent<UIBlackScreen>();
			Label("txt_hint", black.transform);
			alert = Node("DialogAlert", top.transform, false);
			var dialog = alert.AddComponent<UIDialog>();
			// The dialog's message label is what AlertText reads, and btnCancel is what the tests
			// click to dismiss an alert.
			dialog.text = Label("Message", alert.transform).GetComponent<UILabel>();
			dialog.btnCancel = Button("ibtn_cancel", alert.transform);
			dialog.btn1 = Button("ibtn_opt1", alert.transform);
			dialog.btn2 = Button("ibtn_opt2", alert.transform);
			Node("black_bg", alert.transform, false);
			ui.dialogAlert = alert;

			GameObject root = Node("UIRoot", null);
			// The root is tagged "UI_Root" and holds the shared dialogs, the bonus animations and
			// the fight screens.
			root.tag = "UI_Root";
			// The shared dialogs lock the main layer's input while open, so they sit on the top layer.
			GameObject dialogs = Node("dialogs", root.transform);
			dialogs.layer = LayerMask.NameToLayer("UI_Top");
			// The dialog starts inactive. QuickUnlockDialog waits for it to turn on, then reads
			// its cost text and clicks its Skip button.
			quickSkip = Node("QuickSkipDialog", dialogs.transform, false);
			var skip = quickSkip.AddComponent<QuickSkipDialog>();
			skip.btnCancel = Button("Cancel", quickSkip.transform);
			skip.btnSkip = Button("Skip", quickSkip.transform);
			skip.btnReduce = Button("Reduce", quickSkip.transform);
			skip.text = Label("txt_text", quickSkip.transform).GetComponent<UILabel>();
			skip.time = Label("txt_time", quickSkip.transform).GetComponent<UILabel>();
			skip.cost = Label("txt_cost", quickSkip.transform).GetComponent<UILabel>();
			skip.skipText = Label("txt_skip", quickSkip.transform).GetComponent<UILabel>();
			skip.reductionText = Label("txt_reduce", quickSkip.transform).GetComponent<UILabel>();
			quickAction = Node("QuickActionDialog", dialogs.transform, false);
			var action = quickAction.AddComponent<CompleteActivityDialog>();
			action.txtMessage = Label("txt_message", quickAction.transform).GetComponent<UILabel>();
			// The confirm dialog's price subtree is read through the path "price/txt_coins" in the
			// rematch test.
			action.price = Node("price", quickAction.transform);
			Price(action.price.transform);
			action.btnConfirm = Button("ibtn_confirm", quickAction.transform);
			action.btnCancel = Button("ibtn_cancel", quickAction.transform);

			var bonus = Node("BonusAnimations", root.transform).AddComponent<BonusAnimations>();
			bonus.panel = bonus.gameObject.AddComponent<UIPanel>();
			// The bonus template has no parent and starts inactive, so it serves as a prefab to
			// copy rather than a visible object.
			bonus.bonusPrefab = Node("Bonus", null, false);
			Node("bg", bonus.bonusPrefab.transform);
			Add<UISprite>("img", bonus.bonusPrefab.transform);
			Add<ParticleSystem>("fx", bonus.bonusPrefab.transform);
			bonus.cashPanel = Node("CashPanel", root.transform);
			Add<UISprite>("img_ico_coins", Node("coins", bonus.cashPanel.transform).transform);
			Add<UISprite>("img_ico_dollars", Node("dollars", bonus.cashPanel.transform).transform);

			// The gym screen starts inactive. The boxers tab's ActivateScreen or
			// MainMenu.GoToBoxers turns it on, and the lost-challenge test waits for that.
			boxersView = Node("Boxers", root.transform, false);
			GameObject menu = Node("MainMenu", root.transform);
			MainMenu main = menu.AddComponent<MainMenu>();
			// The component is disabled, so Unity runs its Awake but not its Start or Update. The
			// menubar below is disabled the same way.
			main.enabled = false;
			menu.AddComponent<NotEnoughEnergy>();
			menu.AddComponent<NotEnoughCredits>();
			menu.AddComponent<TrainingShortcut>();
			GameObject bar = Node("Menubar", menu.transform);
			main.menubar = bar.AddComponent<Menubar>();
			main.menubar.enabled = false;
			main.menubar.menu1 = Node("menu", bar.transform);
			GameObject tab = Button("tab_boxers", main.menubar.menu1.transform);
			tab.AddComponent<ActivateScreen>().screen = boxersView;
			// Each tab is made by Button, so it has a collider, a Background sprite and a Label.
			tab.AddComponent<ButtonActiveCondtion>().button = tab;
			tab = Button("tab_fight", main.menubar.menu1.transform);
			tab.AddComponent<FightTab>().button = tab;
			// The fight tab's counter, refreshed whenever the bar shows, counts the boxer's running challenges.
			var note = Add<ArenaPendindEventsCounter>("arena_count", tab.transform);
			Label("txt_count", note.transform);
			note.RefreshNote();
			// Only the market tab is kept in a field. Its lock sprite and button are checked
			// before and after the unlock.
			market = LockedTab("tab_market", GameFeature.MARKET, main.menubar.menu1.transform);
			LockedTab("tab_betting", GameFeature.BETTING, main.menubar.menu1.transform);

			GameObject screen = Node("TournamentChallenges", root.transform);
			fight = screen.AddComponent<TournamentChallengesController>();
			fight.tournamentListView = Node("TournamentList", screen.transform, false);
			fight.tournamentView = Node("Tournament", screen.transform, false);
			fight.challengePresentation = Node("Presentation", screen.transform, false);
			fight.beltUnlockedView = beltView = Node("BeltUnlocked", screen.transform, false);
			fight.boxerLevelUp = Node("LevelUp", screen.transform, false);
			// Only Scene(true) builds a working match list with its controller and row prefab.
			// Otherwise match selection is a bare inactive node, and the tests only watch whether
			// it becomes active.
			fight.matchSelectionView = matchSelection = matchList ? MatchListView(screen.transform) : Node("MatchSelection", screen.transform, false);
			// Every fight view is created inactive. The controller's own logic decides which one
			// is shown.
			fight.challengeLoading = LoadingView(screen.transform);
			fight.challengeListView = list = ListView(screen.transform);
			fight.matchResultsView = matchResults = MatchResultsView(screen.transform);
			fight.challengeResultsView = challengeResults = ChallengeResultsView(screen.transform);
		}

		static FeatureLockCondition LockedTab(string name, GameFeature feature, Transform parent)
		{
			// The lock condition sits on a normal button. With showTipMessageOnDisabled, clicking
			// the locked tab brings up the locked-feature alert the market test expects.
			var tab = Button(name, parent).AddComponent<FeatureLockCondition>();
			tab.feature = feature;
			tab.button = tab.gameObject;
			tab.showTipMessageOnDisabled = true;
			tab.imgLock = Add<UISprite>("img_lock", tab.transform);
			return tab;
		}

		static GameObject LoadingView(Transform parent)
		{
			GameObject view = Node("ChallengeLoading", parent, false);
			Title(view);
			var loading = view.AddComponent<ChallengeLoading>();
			GameObject panel = Node("panel", view.transform);
			// NGUI's clipRange holds the clip centre in x and y and its size in z and w, here 1000
			// by 4000 around the panel's origin.
			panel.AddComponent<UIPanel>().clipRange = new Vector4(0f, 0f, 1000f, 4000f);
			GameObject grid = Node("matches", panel.transform);
			grid.AddComponent<UIGrid>();
			// There are three loading rows, each with the same four labels, a head texture and a
			// level bar. Their transform parent becomes the loading screen's matches container.
			for (int i = 0; i < 3; i++)
			{
				GameObject row = Node("row" + i, grid.transform);
				row.AddComponent<ChallengeLoadingRow>();
				row.AddComponent<TextRelativeLayout>();
				foreach (string label in new[] { "txt_match", "txt_name", "txt_gym", "txt_gym_name" })
					Label(label, row.transform);
				Add<SnapTexture>("tex_head", row.transform);
				Level("level", row.transform);
			}
			loading.matches = grid.transform;
			loading.rightAnchor = Node("anchor", view.transform);
			return view;
		}

		GameObject ListView(Transform parent)
		{
			GameObject view = Node("ChallengeList", parent, false);
			var controller = view.AddComponent<ChallengeListController>();
			controller.pageTitle = Label("txt_title", view.transform);
			controller.scrollView = Node("scroll", view.transform);
			Button("ibtn_close", Node("SubMenuBtnRow", view.transform).transform);
			// The wrapped list gets exactly three row children here. The tests read
			// rows.transform's children directly and expect that count to stay 3.
			controller.listView = rows = Add<UIArrayListWrapped>("rows", controller.scrollView.transform);
			for (int i = 0; i < 3; i++)
			{
				GameObject row = Node("row" + i, rows.transform);
				var item = row.AddComponent<ChallengeListItem>();
				item.btnPlay = Button("ibtn_play", row.transform);
				item.timer = Label("timer", row.transform);
				// The timer starts hidden. Only the row's own script shows it.
				item.timer.SetActive(false);
				item.energy = Node("energy", row.transform);
				// txt_label is created before txt_value, so txt_value is the energy node's child
				// 1. The first fact reads that child to check the "-" + energy cost text.
				item.energy.AddComponent<TextRelativeLayout>();
				Label("txt_label", item.energy.transform);
				Label("txt_value", item.energy.transform);
				item.prizes = Node("prizes", row.transform);
				Price(item.prizes.transform);
				Label("txt_reward", row.transform);
				// Each row has three head slots, and each slot has a texture, a name label and a
				// level bar.
				item.boxerHeads = new GameObject[3];
				for (int k = 0; k < 3; k++)
				{
					item.boxerHeads[k] = Node("head" + k, row.transform);
					Add<SnapTexture>("tex", item.boxerHeads[k].transform);
					Label("txt_boxer_name", item.boxerHeads[k].transform);
					Level("level", item.boxerHeads[k].transform);
				}
				item.txtStatus = Label("txt_status", row.transform);
				item.imageBar = Add<UISprite>("bar", row.transform);
				item.bacground = Add<UISprite>("bg", row.transform);
			}
			return view;
		}

		internal static GameObject MatchResultsView(Transform parent)
		{
			GameObject view = Node("MatchResults", parent, false);
			Title(view);
			var results = view.AddComponent<ChallengeMatchResultsController>();
			results.rounds = Node("rounds", view.transform);
			// Each of the three rounds gets five labels in a fixed order, so child 3 is
			// txt_winner_player. The match-result test reads round 2, child 3 for the KO text,
			// since Fought marks a KO only in the third round of a win.
			for (int r = 0; r < 3; r++)
			{
				Transform round = Node("round" + r, results.rounds.transform).transform;
				foreach (string label in new[] { "txt_round", "img_player", "img_opponent", "txt_winner_player", "txt_winner_opponent" })
					Label(label, round);
			}
			results.txtScore = Label("txt_score", view.transform);
			results.txtPlayerName = Label("txt_player", view.transform);
			results.txtOpponentName = Label("txt_opponent", view.transform);
			// The player_win and opponent_win nodes are left active here. The controller switches
			// them to show who won.
			results.playerWin = Node("player_win", view.transform);
			results.opponentWin = Node("opponent_win", view.transform);
			results.pageMainTitle = Label("txt_main_title", view.transform);
			results.btnProceed = Button("ibtn_proceed", view.transform);
			results.texPlayer = Add<SnapTexture>("tex_player", view.transform).gameObject;
			results.texOpponent = Add<SnapTexture>("tex_opponent", view.transform).gameObject;
			results.roundDetails = Node("round_details", view.transform, false);
			results.matchScore = Add<ChallengeMatchScore>("score", view.transform);
			results.matchScore.scoreDetails = Node("score_details", results.matchScore.transform).transform;
			// The score object's txt_score_value label is found by name in the match-result test,
			// which waits for it to show the stored playerScore.
			results.matchScore.scoreObject = Node("score", results.matchScore.transform);
			Label("txt_score", results.matchScore.scoreObject.transform);
			Label("txt_score_value", results.matchScore.scoreObject.transform);
			results.matchScore.gymPower = Label("gym_power", results.matchScore.transform);
			return view;
		}

		static GameObject ChallengeResultsView(Transform parent)
		{
			GameObject view = Node("ChallengeResults", parent, false);
			Title(view);
			var results = view.AddComponent<ChallengeResultsController>();
			results.matches = Node("matches", view.transform);
			// There are three match blocks, each with a "player" side and an "opp" side. Each side
			// has a name label, a winner sticker, a winner text and a boxer head texture.
			for (int m = 0; m < 3; m++)
			{
				GameObject match = Node("match" + m, results.matches.transform);
				Label("txt_matchName", match.transform);
				foreach (string side in new[] { "player", "opp" })
				{
					Transform t = Node(side, match.transform).transform;
					Label("txt_boxerName", t);
					Node("img_sticker_winner_" + side, t);
					Node("txt_winner", t);
					Add<SnapTexture>("tex", Node("img_ico_boxerhead", t).transform);
				}
			}
			results.challengeStatus = Label("txt_status", view.transform);
			results.pageCity = Node("city", view.transform);
			// Redeem is the only skinned button. The won-challenge test expects its collider to be
			// disabled after one click.
			results.btnRedeem = Button("ibtn_redeem", view.transform, true);
			// The price labels sit directly under the view, so Child(view, "txt_coins") finds them
			// by a one-step path.
			Price(view.transform);
			results.beltProgress = Add<BeltProgress>("belt_progress", view.transform);
			results.beltProgress.icon = Add<UISprite>("icon", results.beltProgress.transform);
			results.beltProgress.txtProgress = Label("txt_progress", results.beltProgress.transform).GetComponent<UILabel>();
			return view;
		}

		// The match selection with its rows (one per match, from the row prefab).
		static GameObject MatchListView(Transform parent)
		{
			GameObject view = Node("MatchSelection", parent, false);
			Title(view);
			var controller = view.AddComponent<ChallengeMatchListController>();
			Button("ibtn_close", Node("SubMenuBtnRow", view.transform).transform);
			// The opponent view is a sibling under the fight screen, not a child of the match
			// selection.
			controller.opponentView = Node("Opponent", parent, false);
			controller.listView = Add<BasicList>("list", view.transform);
			// The row template has no parent and starts inactive. BasicList builds one row per
			// match from it, and the rematch test waits until the count is 1.
			GameObject row = Node("MatchRow", null, false);
			var item = row.AddComponent<ChallengeMatchListItem>();
			item.btnFight = Button("ibtn_fight", row.transform);
			item.btnStats = Button("ibtn_stats", row.transform);
			Add<UISprite>("image", item.btnStats.transform);
			item.txtFight = Label("txt_fight", row.transform);
			item.playerName = Label("txt_player", row.transform);
			item.opponentName = Label("txt_opponent", row.transform);
			item.playerWin = Node("player_win", row.transform);
			item.opponenWin = Node("opponent_win", row.transform);
			item.playerTexture = Node("tex_player", row.transform);
			Add<SnapTexture>("tex", item.playerTexture.transform);
			item.opponentTexture = Node("tex_opponent", row.transform);
			Add<SnapTexture>("tex", item.opponentTexture.transform);
			item.playerItems = ItemBar("player_items", row.transform);
			item.opponentItems = ItemBar("opponent_items", row.transform);
			Level("lvl_player", row.transform);
			Level("lvl_opponent", row.transform);
			// ibtn_change is looked up by name in each built row. It is shown for a rematch and
			// hidden once the opponent has been changed.
			Button("ibtn_change", row.transform);
			controller.listView.itemPrefab = row;
			return view;
		}

		static GameObject ItemBar(string name, Transform parent)
		{
			GameObject bar = Node(name, parent);
			Transform items = Node("items", bar.transform).transform, buttons = Node("buttons", bar.transform).transform;
			// The whole buttons container has a single collider.
			buttons.gameObject.AddComponent<BoxCollider>();
			// There are four item slots, each with an icon and a ConsumableBar, and four matching
			// add slots under buttons with a GrayWidgets and a slot sprite.
			for (int i = 0; i < 4; i++)
			{
				var icon = Add<ChallengeEquipIcon>("item" + i, items);
				icon.icon = Add<UISprite>("icon", icon.transform).gameObject;
				icon.barSmall = Add<ConsumableBar>("bar", icon.transform).gameObject;
				Add<UISprite>("slot", Add<GrayWidgets>("add" + i, buttons).transform);
			}
			return bar;
		}

		// The gym roster on the boxers screen, with its slot prefab, 3D stage and markers.
		BoxerSelection Roster()
		{
			var roster = boxersView.AddComponent<BoxerSelection>();
			roster.scrollView = Node("scroll", boxersView.transform);
			roster.scrollView.AddComponent<UIDraggablePanel>();
			Add<UICenterOnChild>("list", roster.scrollView.transform);
			// The equip and training views go under boxersView's parent, which is the UI root,
			// beside the gym screen rather than inside it.
			roster.equipView = Node("Equip", boxersView.transform.parent, false);
			roster.trainingView = Node("Training", boxersView.transform.parent, false);
			// The 3D stage stays asleep: the gladiator models it loads are art, not in the project.
			roster.stage = Node("Stage", null, false);
			// The stage has no parent and stays inactive. Its Character3DSelection gets a root
			// transform, plus a camera and a light as children.
			roster.stage.AddComponent<Character3DSelection>().rootTransform = Node("root", roster.stage.transform).transform;
			Add<Camera>("CameraLarge", roster.stage.transform);
			Add<Light>("Light", roster.stage.transform);
			roster.trainingSpinner = Add<AttachToObject>("spinner", boxersView.transform).transform;
			roster.injuryObject = Add<AttachToObject>("injury", boxersView.transform).transform;
			roster.injuryObject.gameObject.AddComponent<CharacterInjured>();
			// The boxer texture is nested as boxer/BoxerTexture/tex under the gym screen.
			Add<UITexture>("tex", Add<UIBoxerTexture>("BoxerTexture", Node("boxer", boxersView.transform).transform).transform);

			// The slot template has no parent and starts inactive. It holds both a full layout and
			// an empty layout for each slot.
			GameObject slot = Node("BoxerSlot", null, false);
			var item = slot.AddComponent<CharacterSelectionItem>();
			item.fullSlot = Node("BC_FullSlot", slot.transform).transform;
			// ibtn_equip's label is what the roster test reads to tell the current boxer
			// (TXT_equip) from the others (TXT_select).
			foreach (string button in new[] { "ibtn_equip", "ibtn_stat", "ibtn_train" })
				Button(button, item.fullSlot);
			Transform panel = Node("boxer_info", item.fullSlot).transform, info = Node("info", panel).transform;
			foreach (string label in new[] { "txt_name", "txt_nickname", "txt_category" })
				Label(label, info);
			Level("level", panel);
			Add<BeltsList>("belts", panel);
			Add<StatsPanel>("stats", panel);
			Add<CharacterCareerPanel>("statistics", panel);
			foreach (string note in new[] { "activities", "training_note" })
				Label("txt_count", Add<ActivitiesBubble>(note, item.fullSlot).transform);
			item.emptySlot = Node("BC_EmptySlot", slot.transform).transform;
			Button("ibtn_action", item.emptySlot);
			Price(Node("price", item.emptySlot).transform);
			Label("txt_empty", item.emptySlot);
			// img_lock2 and ibtn_action on empty slots are what the gym-slot test checks against
			// the tutorial and market state.
			foreach (string image in new[] { "img_plus", "img_lock", "img_lock2" })
				Node(image, item.emptySlot);
			roster.boxerItemPrefab = slot;
			return roster;
		}

		// The roster's slot items once the page is built.
		CharacterSelectionItem[] Slots(BoxerSelection roster)
		{
			Transform list = roster.scrollView.transform.Find("list");
			// The roster counts as built once the first slot has data. One more frame runs before
			// the slots are collected in child order.
			Until(() => list.childCount > 0 && list.GetChild(0).GetComponent<CharacterSelectionItem>().data != null, "the roster was not built");
			PlayerLoop.Frame();
			return Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).GetComponent<CharacterSelectionItem>()).ToArray();
		}

		static GameObject Child(Component c, string path)
		{
			// Transform.Find accepts slash paths such as "price/txt_coins". If nothing matches it
			// returns null, and reading .gameObject then throws, which fails the test at that
			// point.
			return c.transform.Find(path).gameObject;
		}

		void Until(Func<bool> condition, string what)
		{
			// RunUntil reports whether the condition came true. If it did not, the assert fails
			// with the message saying what did not happen.
			Assert.True(f.RunUntil(condition), what);
		}

		IList<Challenge> Load(Character boxer)
		{
			// LoadMatches queues the request, and RunCommands(1) runs that single command before
			// the challenges are read back.
			ChallengeManager.Instance.LoadMatches(boxer);
			f.RunCommands(1);
			return ChallengeManager.Instance.GetChallengesArray(boxer);
		}

		// Opens the fight tab as its button does and waits for the challenge list's first row (after the first load's intro).
		ChallengeListItem OpenList()
		{
			// PlayMatch is the call the fight tab's button makes.
			fight.PlayMatch();
			Until(() => list.activeSelf, "the challenge list did not open");
			var item = rows.transform.GetChild(0).GetComponent<ChallengeListItem>();
			// Row 0 is filled once it has a challenge and its Play button carries a
			// UIEventListener, the NGUI component that click handlers are attached through.
			Until(() => item.Descriptor != null && item.btnPlay.GetComponent<UIEventListener>() != null, "the rows were not filled");
			return item;
		}

		// Starts the challenge as the list's Play does once its checks pass.
		void Begin(Challenge challenge)
		{
			// The purchase takes the challenge's cost. StartChallenge runs only in its callback,
			// and one command is then run for it.
			GameActivities.BeginPurchase(challenge.Cost, () => ChallengeManager.Instance.StartChallenge(challenge));
			f.RunCommands(1);
		}

		// The next match as the match selection starts it, then its end as the arena reports it
		// (BoxingSimulation.EnterExitScene): the results kept in the challenge and sent to the server.
		void Fought(Challenge challenge, bool won, int injuries = 0)
		{
			ChallengeManager.Instance.StartMatch(challenge, false);
			f.RunCommands(1);
			ChallengeMatchResults results = challenge.CurrentBattle.results;
			// winner 0 is the player and 1 the opponent. A win scores 300 and a loss 100, and all
			// three rounds go to the same side. Only a won third round is marked as a knockout.
			results.winner = won ? 0 : 1;
			results.injuryFlags = injuries;
			results.playerScore = won ? 300 : 100;
			for (int round = 0; round < 3; round++)
				results.roundResults.Add(new ChallengeRoundResults { winner = results.winner, adversaryKO = won && round == 2 });
			challenge.StoreCurrentMatchResults();
			// Once the results are stored in the challenge, they are serialized to JSON and sent
			// as one ChallengeSetResults for this challenge, boxer and current match.
			f.Run(new ChallengeSetResults(challenge.ChallengeId, challenge.CurrentCharacter.id, challenge.CurrentMatch, op.Serialize(results.ToJSON())));
		}

		// A whole challenge played without its screens: started, its matches fought and confirmed until it is won or
		// lost, then completed.
		void Played(Challenge challenge, bool won)
		{
			Begin(challenge);
			// A lost challenge goes through the loop once, since the condition needs won. A won
			// one is fought and confirmed match by match until is_won, for example twice for a
			// two-match challenge.
			do
			{
				Fought(challenge, won);
				ChallengeManager.Instance.CompleteMatch(challenge);
				f.RunCommands(1);
			}
			while (won && !challenge.is_won);
			ChallengeManager.Instance.CompleteChallenge(challenge);
			f.RunCommands(1);
		}

		// Back from the arena: the match result (opened as the menu does after a fight), Proceed as its button sends
		// it, then the challenge result of a finished challenge.
		ChallengeResultsController ToChallengeResult()
		{
			fight.ShowMatchResults();
			Until(() => matchResults.activeSelf, "the match result did not open");
			// OnProceed is sent with the Proceed button as its argument, as NGUI's button message
			// would send it.
			matchResults.SendMessage("OnProceed", matchResults.GetComponent<ChallengeMatchResultsController>().btnProceed);
			Until(() => challengeResults.activeSelf, "the challenge result did not open");
			// One frame runs after the challenge result shows, before its labels are read.
			PlayerLoop.Frame();
			return challengeResults.GetComponent<ChallengeResultsController>();
		}

		string AlertText()
		{
			Until(() => alert.activeSelf, "no alert");
			// A frame runs before reading, so the dialog has set its message.
			PlayerLoop.Frame();
			return alert.GetComponent<UIDialog>().text.text;
		}

		[Fact]
		public void Career_FightTabLoadsTheChallengesAndPlayStartsOne()
		{
			// The level-1 category's cost is set to 25 before loading, so starting the challenge
			// must take exactly 25 coins.
			Category("cost", "25");
			Character boxer = Player();
			Scene();
			// Coins and energy are taken as a baseline before the list opens, so the final asserts
			// measure only what Play spent.
			int coins = PlayerData.Instance.Credits.Coins, energy = boxer.energy.value;

			ChallengeListItem item = OpenList();
			Challenge challenge = item.Descriptor;
			Assert.Same(ChallengeManager.Instance.GetChallengesArray(boxer)[0], challenge);
			Assert.Equal("-" + challenge.EnergyCost, Text(item.energy.transform.GetChild(1).gameObject));

			Assert.True(UICamera.Click(item.btnPlay));
			Until(() => matchSelection.activeSelf, "the match selection did not open");
			Assert.Same(challenge, ChallengeManager.Instance.GetRunningChallenge(boxer));
			Assert.True(challenge.is_active);
			Assert.False(list.activeSelf);
			Assert.Equal(coins - 25, PlayerData.Instance.Credits.Coins);
			Assert.Equal(energy - challenge.EnergyCost, boxer.energy.value);
		}

		[Fact]
		public void Career_ChallengeAboveTheTrainingLevelOnlyWarns_ShortOfEnergyShowsTheEnergyAlertAndSendsNothing()
		{
			// A minimum level of 3 is above the new boxer's level 1. Play therefore first warns
			// with the training alert, and only after that checks energy.
			Category("minLevel", "3");
			Character boxer = Player();
			Scene();
			ChallengeListItem item = OpenList();
			// The boxer's energy spent elsewhere.
			boxer.UseEnergy(boxer.energy.value);
			// The request count is taken before the click. An unchanged count at the end shows the
			// blocked Play sent nothing to the server.
			int requests = f.Server.Requests;

			Assert.True(UICamera.Click(item.btnPlay));
			Assert.Equal(TextManager.GetFormattedText("TXT_alert_training", 3), AlertText());
			Assert.True(UICamera.Click(alert.GetComponent<UIDialog>().btnCancel));
			// AlertText asserts on its own too. The outer wait lets the energy alert replace the
			// dismissed training alert.
			Until(() => AlertText() == TextManager.GetText("TXT_alert_no_energy"), "no energy alert after the training hint");
			Assert.Equal(requests, f.Server.Requests);
			Assert.Null(ChallengeManager.Instance.GetRunningChallenge(boxer));
		}

		[Fact]
		public void Career_MatchResultIsShownAndProceedGoesToTheNextMatch()
		{
			Character boxer = Player();
			// The second loaded challenge has two matches. Winning its first one leaves a second
			// match to play.
			Challenge challenge = Load(boxer)[1];
			Assert.Equal(2, challenge.NumMatches);
			Begin(challenge);
			Fought(challenge, true);
			// The results are stored before the screens exist, the way they are on coming back
			// from the arena.
			Scene();

			fight.ShowMatchResults();
			Until(() => matchResults.activeSelf, "the match result did not open");
			var view = matchResults.GetComponent<ChallengeMatchResultsController>();
			Assert.True(view.playerWin.activeSelf);
			Assert.False(view.opponentWin.activeSelf);
			Assert.Equal(TextManager.GetText("TXT_winner_ko"), Text(view.rounds.transform.GetChild(2).GetChild(3).gameObject));
			UILabel score = view.matchScore.scoreObject.transform.FindChild("txt_score_value").GetComponent<UILabel>();
			Until(() => score.text == challenge.CurrentResults.playerScore.ToString(), "the match score was not shown");

			matchResults.SendMessage("OnProceed", view.btnProceed);
			Until(() => matchSelection.activeSelf, "the match selection did not come back");
			Assert.False(matchResults.activeSelf);
			// After the first won match, NextMatch is 1 and the challenge is active but neither
			// running, won nor lost.
			Assert.Equal(1, challenge.NextMatch);
			Assert.True(challenge.is_active && !challenge.in_progress && !challenge.is_won && !challenge.is_lost);
			Assert.Equal(1, boxer.career.stats.totalWins);
			Assert.Equal(1, PlayerData.Instance.Stats.GetTotalArenaWins());

			// The second match's result is shown afresh, and its Proceed completes the challenge.
			Fought(challenge, true);
			fight.ShowMatchResults();
			Until(() => matchResults.activeSelf, "the second match result did not open");
			// The opponent label's first line is the opponent's name; the rematch test shows the
			// alias follows after a newline.
			Assert.Equal(challenge.GetMatch(1).Name, Text(view.txtOpponentName).Split('\n')[0]);
			matchResults.SendMessage("OnProceed", view.btnProceed);
			Until(() => challengeResults.activeSelf, "the challenge result did not open");
			Assert.True(challenge.is_won);
		}

		[Fact]
		public void Career_LostMatchEliminatesFromTheChallenge_ProceedTwiceCompletesItOnce()
		{
			Character boxer = Player();
			Challenge challenge = Load(boxer)[1];
			Begin(challenge);
			Fought(challenge, false);
			Scene();
			fight.ShowMatchResults();
			Until(() => matchResults.activeSelf, "the match result did not open");
			var view = matchResults.GetComponent<ChallengeMatchResultsController>();
			Assert.True(view.opponentWin.activeSelf);
			int requests = f.Server.Requests;

			matchResults.SendMessage("OnProceed", view.btnProceed);
			// Proceed is sent twice in a row. The server request count must still rise by exactly
			// one, so the lost challenge is completed once.
			matchResults.SendMessage("OnProceed", view.btnProceed);
			Until(() => challengeResults.activeSelf, "the challenge result did not open");
			Assert.Equal(1, f.Server.Requests - requests);
			Assert.True(challenge.is_lost);
			Assert.Equal(0, challenge.NextMatch);
			Assert.Equal(TextManager.GetText("TXT_eliminated"), Text(challengeResults.GetComponent<ChallengeResultsController>().challengeStatus));
			Assert.Equal(1, PlayerData.Instance.Stats[GameStats.Field.totalLosses]);
			Assert.Equal(0, PlayerData.Instance.Stats.GetTotalArenaWins());
		}

		[Fact]
		public void Career_WonChallengeRedeemsItsPrizeBeltAndXpWithALevelUp()
		{
			// The category is set to a single challenge worth 200 xp and a bronze belt. The redeem
			// asserts then expect level 2, that belt, one more fight item slot and no challenges
			// left.
			Category("challenges", "1");
			Category("xp", "200");
			Category("belt", "BELT_BRONZE");
			Character boxer = Player();
			Challenge challenge = Load(boxer)[0];
			Begin(challenge);
			Fought(challenge, true);
			Scene();

			ChallengeResultsController view = ToChallengeResult();
			ChallengePrize prize = challenge.Reward;
			Assert.Equal(TextManager.GetText("TXT_win"), Text(view.challengeStatus));
			Assert.Equal("+" + prize.coins, Text(Child(view, "txt_coins")));
			int coins = PlayerData.Instance.Credits.Coins, gems = PlayerData.Instance.Credits.Gems, slots = boxer.FightItemSlots;

			Assert.True(UICamera.Click(view.btnRedeem));
			Until(() => beltView.activeSelf, "the belt view did not open");
			Assert.Equal(coins + prize.coins, PlayerData.Instance.Credits.Coins);
			Assert.Equal(gems + prize.gems, PlayerData.Instance.Credits.Gems);
			Assert.Equal(2, boxer.level);
			Assert.Equal(new[] { "BELT_BRONZE" }, boxer.career.belts.unlocked);
			Assert.Equal(slots + 1, boxer.FightItemSlots);
			// 300 is the playerScore that Fought records for a won match.
			Assert.Equal(300, PlayerData.Instance.Scores.GetGlobalScore());
			Assert.True(GameManager.Instance.Events.GetEventForCharacter(GameEvents.BoxerEvent.LEVEL_UP, boxer));
			Assert.Null(ChallengeManager.Instance.GetRunningChallenge(boxer));
			Assert.Empty(ChallengeManager.Instance.GetChallengesArray(boxer));
			Assert.False(view.btnRedeem.GetComponent<Collider>().enabled);
		}

		[Fact]
		public void Career_LostChallengeGivesNoPrize_AQuarterOfTheXpAndTheInjury_ThenTheGym()
		{
			Character boxer = Player();
			Challenge challenge = Load(boxer)[0];
			Begin(challenge);
			// An injury flag of 1 is recorded with the loss. The match is then confirmed before
			// the scene is built, so the fight tab goes straight to the challenge result.
			Fought(challenge, false, 1);
			ChallengeManager.Instance.CompleteMatch(challenge);
			f.RunCommands(1);
			Scene();

			fight.PlayMatch();
			Until(() => challengeResults.activeSelf, "the fight tab did not open the challenge result");
			PlayerLoop.Frame();
			var view = challengeResults.GetComponent<ChallengeResultsController>();
			Assert.Equal(TextManager.GetText("TXT_lose"), Text(view.challengeStatus));
			Assert.False(Child(view, "txt_coins").activeSelf);
			int coins = PlayerData.Instance.Credits.Coins, xp = boxer.GetLevel().baseXp;

			Assert.True(UICamera.Click(view.btnRedeem));
			Until(() => boxersView.activeSelf, "the gym did not open");
			Assert.Equal(coins, PlayerData.Instance.Credits.Coins);
			var categories = f.Server.Data.Categories;
			// A lost challenge grants a quarter of the category's xp, using integer division. For
			// example, 200 xp adds 200 / 4 = 50, and 202 would also add 50.
			Assert.Equal(xp + categories.Int(categories.Rows.First(r => r[0] == "CAT_LEVEL_1"), "xp") / 4, boxer.GetLevel().baseXp);
			Assert.True(boxer.Injured);
			Assert.Equal("minor", boxer.InjurySeverity);
			Assert.True(GameManager.Instance.Events.GetEventForCharacter(GameEvents.BoxerEvent.INJURED, boxer));
			Assert.Null(ChallengeManager.Instance.GetRunningChallenge(boxer));
			Assert.True(challenge.IsLocked(ChallengeClient.Now));
			// After the loss, the challenge stays locked, and its first match counts as a rematch.
			Assert.True(challenge.IsRematch(0));
		}

		// A lost challenge waits locked in the list; tapping it opens the quick unlock dialog.
		QuickSkipDialog QuickUnlockDialog(out Challenge challenge, out ChallengeListItem item)
		{
			Character boxer = Player();
			challenge = Load(boxer)[0];
			// The challenge is lost in full before the scene exists, so the list opens with it in
			// its recovery state.
			Played(challenge, false);
			Scene();
			item = OpenList();
			Assert.Same(challenge, item.Descriptor);
			Assert.True(item.IsRecovery);
			Assert.True(UICamera.Click(item.btnPlay));
			Until(() => quickSkip.activeSelf, "the quick unlock dialog did not open");
			PlayerLoop.Frame();
			return quickSkip.GetComponent<QuickSkipDialog>();
		}

		[Fact]
		public void Career_WonChallengesStayInTheirRows_EveryRowShownThenStartsOnTheServer()
		{
			// The energy cost is set to 0, so the two won challenges and the three lost ones
			// played from the rows never run short of energy.
			Category("energy", "0");
			Character boxer = Player();
			IList<Challenge> challenges = Load(boxer);
			Played(challenges[0], true);
			Played(challenges[1], true);
			Assert.Equal(1, boxer.level);
			Scene();
			OpenList();

			foreach (Transform row in rows.transform)
			{
				ChallengeListItem item = row.GetComponent<ChallengeListItem>();
				Assert.True(item.btnPlay.GetComponent<UIImageButtonEx>().isEnabled);
				// Each row's challenge is lost right after its button is checked. It must end
				// locked, and no server errors may accumulate over all three.
				Played(item.Descriptor, false);
				Assert.True(item.Descriptor.IsLocked(ChallengeClient.Now));
			}
			Assert.Equal(3, rows.transform.childCount);
			Assert.Empty(f.ServerErrors);
		}

		// Just locked, nearly the whole wait is left (the lock's start and end as the server sent them), so the
		// unlock costs the full quick price.
		[Fact]
		public void Career_LockedChallengeIsUnlockedNowForBucks()
		{
			Category("quick", "5");
			Challenge challenge;
			ChallengeListItem item;
			QuickSkipDialog dialog = QuickUnlockDialog(out challenge, out item);
			// The dialog shows the cost as a negative number, so the sign is flipped: "-5" parses
			// to -5, which becomes 5.
			int cost = -int.Parse(dialog.cost.text), gems = PlayerData.Instance.Credits.Gems;
			Assert.Equal(5, cost);
			// With nearly all of the wait left, no reduction is offered, only the full skip.
			Assert.False(dialog.btnReduce.activeSelf);

			Assert.True(UICamera.Click(dialog.btnSkip));
			Until(() => !challenge.IsLocked(ChallengeClient.Now), "the challenge stayed locked");
			Assert.False(quickSkip.activeSelf);
			Assert.Equal(gems - cost, PlayerData.Instance.Credits.Gems);
			Assert.False(item.IsRecovery);
			Assert.Equal(TextManager.GetText("TXT_confirm"), Text(item.btnPlay));
		}

		[Fact]
		public void Career_UnlockingShortOfBucksShowsTheBucksAlertAndSendsNothing()
		{
			// The quick price of 1000 is meant to exceed the player's gems, which the assert below
			// confirms.
			Category("quick", "1000");
			Challenge challenge;
			ChallengeListItem item;
			QuickSkipDialog dialog = QuickUnlockDialog(out challenge, out item);
			int cost = -int.Parse(dialog.cost.text), gems = PlayerData.Instance.Credits.Gems, requests = f.Server.Requests;
			Assert.True(cost > gems);

			Assert.True(UICamera.Click(dialog.btnSkip));
			Assert.Equal(TextManager.GetFormattedText("TXT_alert_no_bucks", cost), AlertText());
			Assert.Equal(requests, f.Server.Requests);
			Assert.Equal(gems, PlayerData.Instance.Credits.Gems);
			Assert.True(challenge.IsLocked(ChallengeClient.Now));
		}

		[Fact]
		public void Career_RematchOpponentIsChangedForItsPrice()
		{
			Character boxer = Player();
			Challenge challenge = Load(boxer)[0];
			Played(challenge, false);
			// The lost challenge is unlocked directly, with the last price set to its quick cost
			// before the call. Beginning it again then makes its first match a rematch, and that
			// opponent is kept for comparison.
			GameActivities.LastPrice = challenge.QuickCost;
			ChallengeManager.Instance.QuickUnlock(challenge, 100, ChallengeClient.Now);
			f.RunCommands(1);
			Begin(challenge);
			Assert.True(challenge.IsRematch(0));
			Character opponent = challenge.GetMatch(0);
			// Scene(true) builds the real match list, so rows are made from the MatchRow template.
			Scene(true);
			fight.PlayMatch();
			var controller = matchSelection.GetComponent<ChallengeMatchListController>();
			Until(() => controller.listView.Count == 1, "the match rows were not built");
			GameObject row = controller.listView.GetItem(0);
			Assert.True(Child(row.transform, "ibtn_change").activeSelf);
			int coins = PlayerData.Instance.Credits.Coins;

			// This is the message the scene's change button sends to the match selection.
			matchSelection.SendMessage("OnChangeOpponent");
			Until(() => quickAction.activeSelf, "the change dialog did not open");
			PlayerLoop.Frame();
			// The confirm dialog shows the change price as "-" plus the coins of QuickChangeCost.
			Assert.Equal("-" + challenge.QuickChangeCost.coins, Text(Child(quickAction.transform, "price/txt_coins")));
			Assert.True(UICamera.Click(quickAction.GetComponent<CompleteActivityDialog>().btnConfirm));
			Until(() => challenge.GetMatch(0) != opponent, "the opponent was not changed");
			PlayerLoop.Frame();
			Assert.False(challenge.IsRematch(0));
			Assert.Equal(coins - challenge.QuickChangeCost.coins, PlayerData.Instance.Credits.Coins);
			Assert.False(Child(row.transform, "ibtn_change").activeSelf);
			// The row's opponent label becomes the new opponent's name, a newline, then the alias
			// in double quotes.
			Assert.Equal(challenge.GetMatch(0).Name + "\n\"" + challenge.GetMatch(0).Alias + "\"", Text(Child(row.transform, "txt_opponent")));
			Assert.False(UIManager.Instance.Top_UI.transform.Find("BlackScreen").gameObject.activeSelf);
		}

		[Fact]
		public void Career_GymRosterMakesAnotherBoxerCurrent()
		{
			Character first = Player();
			// A second boxer is hired, so the roster has two full slots to switch between.
			Character second = f.Hire("MIDDLE");
			Scene();
			BoxerSelection roster = Roster();
			MainMenu.GetInstance().GoToBoxers();
			CharacterSelectionItem[] slots = Slots(roster);
			CharacterSelectionItem firstSlot = slots.Single(s => s.data.character == first), secondSlot = slots.Single(s => s.data.character == second);
			Assert.Equal(TextManager.GetText("TXT_equip"), Text(Child(firstSlot.fullSlot, "ibtn_equip")));
			Assert.Equal(TextManager.GetText("TXT_select"), Text(Child(secondSlot.fullSlot, "ibtn_equip")));

			Assert.True(UICamera.Click(Child(secondSlot.fullSlot, "ibtn_equip")));
			Assert.Same(second, CharacterManager.CurrentCharacter());
			Assert.Equal(TextManager.GetText("TXT_select"), Text(Child(firstSlot.fullSlot, "ibtn_equip")));
			Assert.Equal(TextManager.GetText("TXT_equip"), Text(Child(secondSlot.fullSlot, "ibtn_equip")));
			// The selection is reloaded to check that the choice of current boxer persists and is
			// not just held in memory.
			CharacterManager.Instance.LoadSelection();
			Assert.Same(second, CharacterManager.CurrentCharacter());
		}

		[Fact]
		public void Career_GymSlotsWaitForTheTutorialAndTheMarket()
		{
			// This is like Player but without completing the tutorials, so the slots show their
			// tutorial-locked state.
			Boot();
			f.SignIn();
			f.Sync();
			f.Hire();
			Scene();
			BoxerSelection roster = Roster();
			MainMenu.GetInstance().GoToBoxers();
			CharacterSelectionItem[] slots = Slots(roster);
			Assert.False(Child(slots[0].fullSlot, "ibtn_equip").GetComponent<UIImageButtonEx>().isEnabled);
			Assert.False(Child(slots[0].fullSlot, "ibtn_train").activeSelf);
			Assert.True(Child(slots[1].emptySlot, "img_lock2").activeSelf);
			// Slots are indexed from 0, so index GymSlotCount is the first slot past the owned
			// ones. For example, a count of 2 checks slots[2], whose action button must be hidden.
			Assert.False(Child(slots[PlayerData.Instance.GymSlotCount].emptySlot, "ibtn_action").activeSelf);

			Assert.True(UICamera.Click(Child(slots[1].emptySlot, "ibtn_action")));
			Assert.Equal(TextManager.GetFormattedText("TXT_feature_locked", GameDatabase.Instance.Configuration.marketUnlockVictories), AlertText());
		}

		[Fact]
		public void Career_FirstArenaWinUnlocksTheMarketTab()
		{
			Character boxer = Player();
			Challenge challenge = Load(boxer)[0];
			Begin(challenge);
			Fought(challenge, true);
			Scene();
			PlayerLoop.Frame();
			// Before the first arena win is redeemed, the market tab still shows its lock.
			// Clicking it gives the locked-feature alert, which is dismissed before moving on.
			Assert.True(market.imgLock.gameObject.activeSelf);
			Assert.True(UICamera.Click(market.gameObject));
			Assert.Equal(TextManager.GetFormattedText("TXT_feature_locked", GameDatabase.Instance.Configuration.marketUnlockVictories), AlertText());
			UICamera.Click(alert.GetComponent<UIDialog>().btnCancel);

			Assert.True(UICamera.Click(ToChallengeResult().btnRedeem));
			// Redeeming the first won challenge unlocks the market, leaves betting locked, and
			// flags the market unlock for notification.
			Until(() => PlayerData.Instance.Features.IsUnlocked(GameFeature.MARKET), "the market stayed locked");
			Assert.True(PlayerData.Instance.Features.ShouldNotifyUnlockedFeature(GameFeature.MARKET));
			Assert.True(PlayerData.Instance.Features.IsLocked(GameFeature.BETTING));

			// The menu's start flow, back at its top, plays the unlock on the tab.
			GameEventsTrigger.ShowFeatureUnlockedTutor(GameFeature.MARKET);
			PlayerLoop.Frame();
			Assert.False(market.imgLock.gameObject.activeSelf);
			Assert.True(market.GetComponent<UIImageButtonEx>().enabled);
			Assert.False(PlayerData.Instance.Features.ShouldNotifyUnlockedFeature(GameFeature.MARKET));
		}
	}
}
