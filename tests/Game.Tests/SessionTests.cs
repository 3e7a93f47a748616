using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The session around the jobs: menus and back, texts, version, what the device keeps, analytics.
	public class SessionTests : IDisposable
	{
		readonly ServerFixture f = new ServerFixture();

		public void Dispose()
		{
			f.Dispose();
		}

		// The menubar as the main menu scene holds it: toggle tab buttons whose press NGUI delivers, each tab
		// opening its screen; a screen's sub-panel hides the bar and back returns to the screen.
		[Fact]
		public void Session_MenubarTabsOpenTheirScreensAndBackReturns()
		{
			f.SignIn();
			f.Sync();
			PlayerData.Instance.Tutorial.mainTutorial.Completed();
			UIManager manager = Manager();
			GameObject root = GameObject.FindGameObjectWithTag("UI_Root");
			GameObject gym = Hidden(Node("Gym", root)), boxers = Hidden(Node("Boxers", root)), boxer = Hidden(Node("BoxerView", root));
			GameObject bar = Node("Menubar", root);
			GameObject menu = Node("Menu", bar);
			GameObject gymTab = Tab(menu, "tab_gym", gym, null), boxersTab = Tab(menu, "tab_boxers", boxers, null);
			Tab(menu, "tab_betting", null, GameFeature.BETTING);
			GameObject marketTab = Tab(menu, "tab_market", null, GameFeature.MARKET);
			Menubar menubar = bar.AddComponent<Menubar>();
			menubar.menu1 = menu;
			menubar.deco = Node("deco", bar);
			PlayerLoop.Run(2);

			Open(gymTab, gym);
			Open(boxersTab, boxers);
			Assert.False(gym.activeSelf);
			Assert.False(gymTab.GetComponent<UIImageButtonEx>().buttonDown);
			Assert.True(boxersTab.GetComponent<UIImageButtonEx>().buttonDown);

			UIManager.ShowView(boxer, UIManager.OpenMode.SubPanel);
			Assert.True(f.RunUntil(() => boxer.activeSelf && !boxers.activeSelf));
			Assert.False(menu.activeSelf);
			manager.Back();
			Assert.True(f.RunUntil(() => boxers.activeSelf && !boxer.activeSelf));
			Assert.True(menu.activeSelf);

			// The market, locked for a new player, shows its lock and its tab opens nothing.
			Assert.True(menu.transform.FindChild("tab_market/lock").gameObject.activeSelf);
			UICamera.Press(marketTab, true);
			PlayerLoop.Run(5);
			Assert.Equal("Boxers", manager.CurrentPanel);
		}

		void Open(GameObject tab, GameObject screen)
		{
			Assert.True(f.RunUntil(() => UICamera.IsReachable(tab)), "tab not reachable");
			UICamera.Press(tab, true);
			UICamera.Press(tab, false);
			Assert.True(f.RunUntil(() => screen.activeSelf), screen.name + " did not open");
			Assert.Equal(screen.name, UIManager.Instance.CurrentPanel);
		}

		// A tab of the bar: the toggle button (its sprite, collider) under a tab that holds its condition (a feature
		// lock with its lock icon, or none) and the screen it opens.
		static GameObject Tab(GameObject menu, string name, GameObject screen, GameFeature? feature)
		{
			GameObject tab = Node(name, menu);
			GameObject button = Node("button", tab);
			button.AddComponent<BoxCollider>();
			UIImageButtonEx toggle = button.AddComponent<UIImageButtonEx>();
			toggle.target = button.AddComponent<UISprite>();
			toggle.pushButton = false;
			toggle.normalSprite = "tab";
			toggle.pressedSprite = "tab_on";
			ButtonActiveCondtion condition;
			if (feature == null)
				condition = tab.AddComponent<ButtonActiveCondtion>();
			else
			{
				FeatureLockCondition locked = tab.AddComponent<FeatureLockCondition>();
				locked.feature = feature.Value;
				locked.imgLock = Node("lock", tab).AddComponent<UISprite>();
				condition = locked;
			}
			condition.button = button;
			tab.AddComponent<ActivateScreen>().screen = screen;
			return button;
		}

		// The boot scene's UI manager (its camera on UI_Main, the top root with the overlay and the spinner)
		// and the scene's UI root.
		static UIManager Manager()
		{
			GameObject go = Node("UIManager", null);
			GameObject camera = Node("Camera", go);
			camera.AddComponent<Camera>().cullingMask = 1 << go.layer;
			camera.AddComponent<UICamera>().eventReceiverMask = 1 << go.layer;
			UIManager manager = go.AddComponent<UIManager>();
			manager.Top_UI = Node("TopUI", go);
			Hidden(Node("black_bg", manager.Top_UI));
			manager.uiSpinner = Hidden(Node("Spinner", manager.Top_UI));
			Node("UIRoot", null).tag = "UI_Root";
			return manager;
		}

		static GameObject Node(string name, GameObject parent)
		{
			var go = new GameObject(name);
			go.layer = LayerMask.NameToLayer("UI_Main");
			if (parent != null) go.transform.parent = parent.transform;
			return go;
		}

		static GameObject Hidden(GameObject go)
		{
			go.SetActive(false);
			return go;
		}

		// A dictionary whose language columns are another language and the device's, two sub-texts each.
		[Fact]
		public void Session_TextsComeInTheDeviceLanguage()
		{
			string folder = Path.Combine(f.DataPath, "texts");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "LOC_Session.txt"), "ID;Note;Klingon;;" + LocaleSettings.GetCurrentLocale() + ";\n"
				+ "TXT_session_hello;;nuqneH {0};Qapla;Hello {0};Hello again\n");
			PlayerLoop.ResourcesPath = folder;
			try { TextManager.Instance.LoadDictionary("LOC_Session.txt"); }
			finally { PlayerLoop.ResourcesPath = null; }

			Assert.Equal("Hello Rocky", TextManager.GetFormattedText("TXT_session_hello", "Rocky"));
			Assert.Equal("Hello again", TextManager.GetSubText("TXT_session_hello", 1));
			Assert.Equal("Hello {0}", TextManager.GetFormattedText("TXT_session_hello"));
			Assert.Equal("__UNDEF__ TXT_session_missing", TextManager.GetText("TXT_session_missing"));
		}

		[Fact]
		public void Session_VersionPanelShowsTheVersionAndBuild()
		{
			GameObject panel = Node("VersionPanel", null);
			UILabel version = Node("version", panel).AddComponent<UILabel>();
			UILabel build = Node("build", panel).AddComponent<UILabel>();
			panel.AddComponent<VersionPanel>();
			PlayerLoop.Frame();
			Assert.Equal(ClientConfig.Instance.VERSION, version.text);
			Assert.Equal(ClientConfig.Instance.BUILD.ToString(), build.text);
		}

		// The server's clock from its replies; the selected boxer in the device's local data, read back after
		// the managers' state is cleared and the player synced again.
		[Fact]
		public void Session_ServerClockAndSelectedBoxerAreKept()
		{
			f.Server.TimeShift = TimeSpan.FromHours(30);
			f.SignIn();
			Assert.InRange((ChallengeClient.Now - DateTime.UtcNow.AddHours(30)).TotalSeconds, -5, 5);
			f.Sync();
			f.Hire("LIGHT");
			Character second = f.Hire("MIDDLE");
			CharacterManager.SetCurrent(second);
			Assert.True(PlayerData.Instance.LocalData.IsDirty());
			PlayerData.Instance.SaveLocalData();
			Assert.Contains("ZALRINEX_" + PlayerData.Instance.Player.userID + "_local", File.ReadAllText(Path.Combine(f.DataPath, "PlayerPrefs.json")));

			PlayerData.Instance.ResetState();
			CharacterManager.Instance.ResetState();
			f.Sync();
			Assert.Equal(second.id, CharacterManager.CurrentCharacter().id);
		}

		[Fact]
		public void Session_AnalyticsReportTheLoginAndANewPlayersStartingBalance()
		{
			f.SignIn();
			Assert.Contains("GameAnalytics: design LOGIN:New:Guest", f.Log);
			Assert.Contains("GameAnalytics: resource Source " + f.Server.Data.Conf("START_COINS", 500) + " coins NewUserStart:StartingCoins", f.Log);
			Assert.Contains("GameAnalytics: resource Source " + f.Server.Data.Conf("START_GEMS", 10) + " bucks NewUserStart:StartingBucks", f.Log);

			f.Log.Clear();
			UserProfile player = PlayerData.Instance.Player;
			f.Client.CloseSession();
			f.Client.LoginWithUserId(player.userID, player.nonce);
			Assert.True(f.RunUntil(() => f.Client.LoggedIn));
			Assert.Contains("GameAnalytics: design LOGIN:Existing:Guest", f.Log);
			Assert.DoesNotContain(f.Log, line => line.Contains("NewUserStart"));
		}
	}
}
