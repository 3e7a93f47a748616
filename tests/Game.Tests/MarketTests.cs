/*
 * Tests market flows end to end through the screens' own components. Each test first calls Start,
 * which signs a player in through ServerFixture, syncs, hires the first boxer and builds Screens.
 * A page builder (Market, SellPage, WorldPage or Boxers) then assembles the objects that screen's
 * prefab holds. UICamera.Click and UICamera.Type drive input, while f.RunUntil and
 * PlayerLoop.Frame advance frames until the screen reacts. Server state is read and changed
 * through f.Players() and f.Server (TimeShift, Requests), and PlayerData.Instance.Syncronize
 * carries the change to the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The market: hiring a base boxer, selling one, collecting a sale or bringing it back, the world market and
	// gym slots, through the screens' own components and the server stand-in.
	public class MarketTests : IDisposable
	{
		// The boot scene's game manager once it has started: the fixture has already started the services, so its Awake
		// keeps only what screens use (the instance, the boxer events, an atlas database with no art) and Start is left out.
		public class RunningGameManager : GameManager
		{
			/// <summary>
			/// Fills GameManager's non-public fields by reflection so that code reaching the game
			/// manager finds this object and its events.
			/// </summary>
			void Awake()
			{
				// The field is static, so the target is null. If the field is renamed, GetField
				// returns null and this line throws NullReferenceException.
				typeof(GameManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, this);
				// This is an instance field, so the value is written on this object.
				typeof(GameManager).GetField("_gameEvents", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, new GameEvents());
				// An empty atlas database, so screens that look up atlases find one.
				AtlasDB = ScriptableObject.CreateInstance<AtlasDatabase>();
			}

			void Start()
			{
			}
		}

		// The 3D stage draws no boxer models here (models are art, not written): once started it stops loading them.
		public sealed class StageWithoutModels : MonoBehaviour
		{
			void Start()
			{
				// Start runs after the stage's Awake and OnEnable and before its first Update.
				// Disabling the component here stops its per-frame work from then on.
				GetComponent<Character3DSelection>().enabled = false;
			}
		}

		// The scene objects screens reach: the UI manager with its cameras, spinner and alert dialog, the UI root with the
		// main menu object holding the credits shortcuts and the bonus animations, the tutorial and the game manager;
		// then builders for the objects a screen's prefab holds.
		public sealed class Screens
		{
			/// <summary>
			/// Used by Shown and Wallet to run frames and reach the player's server data.
			/// </summary>
			readonly ServerFixture f;
			public readonly UIManager Manager;
			public readonly UIDialog Dialog;
			public readonly GameObject Root, MainMenu;

			/// <summary>
			/// Builds two camera roots. The UIManager object takes the default UI_Main layer, and
			/// TopUI is switched to UI_Top before its camera and children are created, since Go
			/// copies the parent's layer at creation. Every object made under TopUI afterwards is
			/// on UI_Top.
			/// </summary>
			public Screens(ServerFixture fixture)
			{
				f = fixture;
				GameObject manager = Go("UIManager", null);
				Manager = manager.AddComponent<UIManager>();
				Camera(manager);
				GameObject top = Go("TopUI", manager);
				top.layer = LayerMask.NameToLayer("UI_Top");
				Camera(top);
				Manager.Top_UI = top;
				// Present but hidden, like the spinner and loading screen below.
				Go("black_bg", top).SetActive(false);
				Manager.uiSpinner = Go("Spinner", top);
				Manager.uiSpinner.SetActive(false);
				Manager.loadingScreen = Go("LoadingScreen", top);
				Manager.loadingScreen.SetActive(false);
				// The dialog starts inactive, so DialogText is null until a screen shows an alert.
				GameObject dialog = Go("DialogAlert", top);
				dialog.SetActive(false);
				Dialog = dialog.AddComponent<UIDialog>();
				Dialog.text = Label(dialog, "Message");
				Dialog.btnCancel = Button(dialog, "ibtn_cancel");
				Dialog.btn1 = Button(dialog, "ibtn_opt1");
				Dialog.btn2 = Button(dialog, "ibtn_opt2");
				Manager.dialogAlert = dialog;

				Root = Go("UIRoot", null);
				// Unity throws if this tag is not defined in the project's tag list.
				Root.tag = "UI_Root";
				MainMenu = Go("MainMenu", Root);
				MainMenu.AddComponent<NotEnoughCredits>();
				// Both objects sit at the scene root. Adding RunningGameManager to an active
				// object runs its Awake at once, so the game manager is set up before any screen
				// is built.
				new GameObject("Tutorial").AddComponent<Tutorial>();
				new GameObject("GameManager").AddComponent<RunningGameManager>();
				BonusAnimations bonus = Add<BonusAnimations>(Root, "BonusAnimations");
				bonus.panel = bonus.gameObject.AddComponent<UIPanel>();
				bonus.cashPanel = Price(Root, "CashPanel");
				// Created without a parent and inactive, so it only serves as a template. Its
				// children (bg, img, fx) stay inactive with it.
				bonus.bonusPrefab = Go("bonus", null, false);
				Go("bg", bonus.bonusPrefab);
				Add<UISprite>(bonus.bonusPrefab, "img");
				Add<ParticleSystem>(bonus.bonusPrefab, "fx");
				// One frame lets the components just added run Start before a test uses them.
				PlayerLoop.Frame();
			}

			// Runs frames until a screen shows what is asked, then one more for the Start of what it activated.
			public void Shown(Func<bool> condition)
			{
				// Fails the test with "not shown" when RunUntil gives up before the condition
				// holds.
				Assert.True(f.RunUntil(condition), "not shown");
				PlayerLoop.Frame();
			}

			// The server sets the player's balance and the wallet is synced to it.
			public void Wallet(int coins, int gems)
			{
				// Single throws unless the server holds exactly one player, which Start ensures.
				GameServer.Player player = f.Players().Single();
				player.Coins = coins;
				player.Gems = gems;
				// Runs the sync to completion, so PlayerData.Instance.Credits shows the new
				// balance when this returns.
				f.Run(PlayerData.Instance.Syncronize());
			}

			// The alert dialog's text while it is shown, else null.
			public string DialogText
			{
				// Uses activeInHierarchy, so the text also reads null while a parent is hidden.
				// Tests wait for != null to see an alert and for == null to see it closed.
				get { return Dialog.gameObject.activeInHierarchy ? Dialog.text.text : null; }
			}

			public static GameObject Go(string name, GameObject parent, bool active = true)
			{
				var go = new GameObject(name);
				// A child takes its parent's layer; for example, anything under TopUI is on
				// UI_Top. A root object takes UI_Main.
				go.layer = parent != null ? parent.layer : LayerMask.NameToLayer("UI_Main");
				if (parent != null) go.transform.parent = parent.transform;
				// Components later added to an inactive object run Awake only when it is
				// activated. Hidden popups and row templates rely on this to wait.
				go.SetActive(active);
				return go;
			}

			public static T Add<T>(GameObject parent, string name) where T : Component
			{
				return Go(name, parent).AddComponent<T>();
			}

			public static UILabel Label(GameObject parent, string name)
			{
				return Add<UILabel>(parent, name);
			}

			public static GameObject Button(GameObject parent, string name)
			{
				// The BoxCollider gives UICamera something to hit, and the "text" label sits under
				// the button.
				GameObject go = Go(name, parent);
				go.AddComponent<BoxCollider>();
				Label(go, "text");
				return go;
			}

			// A button of NGUI's image kind (collider, sprite, states).
			public static GameObject ImageButton(GameObject parent, string name, bool toggle = false)
			{
				GameObject go = Button(parent, name);
				UIImageButtonEx button = go.AddComponent<UIImageButtonEx>();
				button.target = Add<UISprite>(go, "bg");
				button.normalSprite = "btn";
				button.pressedSprite = "btn_pressed";
				// Tab buttons pass toggle true, so they stay in the pressed state instead of
				// springing back.
				button.pushButton = !toggle;
				return go;
			}

			// A price as the game fills it: coins and bucks slots with their labels and icons, flat and grouped.
			public static GameObject Price(GameObject parent, string name = "price")
			{
				GameObject price = Go(name, parent);
				// For each of "coins" and "dollars", a label txt_<slot> and a sprite
				// img_ico_<slot> are made twice: directly under the price and under its child
				// <slot>. That gives eight components in all.
				foreach (string slot in new[] { "coins", "dollars" })
				{
					foreach (GameObject go in new[] { price, Go(slot, price) })
					{
						Label(go, "txt_" + slot);
						Add<UISprite>(go, "img_ico_" + slot);
					}
				}
				return price;
			}

			// A tab bar whose tab buttons report their activation to it.
			public static TabBar Tabs(GameObject parent, params string[] names)
			{
				GameObject go = Go("tabs", parent);
				TabBar bar = go.AddComponent<TabBar>();
				// Writes TabBar's non-public tabs array by reflection, one tab per name, each with
				// an ImageButton called tab_<name>. Tests click these by that path, for example
				// tab_MIDDLE.
				typeof(TabBar).GetField("tabs", BindingFlags.NonPublic | BindingFlags.Instance)
					.SetValue(bar, names.Select(n => new TabBar.Tab(n, ImageButton(go, "tab_" + n, true))).ToArray());
				// The first name is the default tab, so at least one name is needed.
				bar.tabDefault = names[0];
				bar.currentTabLabel = Label(go, "txt_tab");
				return bar;
			}

			// The 3D stage: root of the boxer model, light and the named cameras.
			public static Character3DSelection Stage(GameObject parent, params string[] cameras)
			{
				GameObject go = Go("stage", parent);
				Character3DSelection stage = go.AddComponent<Character3DSelection>();
				go.AddComponent<StageWithoutModels>();
				stage.rootTransform = Go("root", go).transform;
				Add<Light>(go, "Light");
				// Each camera name becomes a child holding a Camera. LocalMarket passes its own
				// cameraName plus CameraEditBoxer for the edit popup.
				foreach (string camera in cameras) Add<Camera>(go, camera);
				return stage;
			}

			public static UIBoxerTexture BoxerTexture(GameObject parent)
			{
				UIBoxerTexture texture = Add<UIBoxerTexture>(parent, "BoxerTexture");
				Add<UITexture>(texture.gameObject, "texture");
				return texture;
			}

			static void Camera(GameObject parent)
			{
				GameObject go = Go("Camera", parent);
				// 1 << layer sets only that layer's bit. Each camera therefore draws, and takes
				// input, from its own layer only: UI_Main for the manager and UI_Top for TopUI.
				go.AddComponent<Camera>().cullingMask = 1 << go.layer;
				go.AddComponent<UICamera>().eventReceiverMask = 1 << go.layer;
			}
		}

		/// <summary>
		/// xUnit makes a new instance of this class for every test and calls Dispose after it, so
		/// each test gets a fresh fixture.
		/// </summary>
		readonly ServerFixture f = new ServerFixture();
		/// <summary>
		/// Null until Start runs.
		/// </summary>
		Screens ui;

		public void Dispose()
		{
			f.Dispose();
		}

		// A signed-in player past the tutorials (the first boxer hired), synced, with the UI up.
		void Start()
		{
			// Sign-in and sync come before Hire, and the tutorials are completed before any screen
			// is built. This leaves exactly one boxer in the gym, which tests count on (Single,
			// Count == 2 after a purchase).
			f.SignIn();
			f.Sync();
			f.Hire();
			PlayerData.Instance.Tutorial.mainTutorial.Completed();
			PlayerData.Instance.Tutorial.secondTutorial.Completed();
			ui = new Screens(f);
		}

		// The local market page and the boxer edit popup it opens, as their prefabs hold them.
		LocalMarket Market(out BoxerEditPopup popup)
		{
			// The page is active and the popup hidden. Every field below is assigned in this
			// frame, before LocalMarket's Start on the next frame.
			GameObject page = Screens.Go("Market", ui.Root);
			GameObject popupGo = Screens.Go("BoxerEditPopup", ui.Root, false);
			popup = popupGo.AddComponent<BoxerEditPopup>();
			popup.boxerName = Screens.Add<ChangeNameInputField>(popupGo, "name");
			popup.boxerNick = Screens.Add<ChangeNameInputField>(popupGo, "nick");
			popup.btnBuy = Screens.Button(popupGo, "ibtn_buy");
			popup.btnCancel = Screens.Button(popupGo, "ibtn_cancel");
			popup.boxerTexture = Screens.BoxerTexture(popupGo);
			LocalMarket market = page.AddComponent<LocalMarket>();
			// cameraName is read from the market component itself, and the popup shares the
			// stage's Character3DSelection.
			market.stage = Screens.Stage(page, market.cameraName, "CameraEditBoxer").gameObject;
			popup.stage = market.stage.GetComponent<Character3DSelection>();
			market.boxerEditPopup = popupGo;
			market.btnClose = Screens.Button(page, "ibtn_close");
			market.tabs = Screens.Tabs(page, CharacterAttributes.categories);
			Screens.BoxerTexture(page);
			page.AddComponent<GymSlotCheck>();
			market.scrollView = Screens.Go("scroll", page);
			GameObject list = Screens.Go("list", market.scrollView);
			list.AddComponent<UICenterOnChild>();
			list.AddComponent<UIArrayListWrapped>();
			// Two inactive rows, row0 and row1, found later by Row through the path list/row<i>.
			// Tests wait until a row's product is set.
			for (int i = 0; i < 2; i++)
			{
				GameObject rowGo = Screens.Go("row" + i, list, false);
				CharacterBaseShopItem row = rowGo.AddComponent<CharacterBaseShopItem>();
				row.price = Screens.Price(rowGo);
				row.btnBuy = Screens.ImageButton(rowGo, "ibtn_buy");
				row.timer = Screens.Go("timer", rowGo);
				Screens.Label(row.timer, "txt_timer");
				Screens.Label(rowGo, "status");
				Screens.Add<StatsPanel>(rowGo, "stats");
				Screens.Add<LevelBar>(rowGo, "level").value = Screens.Label(rowGo, "txt_level");
			}
			return market;
		}

		static CharacterBaseShopItem Row(LocalMarket market, int i)
		{
			// Looks up row i by path under the scroll view's list.
			return market.scrollView.transform.FindChild("list/row" + i).GetComponent<CharacterBaseShopItem>();
		}

		[Fact]
		public void LocalMarket_HiredBoxerTakesTheGivenNamesJoinsTheGymAndItsRowShowsHired()
		{
			Start();
			BoxerEditPopup popup;
			LocalMarket market = Market(out popup);
			// Waits until the market has filled the first row with an offer.
			ui.Shown(() => Row(market, 0).product != null);
			// Switching to the MIDDLE tab refills the rows, so row 0 now holds a MIDDLE offer.
			Assert.True(UICamera.Click(market.tabs.transform.FindChild("tab_MIDDLE").gameObject));
			CharacterBaseShopItem row = Row(market, 0);
			CharacterBase offer = row.product;
			Assert.Equal("MIDDLE", offer.Weight);
			// Balance before buying; the offer's coin price must be deducted from it.
			int coins = PlayerData.Instance.Credits.Coins;

			Assert.True(UICamera.Click(row.btnBuy));
			// Waits for the popup to open with a suggested name already filled in, then replaces
			// the name and the nick by typing.
			ui.Shown(() => popup.gameObject.activeSelf && popup.boxerName.text != "");
			popup.boxerName.text = "";
			UICamera.Type(popup.boxerName.gameObject, "Iron Mike");
			popup.boxerNick.text = "";
			UICamera.Type(popup.boxerNick.gameObject, "Bull");
			Assert.True(UICamera.Click(popup.btnBuy));
			// The popup closes once the server's reply to the purchase arrives.
			Assert.True(f.RunUntil(() => !popup.gameObject.activeSelf));

			// Index 0 is the boxer hired in Start, and index 1 is the one just bought.
			Character boxer = CharacterManager.Instance.Characters.Get(1);
			Assert.Equal(2, CharacterManager.Instance.Characters.Count);
			Assert.Equal(new[] { "Iron Mike", "Bull", "MIDDLE" }, new[] { boxer.Name, boxer.Alias, boxer.Weight });
			Assert.Equal(coins - offer.price.coins, PlayerData.Instance.Credits.Coins);
			Assert.True(offer.hired);
			// One more frame lets the row hide its buy button and show the hired status.
			PlayerLoop.Frame();
			Assert.False(row.btnBuy.activeSelf);
			Assert.Equal(TextManager.GetText("TXT_hired"), row.transform.FindChild("status").GetComponent<UILabel>().text);
		}

		[Fact]
		public void LocalMarket_ShortNameIsRefusedAndAFullGymPointsToBuyingASlot()
		{
			Start();
			BoxerEditPopup popup;
			LocalMarket market = Market(out popup);
			ui.Shown(() => Row(market, 1).product != null);
			CharacterBaseShopItem row = Row(market, 1);
			Assert.True(UICamera.Click(row.btnBuy));
			ui.Shown(() => popup.gameObject.activeSelf && popup.boxerName.text != "");
			// Two characters are refused, so MIN_NAME_CHARS is above 2 here.
			popup.boxerName.text = "Al";
			// With the request count unchanged, the refusal is shown to happen on the client
			// without contacting the server.
			int requests = f.Server.Requests;

			Assert.True(UICamera.Click(popup.btnBuy));
			ui.Shown(() => ui.DialogText != null);
			Assert.Equal(TextManager.GetFormattedText("TXT_error_boxer_name_length", CharacterAttributes.MIN_NAME_CHARS), ui.DialogText);
			Assert.Equal(requests, f.Server.Requests);
			Assert.Single(CharacterManager.Instance.Characters);

			UICamera.Click(ui.Dialog.btnCancel);
			ui.Shown(() => ui.DialogText == null);
			Assert.True(UICamera.Click(popup.btnCancel));
			ui.Shown(() => !popup.gameObject.activeSelf);
			// A second hired boxer fills the gym. The next buy click shows the slot hint instead
			// of opening the popup.
			f.Hire("HEAVY");
			Assert.True(UICamera.Click(row.btnBuy));
			ui.Shown(() => ui.DialogText != null);
			Assert.Equal(TextManager.GetText("HINT_BUY_SLOT"), ui.DialogText);
			Assert.False(popup.gameObject.activeSelf);
		}

		[Fact]
		public void LocalMarket_OffersExpireWhileAwayAndTheNextVisitBringsNewOnes()
		{
			Start();
			BoxerEditPopup popup;
			LocalMarket market = Market(out popup);
			ui.Shown(() => Row(market, 1).product != null);
			CharacterBaseShopItem row = Row(market, 1);
			CharacterBase offer = row.product;

			// Moves the server clock forward one day; the sync brings the new time to the client,
			// so the shown offer expires.
			f.Server.TimeShift = TimeSpan.FromDays(1);
			f.Run(PlayerData.Instance.Syncronize());
			Assert.True(f.RunUntil(() => offer.expired && !row.btnBuy.activeSelf));
			Assert.Equal(TextManager.GetText("TXT_expired"), row.transform.FindChild("status").GetComponent<UILabel>().text);

			// Calls RefreshContents by name through Unity's SendMessage, as a later visit to the
			// page would.
			market.SendMessage("RefreshContents");
			// Waits until the row holds a different offer object.
			ui.Shown(() => row.product != offer);
			Assert.False(row.product.expired);
			Assert.True(row.btnBuy.activeSelf);
		}

		// The market's sell page (its list rows and 3D stage) and the sell options view it opens.
		CharacterSell SellPage(out CharacterSellOptions options)
		{
			// Both views start hidden. ShowView at the end opens the page as a panel.
			GameObject page = Screens.Go("MarketSell", ui.Root, false);
			GameObject optionsGo = Screens.Go("SellOptions", ui.Root, false);
			options = optionsGo.AddComponent<CharacterSellOptions>();
			options.boxerName = Screens.Label(optionsGo, "txt_name");
			options.coinsGauge = Screens.Add<IntegerGauge>(optionsGo, "gauge");
			options.coinsGauge.btnPlus = Screens.Button(options.coinsGauge.gameObject, "ibtn_plus");
			options.coinsGauge.label = Screens.Label(options.coinsGauge.gameObject, "txt_value");
			options.promoGroup = Screens.Go("promotions", optionsGo);
			// One price, label and checkbox per promotion, at promoGroup/promo<i>/check. All
			// checkboxes share promoGroup as radioButtonRoot, so they act as one radio group.
			for (int i = 0; i < GameDatabase.Instance.Promotions.Count; i++)
			{
				GameObject promo = Screens.Price(options.promoGroup, "promo" + i);
				Screens.Label(promo, "txt_promo");
				Screens.Add<UICheckbox>(promo, "check").radioButtonRoot = options.promoGroup.transform;
			}

			CharacterSell sell = page.AddComponent<CharacterSell>();
			sell.stage = Screens.Stage(page, sell.cameraName).gameObject;
			sell.sellOptionsView = optionsGo;
			sell.no_boxers = Screens.Go("no_boxers", page);
			Screens.Label(sell.no_boxers, "baloon").gameObject.AddComponent<TextBaloon>();
			Screens.BoxerTexture(page);
			sell.scrollView = Screens.Go("scroll", page);
			Screens.Add<UIGrid>(sell.scrollView, "grid").gameObject.AddComponent<UICenterOnChild>();
			// Inactive row template with no parent, handed to ListView as itemPrefab. SaleRow
			// later finds the CharacterSaleItem components under the scroll view.
			GameObject item = Screens.Go("SaleItem", null, false);
			CharacterSaleItem row = item.AddComponent<CharacterSaleItem>();
			row.btnSell = Screens.Button(item, "ibtn_sell");
			row.txtName = Screens.Label(item, "txt_name");
			row.txtStatus = Screens.Label(item, "txt_status");
			row.price = Screens.Price(item);
			page.AddComponent<ListView>().itemPrefab = item;
			UIManager.ShowView(page, UIManager.OpenMode.Panel);
			return sell;
		}

		static CharacterSaleItem SaleRow(CharacterSell page, Character boxer)
		{
			// Gives null while no row shows that boxer; tests wait on != null or == null.
			return page.scrollView.GetComponentsInChildren<CharacterSaleItem>().FirstOrDefault(r => r.item != null && r.item.character == boxer);
		}

		// A boxer put on sale as the sell options view does it (no promotion fee) and takes the reply.
		CharacterOnSale PutOnSale(Character boxer)
		{
			// A sale at 300 coins with the first promotion. Both cost arguments are set to 0 so
			// that no fee is charged.
			var sale = new CharacterOnSale(boxer, false);
			sale.options.coins = 300;
			sale.options.promotion = GameDatabase.Instance.Promotions[0];
			var sell = new CharacterSellCommand(sale, sale.options);
			sell.SetArg("cost.coins", 0);
			sell.SetArg("cost.gems", 0);
			f.Run(sell);
			// The reply's sale_status fills the sale, including the saleId that ServerSale looks
			// up.
			sale.ParseFromJSON(sell.GetJsonObject().GetObject("sale_status"));
			// Moves the boxer out of the gym and into the sales list on the client.
			CharacterManager.Instance.Characters.RemoveCharacter(boxer);
			CharacterManager.Instance.AddToSales(sale);
			return sale;
		}

		// Time on the server passes the sale's end; the next reply brings the client's clock along.
		void SaleTimeEnds()
		{
			// marketplaceSellDuration is in seconds, so this moves the server one minute past the
			// end of the sale.
			f.Server.TimeShift = TimeSpan.FromSeconds(GameDatabase.Instance.Configuration.marketplaceSellDuration + 60);
			f.Run(PlayerData.Instance.Syncronize());
		}

		GameServer.Sale ServerSale(string id)
		{
			// Searches the sales of every player. Single throws if no sale, or more than one, has
			// that id.
			return f.Players().SelectMany(p => p.Sales).Single(s => s.Id == id);
		}

		[Fact]
		public void Sell_BoxerGoesFromTheGymToTheSalesListAtTheChosenPriceAndThePromotionIsPaid()
		{
			Start();
			Character boxer = f.Hire("MIDDLE");
			CharacterSellOptions options;
			CharacterSell page = SellPage(out options);
			ui.Shown(() => SaleRow(page, boxer) != null);
			int coins = PlayerData.Instance.Credits.Coins;
			// The test checks promo1, so this is the promotion it expects to be charged.
			SellPromotion promotion = GameDatabase.Instance.Promotions[1];

			Assert.True(UICamera.Click(SaleRow(page, boxer).btnSell));
			ui.Shown(() => options.gameObject.activeSelf);
			UICamera.Click(options.promoGroup.transform.FindChild("promo1/check").gameObject);
			UICamera.Click(options.coinsGauge.btnPlus);
			int price = options.coinsGauge.Value;
			// Calls OnConfirm by name through SendMessage, with the options object as its
			// argument.
			options.SendMessage("OnConfirm", options.gameObject);
			ui.Shown(() => ui.DialogText != null);
			Assert.Equal(TextManager.GetFormattedText("TXT_character_sell_confirm", boxer.Name), ui.DialogText);
			// btn1 answers yes to the confirmation.
			UICamera.Click(ui.Dialog.btn1);
			ui.Shown(() => page.gameObject.activeSelf && SaleRow(page, boxer) != null);

			CharacterOnSale sale = CharacterManager.Instance.Sales.List.Single();
			Assert.Same(boxer, sale.character);
			Assert.DoesNotContain(boxer, CharacterManager.Instance.Characters);
			Assert.True(sale.IsActive && sale.IsOnSale && !sale.IsSold);
			Assert.Equal(GameDatabase.Instance.Configuration.sellMinCoins + options.coinsGauge.step, price);
			Assert.Equal(price, ServerSale(sale.saleId).Coins);
			Assert.Same(promotion, sale.options.promotion);
			// Only the promotion's coin price is taken now; the sale price is paid only when the
			// boxer is collected after selling.
			Assert.Equal(coins - promotion.price.coins, PlayerData.Instance.Credits.Coins);
			Assert.Equal(TextManager.GetText("TXT_on_sale"), SaleRow(page, boxer).txtStatus.text);
		}

		[Fact]
		public void SoldWhileAway_TheSaleEndsAsSoldAndItsMoneyIsCollected()
		{
			Start();
			Character boxer = f.Hire("MIDDLE");
			CharacterOnSale sale = PutOnSale(boxer);
			// Marks the sale sold on the server before its time ends.
			ServerSale(sale.saleId).Sold = true;
			SaleTimeEnds();
			Assert.True(f.RunUntil(() => sale.IsSold));
			int coins = PlayerData.Instance.Credits.Coins;

			CharacterSellOptions options;
			CharacterSell page = SellPage(out options);
			ui.Shown(() => SaleRow(page, boxer) != null);
			Assert.Equal(TextManager.GetText("TXT_sold"), SaleRow(page, boxer).txtStatus.text);
			Assert.True(UICamera.Click(SaleRow(page, boxer).btnSell));
			// Collecting adds exactly the sale's price, 300 coins as set by PutOnSale.
			Assert.True(f.RunUntil(() => PlayerData.Instance.Credits.Coins == coins + sale.options.coins));
			Assert.Empty(CharacterManager.Instance.Sales.List);
			Assert.Null(CharacterManager.Instance.GetCharacterById(boxer.id));
			// Collecting either removes the row or hides it.
			Assert.True(f.RunUntil(() => SaleRow(page, boxer) == null || !SaleRow(page, boxer).gameObject.activeSelf));
		}

		[Fact]
		public void SoldWhileAway_TwoCollectedDuringTheGainAnimationLeaveOnlyTheirRows()
		{
			Start();
			// The boxer hired in Start, the only one not put on sale.
			Character kept = CharacterManager.Instance.Characters.Get(0);
			CharacterOnSale[] sales = { PutOnSale(f.Hire("MIDDLE")), PutOnSale(f.Hire("HEAVY")) };
			foreach (CharacterOnSale sale in sales) ServerSale(sale.saleId).Sold = true;
			SaleTimeEnds();
			Assert.True(f.RunUntil(() => sales.All(s => s.IsSold)));
			CharacterSellOptions options;
			CharacterSell page = SellPage(out options);
			ui.Shown(() => SaleRow(page, kept) != null);

			// ToList takes a copy of the sold rows before the clicks change the list. Each click
			// waits until the sales count drops.
			foreach (CharacterSaleItem row in page.scrollView.GetComponentsInChildren<CharacterSaleItem>().Where(r => r.item.IsSold).ToList())
			{
				int count = CharacterManager.Instance.Sales.Count;
				Assert.True(UICamera.Click(row.btnSell));
				Assert.True(f.RunUntil(() => CharacterManager.Instance.Sales.Count < count));
			}
			// The gain animations are still running after both collections. The sold rows may be
			// removed only after the animations end and one more frame has run.
			Assert.True(BonusAnimations.Instance.HasActiveAnimations);
			Assert.True(f.RunUntil(() => !BonusAnimations.Instance.HasActiveAnimations));
			PlayerLoop.Frame();
			// The rows are compared by weight: only the kept boxer's row may remain.
			Assert.Equal(new[] { kept.Weight }, page.scrollView.GetComponentsInChildren<CharacterSaleItem>().Select(r => r.item.character.Weight));
		}

		[Fact]
		public void ExpiredWhileAway_TheUnsoldBoxerIsBroughtBackToTheGym()
		{
			Start();
			Character boxer = f.Hire("MIDDLE");
			CharacterOnSale sale = PutOnSale(boxer);
			SaleTimeEnds();
			Assert.True(f.RunUntil(() => !sale.IsActive));
			Assert.False(sale.IsSold);

			CharacterSellOptions options;
			CharacterSell page = SellPage(out options);
			ui.Shown(() => SaleRow(page, boxer) != null);
			Assert.Equal(TextManager.GetText("TXT_expired"), SaleRow(page, boxer).txtStatus.text);
			Assert.True(UICamera.Click(SaleRow(page, boxer).btnSell));
			// Bringing the boxer back returns it to the gym and empties the sales list.
			Assert.True(f.RunUntil(() => CharacterManager.Instance.Characters.Contains(boxer)));
			Assert.Empty(CharacterManager.Instance.Sales.List);
			Assert.False(sale.IsOnSale);
			Assert.Equal(TextManager.GetText("TXT_sell"), SaleRow(page, boxer).txtStatus.text);
		}

		[Fact]
		public void BringBack_AFullGymPointsToBuyingASlotAndASaleSoldMeanwhileBecomesCollectable()
		{
			Start();
			Character boxer = f.Hire("MIDDLE");
			CharacterOnSale sale = PutOnSale(boxer);
			// Hiring a second boxer fills the gym again while the first is on sale.
			Character other = f.Hire("HEAVY");
			SaleTimeEnds();
			Assert.True(f.RunUntil(() => !sale.IsActive));
			CharacterSellOptions options;
			CharacterSell page = SellPage(out options);
			ui.Shown(() => SaleRow(page, boxer) != null);
			int requests = f.Server.Requests;

			Assert.True(UICamera.Click(SaleRow(page, boxer).btnSell));
			ui.Shown(() => ui.DialogText != null);
			Assert.Equal(TextManager.GetText("HINT_BUY_SLOT"), ui.DialogText);
			// Same request count: the slot check is made on the client before anything is sent.
			Assert.Equal(requests, f.Server.Requests);
			UICamera.Click(ui.Dialog.btnCancel);
			ui.Shown(() => ui.DialogText == null);

			// Putting the other boxer on sale frees a slot. Meanwhile the server marks the first
			// sale sold, so the next bring-back attempt is refused.
			PutOnSale(other);
			ServerSale(sale.saleId).Sold = true;
			Assert.True(UICamera.Click(SaleRow(page, boxer).btnSell));
			ui.Shown(() => ui.DialogText != null);
			Assert.Equal(TextManager.GetText("TXT_error_mktplace_not_avail"), ui.DialogText);
			Assert.True(sale.IsSold);
			Assert.DoesNotContain(boxer, CharacterManager.Instance.Characters);
			Assert.Equal(TextManager.GetText("TXT_sold"), SaleRow(page, boxer).txtStatus.text);
		}

		// The world market page with its listing rows.
		WorldMarket WorldPage()
		{
			// Built like SellPage: the page starts hidden and is opened as a panel at the end. The
			// details view starts hidden under the UI root.
			GameObject page = Screens.Go("MarketWorld", ui.Root, false);
			WorldMarket world = page.AddComponent<WorldMarket>();
			world.tabs = Screens.Tabs(page, CharacterAttributes.categories);
			world.detailsView = Screens.Go("BoxerDetails", ui.Root, false);
			Screens.Label(Screens.Go("no_boxers", page), "baloon").gameObject.AddComponent<TextBaloon>();
			world.scrollView = Screens.Go("scroll", page);
			Screens.Add<UIGrid>(world.scrollView, "grid").gameObject.AddComponent<UICenterOnChild>();
			page.AddComponent<GymSlotCheck>();
			GameObject item = Screens.Go("WorldItem", null, false);
			CharacterMarketplaceItem row = item.AddComponent<CharacterMarketplaceItem>();
			row.btnBuy = Screens.Button(item, "ibtn_buy");
			row.btnInfo = Screens.Button(item, "ibtn_info");
			row.imgHead = Screens.Add<SnapTexture>(item, "img_head").gameObject;
			row.txtBoxerName = Screens.Label(item, "txt_name").gameObject;
			row.txtNick = Screens.Label(item, "txt_nick").gameObject;
			row.expired = Screens.Label(item, "expired").gameObject;
			Screens.Add<UISprite>(row.expired, "bg");
			row.txtTimer = Screens.Add<TextRelativeLayout>(item, "timer").gameObject;
			Screens.Label(row.txtTimer, "txt_expire");
			Screens.Label(row.txtTimer, "txt_time").gameObject.AddComponent<Timer>();
			row.boxerLevel = Screens.Add<LevelBar>(item, "level").gameObject;
			row.boxerLevel.GetComponent<LevelBar>().value = Screens.Label(row.boxerLevel, "txt_level");
			row.price = Screens.Price(item);
			page.AddComponent<ListView>().itemPrefab = item;
			UIManager.ShowView(page, UIManager.OpenMode.Panel);
			return world;
		}

		static CharacterMarketplaceItem[] Listings(WorldMarket page)
		{
			return page.scrollView.GetComponentsInChildren<CharacterMarketplaceItem>();
		}

		[Fact]
		public void WorldMarket_BoxerBoughtFromAnotherPlayerJoinsTheGymAndItsRowShowsHired()
		{
			Start();
			// A balance large enough for the listing the test buys.
			ui.Wallet(5000, 10);
			WorldMarket page = WorldPage();
			ui.Shown(() => Listings(page).Length > 0);
			CharacterMarketplaceItem row = Listings(page)[0];
			WorldMarketData listing = row.item;
			// The first listing shown comes in the LIGHT category.
			Assert.Equal("LIGHT", listing.category);
			// Copies the balance before buying, so both currencies can be compared after.
			VirtualCurrency.Credits wallet = new VirtualCurrency.Credits(PlayerData.Instance.Credits.Coins, PlayerData.Instance.Credits.Gems);

			Assert.True(UICamera.Click(row.btnBuy));
			// A count of 2 means Start's boxer plus the bought one; Last is the new boxer.
			Assert.True(f.RunUntil(() => CharacterManager.Instance.Characters.Count == 2));
			Character boxer = CharacterManager.Instance.Characters.Last();
			Assert.Equal(new[] { listing.character.Name, "LIGHT" }, new[] { boxer.Name, boxer.Weight });
			Assert.Equal(wallet.coins - listing.price.coins, PlayerData.Instance.Credits.Coins);
			Assert.Equal(wallet.gems - listing.price.gems, PlayerData.Instance.Credits.Gems);
			Assert.True(listing.hired);
			Assert.False(row.btnBuy.activeSelf);
			Assert.Equal(TextManager.GetText("TXT_hired"), row.expired.GetComponent<UILabel>().text);
		}

		[Fact]
		public void WorldMarket_ListingSoldMeanwhileIsMarkedSoldAndAnExpiredOneHidesItsBuyButton()
		{
			Start();
			ui.Wallet(5000, 10);
			WorldMarket page = WorldPage();
			ui.Shown(() => Listings(page).Length > 1);
			CharacterMarketplaceItem sold = Listings(page)[0], late = Listings(page)[1];
			// Reads the server's non-public list of bot listings by reflection and marks the first
			// shown listing sold after the client has listed it.
			var botSales = (List<GameServer.Sale>)typeof(GameServer.Server)
				.GetField("_botSales", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f.Server);
			botSales.Single(s => s.Id == sold.item.id).Sold = true;

			Assert.True(UICamera.Click(sold.btnBuy));
			ui.Shown(() => ui.DialogText != null);
			Assert.Equal(TextManager.GetText("TXT_error_mktplace_not_avail"), ui.DialogText);
			Assert.True(sold.item.sold);
			Assert.Equal(TextManager.GetText("TXT_sold"), sold.expired.GetComponent<UILabel>().text);
			Assert.Single(CharacterManager.Instance.Characters);
			UICamera.Click(ui.Dialog.btnCancel);

			// One day later the second listing has expired. Click returns false because its buy
			// button is hidden, and no boxer is added.
			f.Server.TimeShift = TimeSpan.FromDays(1);
			f.Run(PlayerData.Instance.Syncronize());
			ui.Shown(() => ui.DialogText == null);
			Assert.False(UICamera.Click(late.btnBuy));
			Assert.Equal(TextManager.GetText("TXT_expired"), late.expired.GetComponent<UILabel>().text);
			Assert.Single(CharacterManager.Instance.Characters);
		}

		// The boxers screen: the gym slots from their prefab, with the 3D stage and markers.
		BoxerSelection Boxers()
		{
			GameObject page = Screens.Go("Boxers", ui.Root, false);
			// Inactive slot template with a full part (buttons, info panel, bubbles) and an empty
			// part (action button, price, label).
			GameObject slot = Screens.Go("BoxerSlot", null, false);
			CharacterSelectionItem item = slot.AddComponent<CharacterSelectionItem>();
			item.fullSlot = Screens.Go("BC_FullSlot", slot).transform;
			foreach (string button in new[] { "ibtn_equip", "ibtn_stat", "ibtn_train" })
				Screens.ImageButton(item.fullSlot.gameObject, button);
			GameObject panel = Screens.Go("boxer_info", item.fullSlot.gameObject);
			// Each label gets its own child named "info", so the panel holds three siblings with
			// that name.
			foreach (string path in new[] { "txt_name", "txt_nickname", "txt_category" })
				Screens.Label(Screens.Go("info", panel), path);
			Screens.Add<LevelBar>(panel, "level").value = Screens.Label(panel, "txt_level");
			Screens.Add<BeltsList>(panel, "belts");
			Screens.Add<StatsPanel>(panel, "stats");
			Screens.Add<CharacterCareerPanel>(panel, "statistics");
			foreach (string note in new[] { "activities", "training_note" })
				Screens.Label(Screens.Add<ActivitiesBubble>(item.fullSlot.gameObject, note).gameObject, "txt_count");
			item.emptySlot = Screens.Go("BC_EmptySlot", slot).transform;
			Screens.ImageButton(item.emptySlot.gameObject, "ibtn_action");
			Screens.Price(item.emptySlot.gameObject);
			Screens.Label(item.emptySlot.gameObject, "txt_empty");

			BoxerSelection boxers = page.AddComponent<BoxerSelection>();
			boxers.boxerItemPrefab = slot;
			boxers.scrollView = Screens.Go("scroll", page);
			boxers.scrollView.AddComponent<UIDraggablePanel>();
			Screens.Add<UICenterOnChild>(boxers.scrollView, "list");
			boxers.equipView = Screens.Go("Equip", ui.Root, false);
			boxers.trainingView = Screens.Go("Training", ui.Root, false);
			boxers.stage = Screens.Stage(page, "CameraLarge").gameObject;
			boxers.trainingSpinner = Screens.Add<AttachToObject>(page, "spinner").transform;
			boxers.injuryObject = Screens.Add<AttachToObject>(page, "injury").transform;
			boxers.injuryObject.gameObject.AddComponent<CharacterInjured>();
			Screens.BoxerTexture(Screens.Go("boxer", page));
			UIManager.ShowView(page, UIManager.OpenMode.Panel);
			return boxers;
		}

		static CharacterSelectionItem Slot(BoxerSelection boxers, int i)
		{
			// Returns null for an index past the list's last child, so tests can wait until slot i
			// exists.
			Transform list = boxers.scrollView.transform.FindChild("list");
			return i < list.childCount ? list.GetChild(i).GetComponent<CharacterSelectionItem>() : null;
		}

		static GameObject SlotAction(BoxerSelection boxers, int i)
		{
			return Slot(boxers, i).emptySlot.FindChild("ibtn_action").gameObject;
		}

		[Fact]
		public void GymSlot_TheNextLockedSlotIsBoughtAndTheOneAfterItBecomesBuyable()
		{
			Start();
			// Sets the server's arena wins to the unlock threshold, so buying slots opens after
			// the sync.
			f.Players().Single().Stats["totalArenaWins"] = GameDatabase.Instance.Configuration.marketUnlockVictories;
			f.Run(PlayerData.Instance.Syncronize());
			BoxerSelection boxers = Boxers();
			// Slots are counted from 0, so index slots is the first locked slot. For example, with
			// 2 owned slots, Slot 2 is next to unlock and Slot 3 is not.
			int slots = PlayerData.Instance.GymSlotCount, coins = PlayerData.Instance.Credits.Coins;
			BoxerSlots config = GameDatabase.Instance.BoxerSlotsConfig;
			ui.Shown(() => Slot(boxers, slots) != null && Slot(boxers, slots).data != null && Slot(boxers, slots).data.nextToUnlock);
			Assert.False(Slot(boxers, slots + 1).data.nextToUnlock);

			Assert.True(UICamera.Click(SlotAction(boxers, slots)));
			Assert.True(f.RunUntil(() => PlayerData.Instance.GymSlotCount == slots + 1));
			// The price comes from slotParams at the current slot count.
			Assert.Equal(coins - config.slotParams[slots].coins, PlayerData.Instance.Credits.Coins);
			Assert.Equal(slots + 1, f.Players().Single().GymSlots);
			Assert.False(Slot(boxers, slots).data.slotLocked);
			Assert.True(Slot(boxers, slots + 1).data.nextToUnlock);
			Assert.True(SlotAction(boxers, slots + 1).activeSelf);
			Assert.Equal(TextManager.GetText("TXT_empty_slot"), Slot(boxers, slots).emptySlot.FindChild("txt_empty").GetComponent<UILabel>().text);
		}

		[Fact]
		public void GymSlot_NoneIsForSaleBeforeTheMarketOpensAndAFreeSlotTellsTheWinsStillNeeded()
		{
			Start();
			BoxerSelection boxers = Boxers();
			int slots = PlayerData.Instance.GymSlotCount;
			// Without the wins, the first locked slot is not next to unlock and its action button
			// stays hidden.
			ui.Shown(() => Slot(boxers, slots) != null && Slot(boxers, slots).data != null && Slot(boxers, slots).data.slotLocked);
			Assert.False(Slot(boxers, slots).data.nextToUnlock);
			Assert.False(SlotAction(boxers, slots).activeSelf);

			// Slot 1's action is clicked while the market is closed. The alert gives the number of
			// wins needed, and the slot count is unchanged.
			Assert.True(UICamera.Click(SlotAction(boxers, 1)));
			ui.Shown(() => ui.DialogText != null);
			Assert.Equal(TextManager.GetFormattedText("TXT_feature_locked", GameDatabase.Instance.Configuration.marketUnlockVictories), ui.DialogText);
			Assert.Equal(slots, PlayerData.Instance.GymSlotCount);
		}
	}
}
