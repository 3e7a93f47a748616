/*
 * Lists the current character's upgradable inventory items and runs the upgrade purchase. The list
 * holds items whose category matches the selected tab and whose weight matches the character's
 * weight. A click on a row stores it in currentItem and starts a purchase at the next level's
 * price. The purchase flow then calls UpgradeRequest, which posts the upgrade and records the item
 * in pendingVisual. OnUpgradeSuccess applies the upgrade, the returned balance, stats, feedback
 * and analytics.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpgradeShop : MonoBehaviour
{	
	public GameObject listView;
	public TabBar tabs;
	public AudioClip boughtClip;
	
	GameObject currentItem;
	VisualItem pendingVisual;
	bool started = false;
	List<VisualItem> upgradableItems;

	/// <summary>
	/// Does nothing until Start has run, because the tab delegate and first page build happen
	/// there.
	/// </summary>
	void RefreshContents()
	{
		if(started)RefreshPage();
	}
	
	void OnClosing(){ currentItem = null; UIManager.Context.SetString("Shop/Category", null);}

	void OnTabChanged(string tab, bool active)
	{
		if(!active){ return; }
		ChangeProductList();
	}
	
	void Start ()
	{	
		tabs.tabEventDelegate += OnTabChanged;

		started = true;
		RefreshPage();
	}
	
	void RefreshPage()
	{
		currentItem = null;
		Inventory inventory = Singleton<PlayerData>.Instance.Inventory;
		string category = UIManager.Context.GetString("Shop/Category");
		if(category != null)
			tabs.SetCurrentSelection(category);
		// A tab stays enabled only while the inventory holds at least one item of that category.
		tabs.EnableTabs(cat => {return inventory.GetCount(cat) > 0;}, true);
		ChangeProductList();
	}

	void ChangeProductList()
	{
		string currentCategory = tabs.selection;
		string weightCategory = CharacterManager.CurrentCharacter().Weight;
		Inventory inventory = Singleton<PlayerData>.Instance.Inventory;
		upgradableItems = inventory.Filter(v=>v.category == currentCategory && v.weight == weightCategory);
		UIArrayListWrapped arrayList = listView.GetComponentInChildren<UIArrayListWrapped>();
		arrayList.Contents = upgradableItems;
	}
	
	void OnUpdgradeItem(GameObject item)
	{
		currentItem = item;
		VisualItem visual = item.GetComponent<UpgradableItem>().visual;
		// Prices the step to visual.nextLevel, which is also the level sent to the server in
		// UpgradeRequest.
		VirtualCurrency.Credits price = visual.proxy.GetUpgradePrice(visual.nextLevel);
		// UpgradeRequest runs as the purchase callback and reads currentItem, so the clicked row
		// must still be stored when it fires.
		GameActivities.BeginPurchase(price, UpgradeRequest);
	}
	
	void UpgradeRequest()
	{
		var command = new ChallengeCommand(HttpVerb.Post, "/me/upgrade_item");
		VisualItem visual = currentItem.GetComponent<UpgradableItem>().visual;
		pendingVisual = visual;
		command.SetArg ("item", visual.proxy.ID);
		command.SetArg ("itemLevel", visual.nextLevel);
		// The cost sent is the price recorded by GameActivities for this purchase, not the value
		// computed in OnUpdgradeItem.
		command.SetArg("cost.coins", GameActivities.LastPrice.coins);
		command.SetArg("cost.gems", GameActivities.LastPrice.gems);
		command.OnComplete += OnUpgradeSuccess;
		command.Send();
	}
	
	void OnUpgradeSuccess(AsyncCommand cmd)
	{
		// Uses the item stored when the request was sent: OnClosing and RefreshPage clear currentItem,
		// and a rebuilt list may show another item in its row.
		VisualItem visual = pendingVisual;
		Singleton<CharacterManager>.Instance.VisualChanger.Upgrade(visual);

		BC_Json.JsonObject data = cmd.GetJsonObject();
		ServerBalance balance = ServerBalance.ParseFromJSON(data);	
		// The cost key joins the item's weight, "_UPGRADE_" and its category.
		GameActivities.ApplyPriceCost("VisualItem", visual.weight + "_UPGRADE_"+ visual.category, balance);
		
		Singleton<PlayerData>.Instance.Stats.IncrementUpgrade();
		
		// Plays row feedback only when the stored row still exists and still shows the upgraded
		// item.
		if (currentItem != null && currentItem.GetComponent<UpgradableItem>().visual == visual)
		{
			currentItem.GetComponent<UpgradableItem>().PlayUpgradeAnimation();
			currentItem.GetComponent<UpgradableItem>().Refresh();
		}
		NGUITools.PlaySound(boughtClip);
		
		// The analytics table is indexed by itemLevel - 1, so level 1 reads entry 0 and itemLevel
		// must be at least 1.
		Analytics.SendValueEvent(Analytics.EventArea.GP, "UPGRADEBUY", visual.weight, visual.category, visual.item.id, Analytics.UPGRADES[visual.itemLevel - 1]);
	}
}
