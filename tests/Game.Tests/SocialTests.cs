using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Social jobs against the stand-ins: Facebook initialises but nobody is signed in and every login comes back
	// cancelled; Tapjoy and Fuse never have an offer or ad. The tests show what the game does then.
	public class SocialTests : IDisposable
	{
		readonly ServerFixture f = new ServerFixture();

		public void Dispose()
		{
			f.Dispose();
		}

		// The boot scene's UI as the host builds it: the manager on the UI_Main layer with its camera, the top root
		// with the dark overlay, the spinner, the loading screen and the alert dialog, and the UI_Root popups go under.
		internal static class Ui
		{
			public static UIManager Manager()
			{
				int main = LayerMask.NameToLayer("UI_Main");
				var managerObject = new GameObject("UIManager");
				managerObject.layer = main;
				Camera(managerObject);
				UIManager manager = managerObject.AddComponent<UIManager>();
				GameObject top = Child(managerObject, "TopUI");
				top.layer = LayerMask.NameToLayer("UI_Top");
				Camera(top);
				manager.Top_UI = top;
				Child(top, "black_bg").SetActive(false);
				manager.uiSpinner = Child(top, "Spinner");
				manager.uiSpinner.SetActive(false);
				manager.loadingScreen = Child(top, "LoadingScreen");
				manager.loadingScreen.SetActive(false);
				manager.loadingScreen.AddComponent<MainLoadingScreen>().hintLabel = Label(manager.loadingScreen, "Hint");
				GameObject dialog = Child(top, "DialogAlert");
				dialog.SetActive(false);
				UIDialog alert = dialog.AddComponent<UIDialog>();
				alert.text = Label(dialog, "Message");
				alert.btnCancel = Child(dialog, "ibtn_cancel");
				alert.btn1 = Child(dialog, "ibtn_opt1");
				Label(alert.btn1, "Label");
				alert.btn2 = Child(dialog, "ibtn_opt2");
				Label(alert.btn2, "Label");
				manager.dialogAlert = dialog;
				var root = new GameObject("UIRoot");
				root.tag = "UI_Root";
				root.layer = main;
				return manager;
			}

			static void Camera(GameObject parent)
			{
				GameObject go = Child(parent, "Camera");
				go.AddComponent<UnityEngine.Camera>().cullingMask = 1 << parent.layer;
				go.AddComponent<UICamera>().eventReceiverMask = 1 << parent.layer;
			}

			public static GameObject Root
			{
				get { return GameObject.FindGameObjectWithTag("UI_Root"); }
			}

			// The object at a path under a parent, made as needed; on the parent's layer.
			public static GameObject Child(GameObject parent, string path)
			{
				foreach (string name in path.Split('/'))
				{
					Transform found = parent != null ? parent.transform.FindChild(name) : null;
					if (found == null)
					{
						var go = new GameObject(name);
						if (parent != null)
						{
							go.layer = parent.layer;
							go.transform.parent = parent.transform;
						}
						parent = go;
					}
					else
						parent = found.gameObject;
				}
				return parent;
			}

			public static UILabel Label(GameObject parent, string path)
			{
				return Child(parent, path).AddComponent<UILabel>();
			}

			public static void Labels(GameObject parent, params string[] paths)
			{
				foreach (string path in paths)
					Label(parent, path);
			}

			public static GameObject Button(GameObject parent, string path)
			{
				GameObject go = Child(parent, path);
				go.AddComponent<BoxCollider>();
				return go;
			}

			// A button with its sprite, normal and pressed.
			public static UIImageButtonEx ImageButton(GameObject parent, string path)
			{
				GameObject go = Button(parent, path);
				UIImageButtonEx button = go.AddComponent<UIImageButtonEx>();
				button.target = Child(go, "Background").AddComponent<UISprite>();
				button.normalSprite = "btn";
				button.pressedSprite = "btn_pressed";
				return button;
			}

			public static string Text(GameObject parent, string path)
			{
				return parent.transform.FindChild(path).GetComponent<UILabel>().text;
			}

			// The alert or dialog on show, or null.
			public static string DialogText
			{
				get { return UIManager.Instance.dialogAlert.activeSelf ? UIManager.Instance.dialogAlert.GetComponent<UIDialog>().text.text : null; }
			}

			// The game manager's scene object for screens that reach it (its UI atlases, here none), without its boot.
			public class GameManagerObject : GameManager
			{
				void Awake()
				{
					typeof(GameManager).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, this);
					AtlasDB = ScriptableObject.CreateInstance<AtlasDatabase>();
				}

				void Start()
				{
				}
			}

			// The top bar's cash panel and the scene's bonus animations that fly gains to it.
			public static CashPanel Wallet()
			{
				GameObject bar = Child(Root, "TopBar/CashPanel");
				var cash = bar.AddComponent<CashPanel>();
				cash.coinsBtn = Button(bar, "coins");
				cash.bucksBtn = Button(bar, "dollars");
				Child(bar, "coins/img_ico_coins");
				Child(bar, "dollars/img_ico_dollars");
				cash.coinsFx = new CurrencyFx { label = Label(bar, "coins/txt_value") };
				cash.gemsFx = new CurrencyFx { label = Label(bar, "dollars/txt_value") };
				cash.spawner = Child(bar, "popups").AddComponent<PopupSpawner>();
				var anims = new GameObject("BonusAnimations").AddComponent<BonusAnimations>();
				anims.cashPanel = bar;
				anims.panel = Child(Root, "BonusPanel").AddComponent<UIPanel>();
				anims.bonusPrefab = new GameObject("Bonus");
				anims.bonusPrefab.SetActive(false);
				Child(anims.bonusPrefab, "bg");
				Child(anims.bonusPrefab, "img").AddComponent<UISprite>();
				Child(anims.bonusPrefab, "fx").AddComponent<ParticleSystem>();
				return cash;
			}

			// The UI_Main camera takes clicks (no input lock held) and the dark overlay is off.
			public static bool InputFree
			{
				get
				{
					int main = LayerMask.NameToLayer("UI_Main");
					return (UICamera.FindCameraForLayer(main).eventReceiverMask & (1 << main)) != 0
						&& !UIManager.Instance.Top_UI.transform.FindChild("black_bg").gameObject.activeSelf;
				}
			}
		}

		// The gym's LoginFB button (wired in the scene) calls the wrapper's Login; FbConnect watches the login state.
		[Fact]
		public void FacebookConnect_LoginIsCancelled_NothingIsLinked()
		{
			f.SignIn();
			f.Sync();
			Ui.Manager();
			new GameObject("FbConnect").AddComponent<FbConnect>();
			PlayerLoop.Frame();
			int requests = f.Server.Requests;

			Singleton<FacebookWrapper>.Instance.Login();
			PlayerLoop.Run(30);

			Assert.False(FacebookWrapper.isLoggedIn);
			Assert.True(string.IsNullOrEmpty(PlayerData.Instance.Player.fbUserID));
			Assert.Equal(requests, f.Server.Requests);
			Assert.Null(Ui.DialogText);
			Assert.True(Ui.InputFree);
			Assert.Null(RewardManager.Instance.FbReward);
		}

		// A bonus row of a reward chain as its prefab holds it: title, gain counters, achieved mark, redeem button.
		internal static T BonusRow<T>(GameObject parent, string name) where T : BonusItem
		{
			GameObject go = Ui.Child(parent, name);
			T item = go.AddComponent<T>();
			item.txtTitle = Ui.Label(go, "txt_title");
			item.gain = Ui.Child(go, "gain");
			Ui.Labels(item.gain, "txt_coins", "txt_dollars");
			Ui.Child(item.gain, "img_ico_coins").AddComponent<UISprite>();
			Ui.Child(item.gain, "img_ico_dollars").AddComponent<UISprite>();
			item.achieved = Ui.Child(go, "achieved");
			item.btnRedeem = Ui.Button(go, "ibtn_redeem");
			return item;
		}

		// Stands in for the main menu the friends bonus popup reports to.
		public class MenuReceiver : MonoBehaviour
		{
			public readonly List<string> Messages = new List<string>();
			void GoToFriends() { Messages.Add("GoToFriends"); }
			void FriendBonusClosed() { Messages.Add("FriendBonusClosed"); }
		}

		// No friend has joined (the invitations go through Facebook): each level of the chain past the first shows how
		// many friends are still needed and has nothing to redeem; Invite and Close go back to the menu.
		[Fact]
		public void FriendsBonus_RowsShowFriendsStillNeeded_InviteAndCloseReportToTheMenu()
		{
			f.SignIn();
			f.Sync();
			Ui.Manager();
			GameObject view = Ui.Child(Ui.Root, "FriendsBonus");
			view.SetActive(false);
			var controller = view.AddComponent<FriendBonusController>();
			controller.receiver = new GameObject("MainMenu");
			var menu = controller.receiver.AddComponent<MenuReceiver>();
			controller.btnClose = Ui.Button(view, "ibtn_close");
			controller.btnInvite = Ui.Button(view, "ibtn_invite");
			controller.scrollList = Ui.Child(view, "list").AddComponent<BasicList>();
			GameObject prefab = new GameObject("FriendBonusItem");
			prefab.SetActive(false);
			BonusRow<FriendBonusItem>(prefab, "row");
			controller.scrollList.itemPrefab = prefab.transform.FindChild("row").gameObject;

			UIManager.ShowView(view, UIManager.OpenMode.View);
			Assert.True(f.RunUntil(() => view.activeSelf && controller.scrollList.Count > 0));
			PlayerLoop.Run(2);

			List<RewardManager.FriendBonus> chain = RewardManager.Instance.FriendChain;
			Assert.Equal(chain.Count - 1, controller.scrollList.Count);
			for (int i = 1; i < chain.Count; i++)
			{
				var row = controller.scrollList.GetItem(i - 1).GetComponent<FriendBonusItem>();
				Assert.Equal(TextManager.GetFormattedText("TXT_bonus_friend_more", chain[i].num_friends), row.txtTitle.text);
				Assert.False(row.btnRedeem.activeSelf);
				Assert.False(row.achieved.activeSelf);
			}

			Assert.True(UICamera.Click(controller.btnInvite));
			Assert.True(UICamera.Click(controller.btnClose));
			Assert.Equal(new[] { "GoToFriends", "FriendBonusClosed" }, menu.Messages);
		}

		// The friends tab asks Facebook for the player's friends who play: the friends query first asks for the friends
		// permission, which the stand-in's login cancels, so no friend is listed. The invite dialog is Facebook's own:
		// the stand-in cancels it, and the screen comes back without an error.
		[Fact]
		public void FriendsTab_NoFriendIsListed_TheInviteIsCancelledWithoutAnError()
		{
			f.SignIn();
			Ui.Manager();
			GameObject view = Ui.Child(Ui.Root, "Friends");
			view.SetActive(false);
			var friends = view.AddComponent<FriendsListController>();
			friends.listView = Ui.Child(view, "list").AddComponent<UIArrayListWrapped>();
			for (int i = 0; i < 3; i++)
				Ui.Child(friends.listView.gameObject, "row" + i).AddComponent<FriendsListInviteItemFb>();
			friends.btnInvite = Ui.Button(view, "ibtn_invite");
			friends.friendSelector = view.AddComponent<FacebookFriendSelector>();
			var shown = new List<bool>();
			friends.friendSelector.onSelectorShow = show => shown.Add(show);

			UIManager.ShowView(view, UIManager.OpenMode.Panel);
			Assert.True(f.RunUntil(() => friends.listView.Contents != null));
			Assert.Empty(friends.listView.Contents);
			Assert.All(friends.listView.GetComponentsInChildren<FriendsListInviteItemFb>(true), row => Assert.False(row.gameObject.activeSelf));
			Assert.False(Singleton<FacebookWrapper>.Instance.hasReRequestPermission("user_friends"));
			Assert.True(f.RunUntil(() => Ui.InputFree));

			Assert.True(UICamera.Click(friends.btnInvite));
			Assert.False(Ui.InputFree);
			Assert.True(f.RunUntil(() => Ui.InputFree));

			Assert.Equal(new[] { true, false }, shown);
			Assert.Null(Ui.DialogText);
		}

		// The bucks shop lists the free pack only when the offer wall can show; with no offer ever available it is
		// left out, and asking for the wall shows nothing and polls no reward.
		[Fact]
		public void OfferWall_NoOfferAvailable_FreePackIsLeftOutAndTheWallIsNotShown()
		{
			f.SignIn();
			f.Sync();
			f.StartStore();
			Ui.Manager();
			GameObject view = Ui.Child(Ui.Root, "CreditsShop");
			view.AddComponent<AdsRewardListener>();
			var shop = view.AddComponent<CreditsShop>();
			shop.btnBucks = Ui.ImageButton(view, "ibtn_bucks").gameObject;
			shop.btnCoins = Ui.ImageButton(view, "ibtn_coins").gameObject;
			shop.scrollList = Ui.Child(view, "list").AddComponent<UIArrayListWrapped>();
			Assert.True(f.RunUntil(() => shop.scrollList.Contents != null));

			List<CreditsSKU> listed = shop.scrollList.Contents.Cast<CreditsSKU>().ToList();
			Assert.NotEmpty(listed);
			Assert.Contains(GameDatabase.Instance.CreditsShopCatalog.bucksPacks, p => p.isFree);
			Assert.DoesNotContain(listed, p => p.isFree);

			int requests = f.Server.Requests;
			Assert.False(AdsManager.Tapjoy.ShowOfferWall());
			PlayerLoop.Run(300);
			Assert.Equal(requests, f.Server.Requests);
			Assert.False(RewardManager.Instance.HasAdsRewardPending);
		}

		// Before each career match the loader counts the match for the pre-fight ad and asks for it to be
		// cached; the ad comes due at the configured match, but none is ever available, so no splash shows.
		[Fact]
		public void PreFightAd_NoAdAvailable_MatchesGoOnWithoutTheSponsoredSplash()
		{
			f.SignIn();
			f.Sync();
			Character boxer = f.Hire();
			PlayerData.Instance.Tutorial.mainTutorial.Completed();
			Ui.Manager();
			new GameObject("Tutorial").AddComponent<Tutorial>();
			var loader = new GameObject("MatchLoader").AddComponent<MatchLoader>();
			loader.sponsoredSplash = Ui.Child(loader.gameObject, "sponsored");
			loader.sponsoredSplash.SetActive(false);
			var challenge = new Challenge(1, boxer, boxer);

			bool due = false;
			for (int match = 0; match < 6 && !due; match++)
			{
				loader.StartChallengeMatch(challenge);
				due = AdsManager.TagIsReady(AdsManager.TAG_PREMATCH);
				Assert.False(loader.sponsoredSplash.activeSelf);
			}

			Assert.True(due);
			Assert.False(AdsManager.CanShowTag(AdsManager.TAG_PREMATCH));
			Assert.Contains("Precaching tag: " + AdsManager.TAG_PREMATCH, f.Log);
		}
	}
}
