/*
 * Shows shop products for the weight category and tab category stored in the UI context, and buys
 * them. Start wires the tab delegate and the buy button of each list row, then RefreshPage reads
 * the context, sets the title and builds the list. Only products available at the server's current
 * time are listed. A buy click stores the row in currentItem and starts a purchase, whose
 * confirmation sends ShopItemBuy. On success the product is marked bought, added to the inventory
 * and announced, and row statuses are refreshed on the next frame end. If the character's look is
 * being edited, the item is also equipped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class VisualShop : MonoBehaviour
{
	public GameObject listView;
	public TabBar tabs;
	public AudioClip boughtClip;

	UIArrayListWrapped arrayList;
	ShopBaseItem currentItem;
	string currentWeightCategory;
	bool started = false;
	List<ShopProductProxy> availableProducts;

	void RefreshContents()
	{
		if(started)RefreshPage();
	}
	
	void OnChangePanel(){ currentItem = null; UIManager.Context.SetString("Shop/Category", null); }
	void OnTabChanged(string tab, bool active){	if(!active){ return; }	ChangeProductList(tab);	}
	
	void Start ()
	{
		// One list instance is cleared and refilled by BuildItemList and handed to the list view
		// each time.
		availableProducts = new List<ShopProductProxy>(10);
		tabs.tabEventDelegate += OnTabChanged;
		arrayList = listView.GetComponentInChildren<UIArrayListWrapped>();	
		
		started = true;
		// Handlers go only on rows that exist under the list at Start. The row's ShopBaseItem is
		// found at click time, so a click acts on whatever product that row holds then.
		foreach(Transform btn in arrayList.transform)
		{
			UIEventListener.Get(btn.FindChild("ibtn_buy").gameObject).onClick = OnShopBtnPressed;
		}

		RefreshPage();
	}

	void RefreshPage()
	{
		currentItem = null;
		currentWeightCategory = UIManager.Context.GetString("Shop/WeightCategory");
		string category = UIManager.Context.GetString("Shop/Category");
		tabs.SetCurrentSelection(category);
		string title = string.Format("{0} ({1})", TextManager.GetText("TXT_shop"), TextManager.GetText(currentWeightCategory));
		UITools.SetLabelText(transform, "SubMenuBtnRow/txt_pageTitle", title, false);
		ChangeProductList(tabs.selection);

		string previousUi = UIManager.Instance.From;
		// The help screen and the analytics event in ChangeProductList both depend on whether the
		// page was reached from "ShopMenu".
		if(previousUi != "ShopMenu")
		{
			SingletonMonobehavior<Tutorial>.Instance.ShowHelpScreem(TutorText.HELP_SHOP_EQUIP, false);
		}
	}
	
	void ChangeProductList(string category)
	{
		List<ShopProductProxy> shopItems = Singleton<GameDatabase>.Instance.ShopDB.GetProductsByCategory(currentWeightCategory, category);
		BuildItemList(shopItems);

		string fromUi = UIManager.Instance.From;

		if(fromUi =="ShopMenu")
			Analytics.SendDesignEvent(Analytics.EventArea.GP, "SHOP", "ViewCat", currentWeightCategory, category);
		else
			Analytics.SendDesignEvent(Analytics.EventArea.GP, "BOXER_EQUIP", "ShopView", currentWeightCategory, category);
	}
	
	void BuildItemList(List<ShopProductProxy> shopItems)
	{
		availableProducts.Clear();
		DateTime now = ChallengeClient.Now;
		foreach(ShopProductProxy item in shopItems)
		{
			// Status must be updated with the server time before IsAvailable is asked, or the
			// filter uses stale state.
			item.UpdateItemStatus(now);
			if (item.IsAvailable() == true)
			{
				availableProducts.Add(item);
			}
		}
		arrayList.Contents = availableProducts;
	}

	IEnumerator RefreshItems()
	{
		// Waits until the end of the frame, then re-times every listed product and redraws the
		// rows without rebuilding the list.
		yield return new WaitForEndOfFrame();

		DateTime currentTime = ChallengeClient.Now;
		foreach(ShopProductProxy product in availableProducts)
		{
			product.UpdateItemStatus(currentTime);
		}
		arrayList.Refresh();
	}
	
	void OnShopBtnPressed(GameObject buyButton)
	{
		ShopBaseItem item = NGUITools.FindInParents<ShopBaseItem>(buyButton);
		currentItem = item;
		GameActivities.BeginPurchase(item.product.price, OnBuyConfirm);
	}

	void OnBuyConfirm()
	{
		ChallengeCommand command = new ShopItemBuy(currentItem.product);

		// character_id is sent only while the visual changer is editing, the same condition under
		// which HandleBuySuccess equips the item.
		if(Singleton<CharacterManager>.Instance.VisualChanger.IsEditing)
		{
			command.SetArg("character_id", CharacterManager.CurrentCharacter().id);
		}

		command.SetArg("cost.coins", GameActivities.LastPrice.coins);
		command.SetArg("cost.gems", GameActivities.LastPrice.gems);
		command.OnComplete += HandleBuySuccess;
		command.Send();
	}
	
	void HandleBuySuccess(AsyncCommand command)
	{
		// Relies on currentItem still holding the row clicked in OnShopBtnPressed.
		ShopProductProxy shopItem = currentItem.product;
		BC_Json.JsonObject data = command.GetJsonObject();
		shopItem.Bought = true;

		currentItem.PlayBoughtAnimation();

		ServerBalance balance = ServerBalance.ParseFromJSON(data);	
		// Here the cost key joins weight_category and category with no separator.
		GameActivities.ApplyPriceCost("VisualItem", shopItem.Details.weight_category + shopItem.Details.category, balance);
		Singleton<PlayerData>.Instance.Stats.UpdateVisualBought(shopItem, UIManager.Instance.From);

		// The VisualItem returned by the inventory is the one equipped below.
		VisualItem item = Singleton<PlayerData>.Instance.Inventory.AddProduct( shopItem , shopItem.Quantity);
		
		Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.ITEM_BOUGHT, shopItem);
		NGUITools.PlaySound(boughtClip);
		// Started by name, so renaming RefreshItems breaks this call silently.
		StartCoroutine("RefreshItems");
		
		if(Singleton<CharacterManager>.Instance.VisualChanger.IsEditing)
		{
			Singleton<CharacterManager>.Instance.VisualChanger.Equip(shopItem.Details.equipmentClass, item);
		}
	}
}
