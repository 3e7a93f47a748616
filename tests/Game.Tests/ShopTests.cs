/*
 * Runs the shop screens against the server fixture: buying fight items, buying, equipping and
 * upgrading outfit items, paying a coin shortfall in bucks, and buying coin packs. xUnit builds a
 * new instance for each test, so each test gets its own ServerFixture, and Dispose tears it down.
 * Each test calls Start first, which signs in, syncs, hires the boxer and builds the Screens the
 * helpers hang their objects on. The helpers wire up the objects and fields a component reads
 * before the view is shown. The tests then click through UICamera and wait on the fixture until
 * client state and the server's Player agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.MarketTests;

namespace Game.Tests
{
	// The shops: fight items, outfit items bought, equipped and upgraded, coins bought with bucks and a coin
	// shortfall paid in bucks, through the screens' own components and the server stand-in.
	public class ShopTests : IDisposable
	{
		/// <summary>
		/// Created with the instance, so no state carries over between tests; ui, boxer and Player
		/// all read through it.
		/// </summary>
		readonly ServerFixture f = new ServerFixture();
		/// <summary>
		/// Stays null until Start runs, so OutfitShop, Credits and the equip and upgrade pages can
		/// only be built after Start.
		/// </summary>
		Screens ui;
		Character boxer;

		public void Dispose()
		{
			f.Dispose();
		}

		// A signed-in player past the tutorials with a first boxer, synced, with the UI up.
		void Start()
		{
			// Signing in comes first and syncing second, so Hire runs against a synced player; the
			// tutorials are completed before the Screens are built.
			f.SignIn();
			f.Sync();
			boxer = f.Hire();
			PlayerData.Instance.Tutorial.mainTutorial.Completed();
			PlayerData.Instance.Tutorial.secondTutorial.Completed();
			ui = new Screens(f);
		}

		GameServer.Player Player
		{
			get { return f.Players().Single(); }
		}

		// A shop row as the shop prefabs hold it.
		static ShopBaseItem Item(GameObject parent, string name)
		{
			// Builds the children and fields a ShopBaseItem is given (icon, price, buy button)
			// plus an inactive flash child; with a null parent the row stands alone as a prefab.
			GameObject go = Screens.Go(name, parent, false);
			ShopBaseItem item = go.AddComponent<ShopBaseItem>();
			item.imgIcon = Screens.Add<UISprite>(go, "img_icon").gameObject;
			item.price = Screens.Price(go);
			item.btnBuy = Screens.Button(go, "ibtn_buy");
			Screens.Add<TweenAlpha>(go, "flash").gameObject.SetActive(false);
			return item;
		}

		// An outfit item bought as the visual shop buys it and takes the reply.
		VisualItem Own(string id)
		{
			ShopProductProxy product = GameDatabase.Instance.ShopDB.GetProductById(id);
			var buy = new ShopItemBuy(product);
			// Both cost arguments are set to zero before the request runs.
			buy.SetArg("cost.coins", 0);
			buy.SetArg("cost.gems", 0);
			f.Run(buy);
			// After the request, the test adds the product to the local inventory itself, at the
			// product's quantity, and returns that item for later identity checks.
			return PlayerData.Instance.Inventory.AddProduct(product, product.Quantity);
		}

		// The "+" on the next match's fight items opens the fight-item categories less those the boxer already has;
		// a category's product bought for the current boxer goes into its slots and the shop goes back to the match.
		[Fact]
		public void FightItems_OfTwoCategoriesAreBoughtThroughTheCategoriesScreen()
		{
			Start();
			GameObject matches = Screens.Go("MatchSelection", ui.Root, false);
			GameObject match = Screens.Go("MatchRow", matches);
			match.AddComponent<ChallengeMatchListItem>();
			GameObject categories = Screens.Go("ShopCategories", ui.Root, false);
			ShopCategoriesController controller = categories.AddComponent<ShopCategoriesController>();
			controller.listView = Screens.Go("list", categories);
			BasicList list = Screens.Add<BasicList>(controller.listView, "grid");
			list.itemPrefab = Screens.Go("CategoryRow", null, false);
			list.itemPrefab.AddComponent<BoxCollider>();
			Screens.Label(list.itemPrefab, "txt_name");
			Screens.Add<UISprite>(list.itemPrefab, "img_icon");
			ui.MainMenu.AddComponent<ShopShortcut>().shopCategories = categories;
			GameObject page = controller.productList = Screens.Go("ShopProductList", ui.Root, false);
			ShopProductListController shop = page.AddComponent<ShopProductListController>();
			// A chained assignment, so all three collect fields share one stand-alone row object.
			shop.collectEnergyRestore = shop.collectTechnique = shop.collectStatsBoost = Item(null, "CollectItem").gameObject;
			shop.txtPageTitle = Screens.Label(page, "txt_title").gameObject;
			shop.desc = Screens.Label(page, "txt_desc");
			shop.listView = Screens.Go("list", page);
			Screens.Add<BasicList>(shop.listView, "grid").gameObject.AddComponent<UICenterOnChild>();
			UIManager.ShowView(matches, UIManager.OpenMode.Panel);
			ui.Shown(() => matches.activeSelf);
			var bought = new List<ShopProductProxy>();
			int coins = PlayerData.Instance.Credits.Coins;

			for (int i = 0; i < 2; i++)
			{
				// Calls the match row's OnBuyFightItem handler the way its "+" button would,
				// passing the row itself.
				match.SendMessage("OnBuyFightItem", match);
				ui.Shown(() => categories.activeSelf && list.Count > 0);
				// Only the active rows count, in list order, so hidden leftover rows don't show up
				// in the comparison.
				string[] shown = list.Cast<GameObject>().Where(r => r.activeSelf).Select(r => r.name).ToArray();
				// Expects the COLLECT categories minus those already bought, in the same order. On
				// the second pass the first purchase's category is gone, so the first shown row is
				// a different category.
				Assert.Equal(GameDatabase.Instance.ShopDB.FilterCategories("COLLECT").Select(c => c.id).Except(bought.Select(p => p.Category)), shown);
				Assert.Equal(TextManager.GetText(shown[0]), list.GetItem(0).GetComponentInChildren<UILabel>().text);
				Assert.True(UICamera.Click(list.GetItem(0)));
				ui.Shown(() => page.GetComponentInChildren<ShopBaseItem>() != null);
				ShopBaseItem row = page.GetComponentInChildren<ShopBaseItem>();
				// The product page opened on the clicked category, which proves the category
				// reached the product list.
				Assert.Equal(shown[0], row.product.Category);
				bought.Add(row.product);
				Assert.True(UICamera.Click(row.btnBuy));
				// One purchase is complete only when both shop pages have closed and the match
				// list is back.
				Assert.True(f.RunUntil(() => !page.activeSelf && !categories.activeSelf && matches.activeSelf));
			}
			string[] ids = bought.Select(p => p.ID).ToArray();
			// The client's boxer and the server's boxer both list the two product IDs in purchase
			// order.
			Assert.Equal(ids, boxer.fightItems);
			Assert.Equal(ids, Player.Boxer(boxer.id).FightItems);
			Assert.True(bought.All(p => p.price.coins > 0));
			Assert.Equal(coins - bought.Sum(p => p.price.coins), PlayerData.Instance.Credits.Coins);
		}

		// The visual shop page on a category of the boxer's weight.
		VisualShop OutfitShop(string category)
		{
			GameObject page = Screens.Go("VisualShop", ui.Root, false);
			VisualShop shop = page.AddComponent<VisualShop>();
			shop.listView = Screens.Go("list", page);
			GameObject grid = Screens.Add<UIArrayListWrapped>(shop.listView, "grid").gameObject;
			// Two rows are placed in the grid ahead of time, ready for the page to fill.
			for (int i = 0; i < 2; i++)
				Item(grid, "item" + i);
			shop.tabs = Screens.Tabs(page, "ICV_SHIELDS", "ICV_HELMETS");
			// The weight and category are set in the context before ShowView, so they are in place
			// when the page opens.
			UIManager.Context.SetString("Shop/WeightCategory", boxer.Weight);
			UIManager.Context.SetString("Shop/Category", category);
			UIManager.ShowView(page, UIManager.OpenMode.Panel);
			ui.Shown(() => page.GetComponentInChildren<ShopBaseItem>() != null);
			return shop;
		}

		[Fact]
		public void Outfit_BoughtItemIsInTheInventoryAtLevelZero()
		{
			Start();
			VisualShop shop = OutfitShop("ICV_SHIELDS");
			// Single requires exactly one priced row on the shields page and throws otherwise.
			ShopBaseItem row = shop.GetComponentsInChildren<ShopBaseItem>().Single(r => r.product.price.NotZero);
			ShopProductProxy product = row.product;
			int coins = PlayerData.Instance.Credits.Coins;

			Assert.True(UICamera.Click(row.btnBuy));
			Assert.True(f.RunUntil(() => PlayerData.Instance.Inventory.IsVisualAlreadyPresent(product.ID)));
			Assert.Equal(0, PlayerData.Instance.Inventory.GetVisualItemById(product.ID).itemLevel);
			// The server holds the new item at level 0 as well.
			Assert.Equal(0, Player.Inventory[product.ID]);
			Assert.Equal(coins - product.price.coins, PlayerData.Instance.Credits.Coins);
		}

		[Fact]
		public void CoinShortfall_IsPaidWithBucksOnceTheConversionIsConfirmed()
		{
			Start();
			VisualShop shop = OutfitShop("ICV_SHIELDS");
			ShopBaseItem row = shop.GetComponentsInChildren<ShopBaseItem>().Single(r => r.product.price.NotZero);
			ShopProductProxy product = row.product;
			// Leaves the player exactly 60 coins short of the price, with 10 bucks available to
			// cover it.
			ui.Wallet(product.price.coins - 60, 10);
			// The bucks the dialog should ask for; the same conversion is expected in the dialog
			// text and in the final balance.
			int gems = VirtualCurrency.ConvertCoinsToGems(60);

			Assert.True(UICamera.Click(row.btnBuy));
			ui.Shown(() => ui.DialogText != null);
			Assert.Equal(TextManager.GetFormattedText("TXT_alert_convert_bucks", 60, gems), ui.DialogText);
			Assert.True(UICamera.Click(ui.Dialog.btn1));
			Assert.True(f.RunUntil(() => PlayerData.Instance.Inventory.IsVisualAlreadyPresent(product.ID)));
			// Coins end at zero: (price − 60) plus the 60 converted, minus the price. For a price
			// of 200, the player goes from 140 to 200 to 0.
			Assert.Equal(0, PlayerData.Instance.Credits.Coins);
			Assert.Equal(10 - gems, PlayerData.Instance.Credits.Gems);
			Assert.Equal(new[] { 0, 10 - gems }, new[] { Player.Coins, Player.Gems });
		}

		[Fact]
		public void CoinShortfall_CancelledOrShortOfBucksBuysNothing()
		{
			Start();
			VisualShop shop = OutfitShop("ICV_SHIELDS");
			ShopBaseItem row = shop.GetComponentsInChildren<ShopBaseItem>().Single(r => r.product.price.NotZero);
			ui.Wallet(row.product.price.coins - 60, 10);
			// Server requests are counted before the click; a cancelled shortfall must not add
			// any.
			int requests = f.Server.Requests;

			Assert.True(UICamera.Click(row.btnBuy));
			ui.Shown(() => ui.DialogText != null);
			Assert.True(UICamera.Click(ui.Dialog.btnCancel));
			// Waits for the dialog to close, so the next click starts from a clean state.
			ui.Shown(() => ui.DialogText == null);
			Assert.Equal(requests, f.Server.Requests);

			// The same 60-coin shortfall but no bucks, so confirming the conversion leads to the
			// no-bucks alert instead of a purchase.
			ui.Wallet(row.product.price.coins - 60, 0);
			requests = f.Server.Requests;
			Assert.True(UICamera.Click(row.btnBuy));
			ui.Shown(() => ui.DialogText != null);
			Assert.True(UICamera.Click(ui.Dialog.btn1));
			string noBucks = TextManager.GetFormattedText("TXT_alert_no_bucks", VirtualCurrency.ConvertCoinsToGems(60));
			// Waits for that exact text, not just any dialog, because the conversion dialog is
			// still showing at first.
			ui.Shown(() => ui.DialogText == noBucks);
			Assert.Equal(requests, f.Server.Requests);
			Assert.False(PlayerData.Instance.Inventory.IsVisualAlreadyPresent(row.product.ID));
		}

		// The boxer's stat bars on the status bar (not started here), as the equip screen reports stat gains to them.
		static StatusBar StatusBar(GameObject parent)
		{
			// Builds one CharacterStat per name in CharacterAttributes.stats. Each
			// StatBarAnimation shares its bar's value label as textValue.
			StatusBar bar = Screens.Add<StatusBar>(Screens.Go("StatusBar", parent, false), "bar");
			bar.statsPanel = Screens.Add<StatsPanel>(bar.gameObject, "stats").gameObject;
			foreach (string stat in CharacterAttributes.stats)
			{
				CharacterStat bars = Screens.Add<CharacterStat>(bar.statsPanel, stat);
				bars.value = Screens.Label(bars.gameObject, "txt_value");
				bars.levelBar = Screens.Add<UIFilledSprite>(bars.gameObject, "level");
				bars.xpFill = Screens.Add<UIFilledSprite>(bars.gameObject, "xp");
				StatBarAnimation anim = bars.gameObject.AddComponent<StatBarAnimation>();
				anim.imgIcon = Screens.Add<UISprite>(bars.gameObject, "img_icon");
				anim.whiteBG = Screens.Add<UISprite>(bars.gameObject, "white");
				anim.textValue = bars.value;
				anim.spawner = Screens.Add<PopupSpawner>(bars.gameObject, "spawner");
			}
			return bar;
		}

		static StatModifierIcon StatIcon(GameObject parent, string name)
		{
			StatModifierIcon icon = Screens.Add<StatModifierIcon>(parent, name);
			icon.txtValue = Screens.Label(icon.gameObject, "txt_value");
			icon.imgIcon = Screens.Add<UISprite>(icon.gameObject, "img_icon");
			return icon;
		}

		static GameObject Bars(GameObject parent, string name)
		{
			GameObject bar = Screens.Add<ConsumableBar>(parent, name).gameObject;
			// Five sprites as the consumable bar's segments.
			for (int i = 0; i < 5; i++)
				Screens.Add<UISprite>(bar, "bar" + i);
			return bar;
		}

		[Fact]
		public void Equip_ChosenItemChangesTheBoxersStatsAndIsSavedOnBack()
		{
			Start();
			// Owned before the page is built, so the equip list has the shield to show.
			VisualItem shield = Own("L_SHIELD_001");
			GameObject page = Screens.Go("Equip", ui.Root, false);
			CharacterEquipController equip = page.AddComponent<CharacterEquipController>();
			equip.stage = Screens.Stage(page, "CameraEquip").gameObject;
			equip.upgradeShop = Screens.Go("UpgradeShop", ui.Root, false);
			equip.visualShop = Screens.Go("VisualShop", ui.Root, false);
			equip.btnBack = Screens.Button(page, "ibtn_back");
			equip.btnUpgrade = Screens.Button(page, "ibtn_upgrade");
			equip.btnShop = Screens.Button(page, "ibtn_shop");
			equip.statusBar = StatusBar(ui.Root);
			equip.itemCateogories = Screens.Tabs(page, "ICV_SHIELDS", "ICV_HELMETS");
			Screens.BoxerTexture(page);
			equip.scrollList = Screens.Go("scroll", page);
			GameObject list = Screens.Go("list", equip.scrollList);
			list.AddComponent<MultiColWrapped>();
			list.AddComponent<UICenterOnChild>();
			GameObject cells = Screens.Go("row", list);
			for (int i = 0; i < 2; i++)
			{
				GameObject cell = Screens.Go("cell" + i, cells, false);
				CharacterEquipItem item = cell.AddComponent<CharacterEquipItem>();
				item.icon = Screens.Add<UISprite>(cell, "img_icon");
				item.barSmall = Bars(cell, "bar");
				item.statBoost = Screens.Go("boosts", cell);
				StatIcon(item.statBoost, "boost0");
				StatIcon(item.statBoost, "boost1");
				Screens.Label(cell, "txt_tap");
				Screens.Go("equipped", cell);
			}
			UIManager.ShowView(page, UIManager.OpenMode.Panel);
			ui.Shown(() => list.GetComponentsInChildren<CharacterEquipItem>().Length == 2);
			// Finds the cell holding the exact item Own returned.
			CharacterEquipItem cellShield = list.GetComponentsInChildren<CharacterEquipItem>().Single(c => c.equipData.visual == shield);
			Assert.False(cellShield.equipData.equipped);

			// Equipping and the stat change are checked right after the click, without waiting on
			// the fixture; the server only learns of it on Back.
			Assert.True(UICamera.Click(cellShield.gameObject));
			Assert.True(cellShield.equipData.equipped);
			Assert.Equal(shield.statsBoost[4], boxer.GetStat("defense").modifier);
			Assert.True(UICamera.Click(equip.btnBack));
			Assert.True(f.RunUntil(() => !page.activeSelf));
			// The equip only reaches the server's boxer after Back closes the page.
			Assert.Contains(shield.proxy.ID, Player.Boxer(boxer.id).Visual);
		}

		[Fact]
		public void Upgrade_ItemGainsALevelForItsWearerUntilItIsFull()
		{
			Start();
			VisualItem shield = Own("L_SHIELD_001");
			// The shield is equipped first, so the upgrade has a wearer whose stats it changes.
			boxer.SetVisualItem(shield, true);
			GameObject page = Screens.Go("UpgradeShop", ui.Root, false);
			UpgradeShop shop = page.AddComponent<UpgradeShop>();
			shop.listView = Screens.Go("list", page);
			GameObject row = Screens.Go("item", Screens.Add<UIArrayListWrapped>(shop.listView, "grid").gameObject, false);
			UpgradableItem item = row.AddComponent<UpgradableItem>();
			item.icon = Screens.Add<UISprite>(row, "img_icon").gameObject;
			Screens.Button(row, "ibtn_upgrade");
			Screens.Go("fullUpgrade", row);
			Bars(row, "levelBar");
			foreach (string column in new[] { "currentStats", "upgradedStats" })
			{
				GameObject stats = Screens.Go(column, row);
				StatIcon(stats, "stat0");
				StatIcon(stats, "stat1");
			}
			Screens.Price(row);
			Screens.Add<TweenAlpha>(row, "flash").gameObject.SetActive(false);
			shop.tabs = Screens.Tabs(page, "ICV_SHIELDS", "ICV_HELMETS");
			UIManager.Context.SetString("Shop/Category", "ICV_SHIELDS");
			UIManager.ShowView(page, UIManager.OpenMode.Panel);
			ui.Shown(() => item.visual == shield);
			// The defense boost at level 0, captured before the upgrade to compare against
			// afterwards.
			int coins = PlayerData.Instance.Credits.Coins, boost = shield.statsBoost[4];
			// The price for reaching level 1, fetched before the item's level changes.
			VirtualCurrency.Credits price = shield.proxy.GetUpgradePrice(1);

			Assert.True(UICamera.Click(row.transform.FindChild("ibtn_upgrade").gameObject));
			Assert.True(f.RunUntil(() => shield.itemLevel == 1));
			Assert.Equal(1, Player.Inventory[shield.proxy.ID]);
			Assert.Equal(coins - price.coins, PlayerData.Instance.Credits.Coins);
			// The wearer's defense rises above the level-0 boost and follows the item's boost at
			// its new level.
			Assert.True(boxer.GetStat("defense").modifier > boost);
			Assert.Equal(shield.statsBoost[4], boxer.GetStat("defense").modifier);

			// Refills the wallet so the remaining upgrades can be paid for.
			ui.Wallet(5000, 10);
			// Each pass clicks once and waits for exactly one more level, so the loop stops when
			// canUpgrade turns false.
			while (shield.canUpgrade)
			{
				int level = shield.itemLevel;
				Assert.True(UICamera.Click(row.transform.FindChild("ibtn_upgrade").gameObject));
				Assert.True(f.RunUntil(() => shield.itemLevel == level + 1));
			}
			// A full item is at level 5; the row then shows the full mark and hides its upgrade
			// button.
			Assert.Equal(5, shield.itemLevel);
			Assert.True(row.transform.FindChild("fullUpgrade").gameObject.activeSelf);
			Assert.False(row.transform.FindChild("ibtn_upgrade").gameObject.activeSelf);

			// The page refreshed while an upgrade is on its way: the reply still upgrades the item paid for.
			VisualItem helmet = Own("L_HELMET_001");
			// Switches the page to helmets and clicks upgrade, then switches back to shields
			// before the reply arrives. The reply must still level the helmet, and the full shield
			// stays at 5.
			UIManager.Context.SetString("Shop/Category", "ICV_HELMETS");
			page.SendMessage("RefreshContents");
			ui.Shown(() => item.visual == helmet);
			Assert.True(UICamera.Click(row.transform.FindChild("ibtn_upgrade").gameObject));
			UIManager.Context.SetString("Shop/Category", "ICV_SHIELDS");
			page.SendMessage("RefreshContents");
			Assert.True(f.RunUntil(() => helmet.itemLevel == 1));
			Assert.Equal(5, shield.itemLevel);
		}

		// The credits shop as the cash panel's coins counter opens it, with its pack rows.
		CreditsShop Credits(string currency)
		{
			GameObject page = Screens.Go("CreditsShop", ui.Root, false);
			// The main menu's NotEnoughCredits is given this page, so Shorcuts.GoToCreditsShop
			// below opens it.
			ui.MainMenu.GetComponent<NotEnoughCredits>().creditsShop = page;
			CreditsShop shop = page.AddComponent<CreditsShop>();
			shop.btnBucks = Screens.ImageButton(page, "ibtn_bucks", true);
			shop.btnCoins = Screens.ImageButton(page, "ibtn_coins", true);
			shop.scrollList = Screens.Add<UIArrayListWrapped>(page, "list");
			// Four rows, each with the children a VirtualCreditsSku row is given, including the
			// redeem button.
			for (int i = 0; i < 4; i++)
			{
				GameObject row = Screens.Go("pack" + i, shop.scrollList.gameObject, false);
				row.AddComponent<VirtualCreditsSku>();
				Screens.Add<UISprite>(Screens.Go("img_cont", row), "img_coin2");
				GameObject paid = Screens.Label(row, "paid").gameObject;
				Screens.Add<UISprite>(paid, "img_ico_coins");
				Screens.Add<UISprite>(row, "free");
				Screens.Add<UISprite>(Screens.Button(row, "ibtn_redeem"), "img_icon");
			}
			Shorcuts.GoToCreditsShop(currency);
			ui.Shown(() => shop.scrollList.GetComponentInChildren<VirtualCreditsSku>() != null);
			return shop;
		}

		static VirtualCreditsSku Pack(CreditsShop shop, string id)
		{
			return shop.scrollList.GetComponentsInChildren<VirtualCreditsSku>().SingleOrDefault(p => p.sku.id == id);
		}

		[Fact]
		public void CoinsPacks_ArePaidInBucks_TheClientsCoinsFollowTheServers()
		{
			Start();
			CreditsShop shop = Credits(VirtualCurrency.COINS);
			for (int i = 0; i < 2; i++)
			{
				if (i > 0)
				{
					Shorcuts.GoToCreditsShop(VirtualCurrency.COINS);
					ui.Shown(() => shop.gameObject.activeSelf);
				}
				VirtualCreditsSku pack = Pack(shop, "COINS_01");
				int coins = PlayerData.Instance.Credits.Coins, gems = PlayerData.Instance.Credits.Gems;

				Assert.True(UICamera.Click(pack.transform.FindChild("ibtn_redeem").gameObject));
				Assert.True(f.RunUntil(() => !shop.gameObject.activeSelf));
				// The server gains the pack's quantity in coins and loses its value in bucks; the
				// next line requires the client to show the same totals.
				Assert.Equal(new[] { coins + pack.sku.quantity, gems - pack.sku.value }, new[] { Player.Coins, Player.Gems });
				Assert.Equal(new[] { Player.Coins, Player.Gems }, new[] { PlayerData.Instance.Credits.Coins, PlayerData.Instance.Credits.Gems });
			}
		}

		[Fact]
		public void CoinsPack_ShortOfBucksSendsNothingAndLeadsToTheBucksPacks()
		{
			Start();
			f.StartStore();
			// One buck is too few for the coin pack, so the purchase stops on the client.
			ui.Wallet(100, 1);
			CreditsShop shop = Credits(VirtualCurrency.COINS);
			int requests = f.Server.Requests;

			Assert.True(UICamera.Click(Pack(shop, "COINS_01").transform.FindChild("ibtn_redeem").gameObject));
			ui.Shown(() => ui.DialogText != null);
			Assert.Equal(TextManager.GetText("TXT_alert_no_bucks"), ui.DialogText);
			Assert.Equal(requests, f.Server.Requests);
			// Confirming the alert switches the list to bucks packs, and the coin packs are no
			// longer listed.
			Assert.True(UICamera.Click(ui.Dialog.btn1));
			ui.Shown(() => Pack(shop, "BUCKS_01") != null);
			Assert.Null(Pack(shop, "COINS_01"));
			// The wallet is unchanged, since no request was sent.
			Assert.Equal(new[] { 100, 1 }, new[] { PlayerData.Instance.Credits.Coins, PlayerData.Instance.Credits.Gems });
		}
	}
}
