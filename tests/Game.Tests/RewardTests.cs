/*
 * Drives the game's reward screens end to end against a server fixture. MenuScene builds the
 * shared menu objects in code; each test signs in and syncs, builds its screen on top, taps
 * buttons with UICamera.Click and advances frames until the expected state appears. The tests
 * cover the start-of-session flow (install bonus, daily chain, announcement, ended season, feature
 * unlock), bucks bought in the credits shop and mission redemption. Each one checks the credits
 * just after the tap and again after a full resync from the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using OnePF;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The menu scene's shared objects as the tests of the menu screens build them: the UI manager with its
	// top layer, dialogs and loading screen, the UI root, the game manager, tutorial, jukebox, bonus
	// animations and the cash panel.
	static class MenuScene
	{
		/// <summary>
		/// Layer of UI_Main, which Node gives to nodes made without a parent; Menu sets it, so a
		/// Node made before Menu runs gets layer 0.
		/// </summary>
		static int s_Layer;

		public static GameObject Root;
		public static CashPanel Cash;

		// The boot scene's GameManager: its Awake and Start (services, state machine, boot) ran in the
		// fixture's place, so it stands inactive with what its Awake sets (instance, state machine with no
		// state, events, notifications), and each frame calls its Update and LateUpdate as the engine would.
		sealed class GameLoop : MonoBehaviour
		{
			public GameObject game;
			void Update() { game.SendMessage("Update"); }
			void LateUpdate() { game.SendMessage("LateUpdate"); }
		}

		/// <summary>
		/// Builds in dependency order: the game manager first, then the UI manager with its two
		/// cameras and top-layer popups, then the UI root and what hangs from it. Root and Cash are
		/// set here and read by the other helpers and by the tests, so Menu must run before any of
		/// them.
		/// </summary>
		public static GameObject Menu()
		{
			s_Layer = LayerMask.NameToLayer("UI_Main");
			var gm = new GameObject("GameManager");
			// Deactivated before AddComponent, so Unity holds back GameManager's Awake and Start;
			// the fields they would have set are filled by reflection below.
			gm.SetActive(false);
			GameManager game = gm.AddComponent<GameManager>();
			game.AtlasDB = ScriptableObject.CreateInstance<AtlasDatabase>();
			// The private static _instance is pointed at this component, so code that reads the
			// game manager's singleton finds it even though its Awake never ran.
			typeof(GameManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, game);
			foreach (var field in new[] { "_gameFsm", "_gameEvents", "_notifications" })
			{
				FieldInfo fi = typeof(GameManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
				// FSMSystem needs the game as a constructor argument; the other field types are
				// made with their parameterless constructors, so Activator throws if either lacks
				// one.
				fi.SetValue(game, fi.FieldType == typeof(FSMSystem) ? new FSMSystem(game) : Activator.CreateInstance(fi.FieldType));
			}
			new GameObject("GameLoop").AddComponent<GameLoop>().game = gm;

			GameObject managerObject = Node("UIManager", null);
			UIManager manager = managerObject.AddComponent<UIManager>();
			// The camera node copies managerObject's UI_Main layer, and its culling and event
			// masks hold only that bit, so this camera draws and takes clicks only for UI_Main
			// objects.
			Camera(managerObject);
			// top's layer is set before Camera(top) and before its children are made, because Node
			// copies a parent's layer only at creation; in the other order the top camera and
			// popups would stay on UI_Main.
			GameObject top = Node("TopUI", managerObject);
			top.layer = LayerMask.NameToLayer("UI_Top");
			Camera(top);
			manager.Top_UI = top;
			Hide(Node("black_bg", top));
			manager.uiSpinner = Hide(Node("Spinner", top));
			manager.loadingScreen = Hide(Node("LoadingScreen", top));
			manager.loadingScreen.AddComponent<MainLoadingScreen>().hintLabel = Label(manager.loadingScreen, "Hint");
			GameObject dialog = Hide(Node("DialogAlert", top));
			UIDialog alert = dialog.AddComponent<UIDialog>();
			alert.text = Label(dialog, "Message");
			alert.btnCancel = Button(dialog, "ibtn_cancel");
			alert.btn1 = Button(dialog, "ibtn_opt1");
			alert.btn2 = Button(dialog, "ibtn_opt2");
			manager.dialogAlert = dialog;

			Root = Node("UIRoot", null);
			Root.tag = "UI_Root";
			Tutorial tutorial = new GameObject("Tutorial").AddComponent<Tutorial>();
			// Both panels are Buttons so that CloseTutor can click them; they start hidden, and
			// CloseTutor reads activeSelf to find the one showing.
			tutorial.tutorPanel = Hide(Button(top, "TutorPanel"));
			tutorial.helpPanel = Hide(Button(top, "HelpPanel"));
			// The AudioSource is passed to the GameObject constructor, so it already exists when
			// JukeBox is added.
			new GameObject("JukeBox", typeof(AudioSource)).AddComponent<JukeBox>();

			var bonus = Node("BonusAnimations", Root).AddComponent<BonusAnimations>();
			bonus.panel = bonus.gameObject.AddComponent<UIPanel>();
			// Made with new GameObject rather than Node, so the prefab and its bg, img and fx
			// children keep the default layer instead of UI_Main.
			bonus.bonusPrefab = Hide(new GameObject("bonus"));
			Node("bg", bonus.bonusPrefab);
			Node("img", bonus.bonusPrefab).AddComponent<UISprite>();
			Node("fx", bonus.bonusPrefab).AddComponent<ParticleSystem>();
			GameObject cash = Node("CashPanel", Root);
			Cash = cash.AddComponent<CashPanel>();
			Cash.coinsBtn = Button(cash, "coins");
			Cash.bucksBtn = Button(cash, "dollars");
			Node("img_ico_coins", Cash.coinsBtn);
			Node("img_ico_dollars", Cash.bucksBtn);
			// Each currency effect's label is its button's own txt_value; tests wait on these
			// labels for the coin and bucks totals shown, and gemsFx sits under the dollars button
			// because bucks are counted as Gems.
			Cash.coinsFx = new CurrencyFx { label = Label(Cash.coinsBtn, "txt_value") };
			Cash.gemsFx = new CurrencyFx { label = Label(Cash.bucksBtn, "txt_value") };
			Cash.spawner = Node("spawner", cash).AddComponent<PopupSpawner>();
			bonus.cashPanel = cash;
			return Root;
		}

		// The UI root's dialogs: on the top layer, which the input lock they take leaves clickable.
		public static GameObject Dialogs()
		{
			// The layer is set after Node copied UIRoot's UI_Main, so only children made later,
			// such as the placement dialog and its parts, inherit UI_Top. Each call adds another
			// dialogs node.
			GameObject go = Node("dialogs", Root);
			go.layer = LayerMask.NameToLayer("UI_Top");
			return go;
		}

		// The player out of the main tutorial, as a returning player is.
		public static void TutorialDone()
		{
			PlayerData.Instance.Tutorial.mainTutorial.SetStep(int.MaxValue);
		}

		static void Camera(GameObject parent)
		{
			GameObject go = Node("Camera", parent);
			go.AddComponent<UnityEngine.Camera>().cullingMask = 1 << go.layer;
			go.AddComponent<UICamera>().eventReceiverMask = 1 << go.layer;
		}

		/// <summary>
		/// A new object takes its parent's layer at creation, or s_Layer when it has no parent;
		/// changing the parent's layer later does not reach children that already exist.
		/// </summary>
		public static GameObject Node(string name, GameObject parent)
		{
			var go = new GameObject(name);
			go.layer = parent != null ? parent.layer : s_Layer;
			if (parent != null) go.transform.parent = parent.transform;
			return go;
		}

		public static GameObject Hide(GameObject go)
		{
			go.SetActive(false);
			return go;
		}

		public static UILabel Label(GameObject parent, string name)
		{
			return Node(name, parent).AddComponent<UILabel>();
		}

		public static GameObject Button(GameObject parent, string name)
		{
			GameObject go = Node(name, parent);
			go.AddComponent<BoxCollider>();
			// The collider lets a click hit the object, and the image button drives the sprite on
			// the same object; every Button also gets a child label named text.
			go.AddComponent<UIImageButtonEx>().target = go.AddComponent<UISprite>();
			Label(go, "text");
			return go;
		}

		// A credits-gain widget: coin and buck amounts with their icons.
		public static GameObject Gain(GameObject parent, string name)
		{
			GameObject go = Node(name, parent);
			Label(go, "txt_coins");
			Label(go, "txt_dollars");
			Node("img_ico_coins", go).AddComponent<UISprite>();
			Node("img_ico_dollars", go).AddComponent<UISprite>();
			return go;
		}

		// Taps away the tutor or help message shown, as the player does; false when none is shown.
		public static bool CloseTutor()
		{
			// TutorPanel is checked before HelpPanel, and only the first active one is clicked;
			// the lookup needs Menu to have built both panels under Top_UI.
			foreach (string panel in new[] { "TutorPanel", "HelpPanel" })
			{
				GameObject go = UIManager.Instance.Top_UI.transform.FindChild(panel).gameObject;
				if (go.activeSelf)
					return UICamera.Click(go);
			}
			return false;
		}

		public static string AlertText()
		{
			GameObject dialog = UIManager.Instance.dialogAlert;
			// Gives null while the alert is hidden and its message otherwise, so tests wait for a
			// non-empty value to see the alert open and for null to see it closed.
			return dialog.activeSelf ? dialog.GetComponent<UIDialog>().text.text : null;
		}
	}

	// The reward jobs through their screens: the install and daily bonuses of the start-of-session flow, bucks bought with
	// real money in the credits shop, missions redeemed from their list, the announcements and the offer at the
	// end of the flow.
	public class RewardTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new RewardTests for each test, so each test gets its own ServerFixture,
		/// and Dispose releases it when that test ends.
		/// </summary>
		readonly ServerFixture f = new ServerFixture();

		public void Dispose()
		{
			f.Dispose();
		}

		// The main menu scene: the menu with its menubar (tabs open no screen here) and the reward views it
		// opens in the start-of-session flow.
		sealed class MainMenuScene
		{
			public MainMenu menu;
			public DailyBonusController daily;
			public FirstInstallBonusController install;
			public GameObject friends, placement;
		}

		/// <summary>
		/// menuObject stays hidden while the tabs, bonus popups and placement dialog are wired, and
		/// is activated last, so MainMenu's Awake and OnEnable, which Unity runs on activation,
		/// find every reference already set.
		/// </summary>
		MainMenuScene Menu()
		{
			GameObject root = MenuScene.Menu();
			var s = new MainMenuScene();
			GameObject menuObject = MenuScene.Hide(MenuScene.Node("MainMenu", root));
			s.menu = menuObject.AddComponent<MainMenu>();
			GameObject bar = MenuScene.Node("Menubar", root);
			s.menu.menubar = bar.AddComponent<Menubar>();
			s.menu.menubar.menu1 = MenuScene.Node("menu1", bar);
			s.menu.menubar.deco = MenuScene.Node("deco", bar);
			// The market and betting tabs get a feature lock with its lock image and button; the
			// other three tabs get only an active-state condition. The start-flow test later
			// checks tab_market's lock image, collider and scale.
			foreach (string name in new[] { "tab_gym", "tab_boxers", "tab_fight", "tab_market", "tab_betting" })
			{
				GameObject tab = MenuScene.Node(name, s.menu.menubar.menu1);
				tab.AddComponent<ActivateScreen>();
				tab.AddComponent<ButtonAnim>();
				GameObject button = MenuScene.Button(tab, "btn");
				if (name == "tab_market" || name == "tab_betting")
				{
					var locked = tab.AddComponent<FeatureLockCondition>();
					locked.feature = name == "tab_market" ? GameFeature.MARKET : GameFeature.BETTING;
					locked.imgLock = MenuScene.Node("img_lock", tab).AddComponent<UISprite>();
					locked.button = button;
				}
				else
					tab.AddComponent<ButtonActiveCondtion>().button = button;
			}

			GameObject daily = MenuScene.Hide(MenuScene.Node("DailyBonus", root));
			s.daily = daily.AddComponent<DailyBonusController>();
			s.daily.receiver = menuObject;
			s.daily.scrollList = BonusList<DailyBonusItem>(daily);
			s.menu.dailyReward = daily;
			// friends is a bare hidden object with no controller, so tests only check whether the
			// flow shows it.
			s.friends = MenuScene.Hide(MenuScene.Node("FriendsBonus", root));
			s.menu.friendReward = s.friends;
			GameObject install = MenuScene.Hide(MenuScene.Node("InstallBonus", root));
			s.install = install.AddComponent<FirstInstallBonusController>();
			s.install.receiver = menuObject;
			s.install.scrollList = BonusList<FirstInstallBonusItem>(install);
			s.menu.firstInstallReward = install;
			s.menu.firstAccess = MenuScene.Hide(MenuScene.Node("FirstAccess", root));
			GameObject dialogs = MenuScene.Dialogs();
			// The placement dialog hangs under the top-layer dialogs node; the announcement tests
			// look up txt_text and btn_link by these names.
			s.placement = MenuScene.Hide(MenuScene.Node("PlacementDialog", dialogs));
			s.placement.AddComponent<PlacementDialog>();
			MenuScene.Label(s.placement, "txt_text");
			MenuScene.Button(s.placement, "btn_link");
			menuObject.SetActive(true);
			return s;
		}

		// A bonus popup's list and the bonus its items are made from: title, icon, gain, achieved mark and redeem button.
		static BasicList BonusList<T>(GameObject popup) where T : BonusItem
		{
			// The item prefab is made hidden and with no parent, so it takes s_Layer; the list
			// builds its rows from it, and tests read those rows by index through GetItem.
			var list = MenuScene.Node("list", popup).AddComponent<BasicList>();
			GameObject item = MenuScene.Hide(MenuScene.Node(typeof(T).Name, null));
			var bonus = item.AddComponent<T>();
			bonus.txtTitle = MenuScene.Label(item, "txt_title");
			bonus.icon = MenuScene.Node("img_icon", item).AddComponent<UISprite>();
			bonus.gain = MenuScene.Gain(item, "gain");
			bonus.achieved = MenuScene.Node("achieved", item);
			bonus.btnRedeem = MenuScene.Button(item, "ibtn_redeem");
			list.itemPrefab = item;
			return list;
		}

		static DailyBonusItem DayItem(MainMenuScene s, int day)
		{
			// day is a zero-based index, so 0 is the first day of the chain.
			return s.daily.scrollList.GetItem(day).GetComponent<DailyBonusItem>();
		}

		[Fact]
		public void DailyBonus_TheStartFlowShowsTheChain_TheCurrentDayIsRedeemed_TheFlowGoesOn()
		{
			f.SignIn();
			f.Sync();
			MenuScene.TutorialDone();
			int coins = PlayerData.Instance.Credits.Coins;
			MainMenuScene s = Menu();

			// Frames run until the start flow opens the daily popup and fills its list; two more
			// frames pass before the items are read.
			Assert.True(f.RunUntil(() => s.daily.gameObject.activeSelf && s.daily.scrollList.Count > 0));
			PlayerLoop.Run(2);
			List<RewardManager.Bonus> chain = RewardManager.Instance.DailyChain;
			Assert.Equal(chain.Count, s.daily.scrollList.Count);
			GameObject redeem = DayItem(s, 0).btnRedeem;
			Assert.True(redeem.activeSelf);
			// Only the first day's redeem button is active: with a chain of 7, days 1 to 6 are
			// checked and each must have its button hidden.
			Assert.All(Enumerable.Range(1, chain.Count - 1), day => Assert.False(DayItem(s, day).btnRedeem.activeSelf));
			Assert.False(RewardManager.Instance.ShowDailyChain);

			// The tap closes the daily popup and moves on to the friends popup; the coins grow by
			// exactly the first day's amount and DailyReward is cleared.
			Assert.True(UICamera.Click(redeem));
			Assert.True(f.RunUntil(() => !s.daily.gameObject.activeSelf && s.friends.activeSelf));
			Assert.Equal(coins + chain[0].coins, PlayerData.Instance.Credits.Coins);
			Assert.Null(RewardManager.Instance.DailyReward);
			Assert.False(redeem.activeSelf);
			// The counter label is read through RunUntil, because it is not expected to match the
			// new total on the same frame.
			Assert.True(f.RunUntil(() => MenuScene.Cash.coinsFx.label.text == PlayerData.Instance.Credits.Coins.ToString()));
		}

		// The install reward comes with the session's rewards when the player installed from a friend's invitation:
		// the referral a Facebook deep link carries, which the start screen passes on registering (the stand-in
		// has no deep link, so the test passes one). The start flow shows it first; its redeem claims it on the server.
		[Fact]
		public void InstallBonus_TheStartFlowShowsItFirst_RedeemCreditsItOnce_TheFlowGoesOn()
		{
			// The third argument is the referral, "4242", which comes back below as
			// FbReward.rewardUser.
			f.Client.RegisterNewUser(null, null, "4242");
			Assert.True(f.RunUntil(() => f.Client.LoggedIn));
			f.Sync();
			MenuScene.TutorialDone();
			Assert.Equal("4242", RewardManager.Instance.FbReward.rewardUser);
			RewardManager.Bonus bonus = RewardManager.Instance.FriendInstallBonus;
			// The bonus and the credits are read before the menu exists, so the sums below measure
			// only the redeem.
			int coins = PlayerData.Instance.Credits.Coins, gems = PlayerData.Instance.Credits.Gems;
			MainMenuScene s = Menu();

			Assert.True(f.RunUntil(() => s.install.gameObject.activeSelf && s.install.scrollList.Count > 0));
			PlayerLoop.Run(2);
			// The install popup comes first: the daily popup stays hidden while it is up and opens
			// only after it closes.
			Assert.False(s.daily.gameObject.activeSelf);
			var item = s.install.scrollList.GetItem(0).GetComponent<FirstInstallBonusItem>();
			Assert.Equal(TextManager.GetText("TXT_fb_bonus"), item.txtTitle.text);
			Assert.Equal(UITools.FormatIncString(bonus.coins), item.gain.transform.FindChild("txt_coins").GetComponent<UILabel>().text);

			Assert.True(UICamera.Click(item.btnRedeem));
			// The redeem button hides on the same tap, before any server reply, so the bonus
			// cannot be tapped twice.
			Assert.False(item.btnRedeem.activeSelf);
			Assert.True(f.RunUntil(() => !s.install.gameObject.activeSelf && s.daily.gameObject.activeSelf));
			Assert.Null(RewardManager.Instance.FbReward);
			Assert.Equal(coins + bonus.coins, PlayerData.Instance.Credits.Coins);
			Assert.Equal(gems + bonus.gems, PlayerData.Instance.Credits.Gems);
			// A full resync from the server gives the same totals, so the bonus was credited once:
			// not lost and not added again.
			f.Run(PlayerData.Instance.Syncronize());
			Assert.Equal(coins + bonus.coins, PlayerData.Instance.Credits.Coins);
			Assert.Equal(gems + bonus.gems, PlayerData.Instance.Credits.Gems);
		}

		[Fact]
		public void StartFlow_TheAnnouncementShows_ThenTheSeasonThatEndedWhileAwayIsRedeemed_ThenTheMarketUnlockIsAnnounced()
		{
			f.SignIn();
			f.Sync();
			MenuScene.TutorialDone();
			// A season joined in an earlier session has ended meanwhile: the boot's tournament sync finds it over.
			TournamentManager.Instance.Join(null);
			f.RunCommands(1);
			UserTournament season = TournamentManager.Instance.activeTournament;
			// TimeShift is the gap from now to the season's end plus one minute; a season ending
			// in two days gives two days and one minute, which puts the server just past the end
			// when Status runs.
			f.Server.TimeShift = season.endDate - DateTime.UtcNow + TimeSpan.FromMinutes(1);
			TimerManager.Instance.ResetTimers();
			TournamentManager.Instance.Status(null);
			f.RunCommands(1);
			Assert.True(TournamentManager.Instance.IsTournamentOver());
			// Today's bonus already taken.
			RewardManager.Instance.RedeemReward(RewardManager.Instance.DailyReward);
			f.RunCommands(1);
			f.Run(RewardManager.Instance.Syncronize());
			PlayerData.Instance.Features.Unlock(GameFeature.MARKET);
			int coins = PlayerData.Instance.Credits.Coins;
			MainMenuScene s = Menu();

			// The announcement opens while the season is still active and the market unlock is
			// still pending; the default placement carries no link, so btn_link stays hidden.
			Assert.True(f.RunUntil(() => s.placement.activeSelf));
			PlayerLoop.Frame();
			Assert.Equal(TextManager.GetText("TXT_placement_welcome"), s.placement.transform.FindChild("txt_text").GetComponent<UILabel>().text);
			Assert.False(s.placement.transform.FindChild("btn_link").gameObject.activeSelf);
			Assert.False(s.daily.gameObject.activeSelf);
			Assert.False(s.friends.activeSelf);
			Assert.NotNull(TournamentManager.Instance.activeTournament);
			Assert.True(PlayerData.Instance.Features.ShouldNotifyUnlockedFeature(GameFeature.MARKET));

			// Closing the announcement moves the flow on: the ended season is redeemed and credits
			// the last group's reward coins, then the market tab is announced by scaling it up,
			// after which its lock is hidden and its button's collider is enabled.
			s.placement.SendMessage("OnClosed");
			Assert.False(s.placement.activeSelf);
			Assert.True(f.RunUntil(() => TournamentManager.Instance.activeTournament == null));
			TournamentGroup last = season.groups[season.groups.Length - 1];
			Assert.Equal(coins + last.reward.coins, PlayerData.Instance.Credits.Coins);
			Transform market = s.menu.menubar.menu1.transform.FindChild("tab_market");
			Assert.True(f.RunUntil(() => market.localScale.x > 1f));
			Assert.False(PlayerData.Instance.Features.ShouldNotifyUnlockedFeature(GameFeature.MARKET));
			Assert.False(market.FindChild("img_lock").gameObject.activeSelf);
			Assert.True(market.FindChild("btn").GetComponent<Collider>().enabled);

			// After the contents are requested again, ShowAnnoucement returns false, so the
			// announcement already seen is not shown again.
			f.Run(Placements.Instance.RequestContents());
			Assert.False(Placements.ShowAnnoucement(null));
		}

		// The announcement's link button opens its link, and the start flow goes on as after a close.
		[Fact]
		public void StartFlow_TheAnnouncementsLinkOpensIt_ThenTheMarketUnlockIsAnnounced()
		{
			// The first row's fourth column gets a link before sign-in, so the announcement
			// fetched at boot carries it and shows btn_link.
			f.Server.Data.Placements.Rows[0][3] = "https://example.com/news";
			f.SignIn();
			f.Sync();
			MenuScene.TutorialDone();
			RewardManager.Instance.RedeemReward(RewardManager.Instance.DailyReward);
			f.RunCommands(1);
			f.Run(RewardManager.Instance.Syncronize());
			PlayerData.Instance.Features.Unlock(GameFeature.MARKET);
			MainMenuScene s = Menu();

			Assert.True(f.RunUntil(() => s.placement.activeSelf));
			PlayerLoop.Frame();
			Assert.True(s.placement.transform.FindChild("btn_link").gameObject.activeSelf);
			s.placement.SendMessage("OnLink");
			// f.Log records the OpenURL call, so the test checks the link without opening
			// anything.
			Assert.Contains("Application.OpenURL: https://example.com/news", f.Log);
			// After the link, the flow resumes as it does after OnClosed and announces the market
			// unlock.
			Assert.True(f.RunUntil(() => !PlayerData.Instance.Features.ShouldNotifyUnlockedFeature(GameFeature.MARKET)));
		}

		// The credits shop sub-panel over the gym screen, opened from the bucks counter as a player taps it; its
		// list rows are the pack entries.
		CreditsShop OpenCreditsShop()
		{
			// Four pack rows are built. GetComponentsInChildren skips inactive objects, so the
			// tests see only the rows the shop fills: three bucks packs in the first purchase
			// test.
			GameObject root = MenuScene.Menu();
			GameObject gym = MenuScene.Hide(MenuScene.Node("Gym", root));
			GameObject shopObject = MenuScene.Hide(MenuScene.Node("CreditsShop", root));
			var shop = shopObject.AddComponent<CreditsShop>();
			shop.btnBucks = MenuScene.Button(shopObject, "btn_bucks");
			shop.btnCoins = MenuScene.Button(shopObject, "btn_coins");
			shop.scrollList = MenuScene.Node("list", shopObject).AddComponent<UIArrayListWrapped>();
			for (int i = 0; i < 4; i++)
			{
				GameObject row = MenuScene.Node("pack" + i, shop.scrollList.gameObject);
				row.AddComponent<VirtualCreditsSku>();
				GameObject redeem = MenuScene.Button(row, "ibtn_redeem");
				MenuScene.Node("img_icon", redeem).AddComponent<UISprite>();
				GameObject paid = MenuScene.Node("paid", row);
				paid.AddComponent<UISprite>();
				MenuScene.Label(paid, "txt_value");
				MenuScene.Node("img_ico_coins", paid);
				MenuScene.Node("free", row).AddComponent<UISprite>();
				MenuScene.Node("img_coin2", MenuScene.Node("img_cont", row)).AddComponent<UISprite>();
				MenuScene.Label(MenuScene.Node("discount_bucks", row), "txt_value");
				MenuScene.Label(MenuScene.Node("discount_coins", row), "txt_value");
				MenuScene.Node("freepack", row);
			}
			MenuScene.Node("MainMenu", root).AddComponent<NotEnoughCredits>().creditsShop = shopObject;
			// The gym opens as a panel, and the shop is opened only once the gym is up and the UI
			// manager reports the top level, the way a player reaches it.
			UIManager.ShowView(gym, UIManager.OpenMode.Panel);
			Assert.True(f.RunUntil(() => gym.activeSelf && UIManager.Instance.TopLevel()));

			Assert.True(UICamera.Click(MenuScene.Cash.bucksBtn));
			Assert.True(f.RunUntil(() => shopObject.activeSelf));
			PlayerLoop.Run(2);
			return shop;
		}

		static VirtualCreditsSku Pack(CreditsShop shop, string id)
		{
			// Single throws unless exactly one filled row carries this SKU id.
			return shop.scrollList.GetComponentsInChildren<VirtualCreditsSku>().Single(p => p.sku.id == id);
		}

		[Fact]
		public void Bucks_APaidPackBoughtInTheShopFromTheCounter_AddsItsBucks_IsConsumed_AndTheShopCloses()
		{
			f.SignIn();
			f.Sync();
			MenuScene.TutorialDone();
			f.StartStore();
			CreditsSKU pack = GameDatabase.Instance.CreditsShopCatalog.GetBucksPack("BUCKS_01");
			int gems = PlayerData.Instance.Credits.Gems;
			// Payment for this SKU at 199 USD is set to succeed; the finally resets it even if an
			// assertion throws, so purchases in later tests stay unpaid.
			OpenIAB.PayPurchasesForTests(pack.id, 199, "USD");
			try
			{
				CreditsShop shop = OpenCreditsShop();
				Assert.Equal(new[] { "BUCKS_01", "BUCKS_02", "BUCKS_03" }, shop.scrollList.GetComponentsInChildren<VirtualCreditsSku>().Select(p => p.sku.id));
				Assert.Null(MenuScene.AlertText());

				Assert.True(UICamera.Click(Pack(shop, pack.id).transform.FindChild("ibtn_redeem").gameObject));
				Assert.True(f.RunUntil(() => !shop.gameObject.activeSelf));
			}
			finally
			{
				OpenIAB.ResetPaymentsForTests();
			}
			Assert.Equal(gems + pack.quantity, PlayerData.Instance.Credits.Gems);
			// The pack counts once in the money-pack stats, and GetPurchasedSkus is empty
			// afterwards: the purchase was consumed and cannot be granted again.
			Assert.Equal(1, PlayerData.Instance.Stats[GameStats.Field.totalMoneyPacks]);
			Assert.Empty(InAppPurchase.Instance.GetPurchasedSkus());
			Assert.Null(MenuScene.AlertText());
			Assert.True(f.RunUntil(() => MenuScene.Cash.gemsFx.label.text == (gems + pack.quantity).ToString()));
			f.Run(PlayerData.Instance.Syncronize());
			Assert.Equal(gems + pack.quantity, PlayerData.Instance.Credits.Gems);
		}

		[Fact]
		public void Bucks_AnUnpaidPurchaseShowsTheFailureAndGrantsNothing_WhileOneRunsTheShopTakesNoTap()
		{
			f.SignIn();
			f.Sync();
			MenuScene.TutorialDone();
			f.StartStore();
			int gems = PlayerData.Instance.Credits.Gems;
			CreditsShop shop = OpenCreditsShop();
			GameObject buy = Pack(shop, "BUCKS_02").transform.FindChild("ibtn_redeem").gameObject;

			// With no payment set up the purchase fails: the failure alert shows, the gems stay
			// the same and the shop stays open until cancel closes the alert.
			Assert.True(UICamera.Click(buy));
			Assert.True(f.RunUntil(() => !string.IsNullOrEmpty(MenuScene.AlertText())));
			Assert.Equal(TextManager.GetText("TXT_iap_purchase_failed"), MenuScene.AlertText());
			Assert.Equal(gems, PlayerData.Instance.Credits.Gems);
			Assert.True(shop.gameObject.activeSelf);
			UICamera.Click(UIManager.Instance.dialogAlert.GetComponent<UIDialog>().btnCancel);
			Assert.True(f.RunUntil(() => MenuScene.AlertText() == null));

			OpenIAB.PayPurchasesForTests("BUCKS_02", 499, "USD");
			try
			{
				Assert.True(UICamera.Click(buy));
				// A second tap on the same frame returns false because the shop takes no tap while
				// the first purchase runs; the gems below grow by one pack's quantity, not two.
				Assert.False(UICamera.Click(buy));
				Assert.True(f.RunUntil(() => !shop.gameObject.activeSelf));
			}
			finally
			{
				OpenIAB.ResetPaymentsForTests();
			}
			int quantity = GameDatabase.Instance.CreditsShopCatalog.GetBucksPack("BUCKS_02").quantity;
			Assert.Equal(gems + quantity, PlayerData.Instance.Credits.Gems);
			f.Run(PlayerData.Instance.Syncronize());
			Assert.Equal(gems + quantity, PlayerData.Instance.Credits.Gems);
		}

		// The gym's missions view: a row per mission, each with its title, description, reward, icon and redeem button.
		internal static MissionListController MissionsView(GameObject parent)
		{
			// One row is made for each mission in TotalMissions; each row's btnRedeem is the
			// button's UIImageButtonEx, with a UIEventListener on the same object.
			GameObject view = MenuScene.Hide(MenuScene.Node("Missions", parent));
			var missions = view.AddComponent<MissionListController>();
			missions.listView = MenuScene.Node("list", view).AddComponent<UIArrayListWrapped>();
			for (int i = 0; i < MissionManager.Instance.TotalMissions; i++)
			{
				GameObject row = MenuScene.Node("row" + i, missions.listView.gameObject);
				var item = row.AddComponent<MissionListItem>();
				GameObject redeem = MenuScene.Button(row, "btn_redeem");
				redeem.AddComponent<UIEventListener>();
				item.btnRedeem = redeem.GetComponent<UIImageButtonEx>();
				item.txtMission = MenuScene.Label(row, "txt_mission");
				item.txtDesc = MenuScene.Label(row, "txt_desc");
				item.reward = MenuScene.Gain(row, "reward");
				item.icon = MenuScene.Node("img_icon", row);
				item.icon.AddComponent<UISprite>();
			}
			return missions;
		}

		internal static MissionListItem MissionRow(MissionListController view, string id)
		{
			// Single throws unless exactly one row shows this mission.
			return view.listView.GetComponentsInChildren<MissionListItem>().Single(r => r.mission.desc.id == id);
		}

		[Fact]
		public void Mission_HiringAMiddleweightCompletesItsMission_ItsRowRedeemsTheReward_TheServerKeepsItRedeemed()
		{
			f.SignIn();
			f.Sync();
			MenuScene.TutorialDone();
			GameObject root = MenuScene.Menu();
			Mission hire = MissionManager.Instance.Missions["MIS_HIRE_MIDDLE"];
			// MIS_WIN_3 stays running throughout and is used below to show that a running mission
			// is never sent.
			Mission win = MissionManager.Instance.Missions["MIS_WIN_3"];
			Assert.Equal(MissionStatus.RUNNING, hire.status);

			// BoxerEditPopup's hire: the market stats, then the event the missions follow.
			Character boxer = f.Hire("MIDDLE");
			PlayerData.Instance.Stats.UpdateBaseMarketBuy(boxer.Weight);
			EventPublisher.Instance.notifyEvent(GameEvent.CHARACTER_BOUGTH, boxer);
			// The event alone completes the mission, before any view exists, which leaves exactly
			// one mission to redeem.
			Assert.Equal(MissionStatus.COMPLETED, hire.status);
			Assert.Equal(1, MissionManager.Instance.GetNumMissionToRedeem());

			MissionListController view = MissionsView(root);
			UIManager.ShowView(view.gameObject, UIManager.OpenMode.SubPanel);
			// The view opens as a sub-panel; the test waits until its list contents are set, then
			// one more frame, before reading the rows.
			Assert.True(f.RunUntil(() => view.gameObject.activeSelf && view.listView.Contents != null));
			PlayerLoop.Frame();
			MissionListItem[] rows = view.listView.GetComponentsInChildren<MissionListItem>();
			// Rows follow the database's mission order, and only the completed mission shows its
			// redeem button.
			Assert.Equal(GameDatabase.Instance.Missions.Select(m => m.id), rows.Select(r => r.mission.desc.id));
			Assert.Equal(new[] { hire.desc.id }, rows.Where(r => r.btnRedeem.gameObject.activeSelf).Select(r => r.mission.desc.id));
			MissionListItem row = MissionRow(view, hire.desc.id);
			Assert.Equal(TextManager.GetSubText(hire.desc.id, 1), row.txtMission.text);
			int coins = PlayerData.Instance.Credits.Coins, gems = PlayerData.Instance.Credits.Gems;

			// The tap hides the button and adds the reward on the same frame; the status becomes
			// REDEEMED only after the server answers, hence the RunUntil.
			Assert.True(UICamera.Click(row.btnRedeem.gameObject));
			Assert.False(row.btnRedeem.gameObject.activeSelf);
			Assert.Equal(coins + hire.desc.reward.coins, PlayerData.Instance.Credits.Coins);
			Assert.Equal(gems + hire.desc.reward.gems, PlayerData.Instance.Credits.Gems);
			Assert.True(f.RunUntil(() => hire.status == MissionStatus.REDEEMED));
			Assert.Equal(0, MissionManager.Instance.GetNumMissionToRedeem());

			// A running mission is not sent.
			int requests = f.Server.Requests;
			MissionManager.Instance.RedeemMissionReward(win);
			PlayerLoop.Run(10);
			// The server's request count is unchanged after ten frames and the status stays
			// RUNNING, so redeeming a running mission sends nothing.
			Assert.Equal(requests, f.Server.Requests);
			Assert.Equal(MissionStatus.RUNNING, win.status);

			// After ResetState and a full resync the mission is still REDEEMED and the credits are
			// unchanged, so the server kept the redeem and the reward was neither lost nor granted
			// twice.
			MissionManager.Instance.ResetState();
			f.Run(PlayerData.Instance.Syncronize());
			Assert.Equal(MissionStatus.REDEEMED, hire.status);
			Assert.Equal(coins + hire.desc.reward.coins, PlayerData.Instance.Credits.Coins);
			Assert.Equal(gems + hire.desc.reward.gems, PlayerData.Instance.Credits.Gems);
		}
	}
}
