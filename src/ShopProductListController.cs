/*
 * Shows the products of the selected shop category for the current character's weight and runs the
 * purchase flow. RefreshPage reads the category from the UI context, sets the title and
 * description, and builds the list one frame later. Each product gets its price reset and scaled
 * before it is filtered and bound to a prefab chosen by item class. Pressing buy starts a purchase
 * directly, or for free products first shows an ad and buys only after the video completes. A
 * confirmed purchase sends a ShopItemBuy command whose completion applies the balance, equips the
 * item and navigates back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BC_Json;

public class ShopProductListController: MonoBehaviour
{
    const string FightItemAdTag = AdsManager.TAG_FIGHTITEMS;

    public int MIN_ITEM_PER_PAGE = 3;

	public GameObject		listView;
	public GameObject		txtPageTitle;
	public GameObject 		collectEnergyRestore;
	public GameObject		collectTechnique;
	public GameObject 		collectStatsBoost;

	public UILabel			desc;

	public AudioClip 		boughtClip;

	/// <summary>
	/// Maps item class to row prefab. Classes not added in Awake, such as Unknown, InstantEnergy
	/// and InstantTraining, throw at lookup in BuildItemList.
	/// </summary>
	Dictionary<ShopItemClass, GameObject> prefabMap;


    void RefreshContents()
    {
		// Refreshes before Start are ignored, because Start performs the first build itself.
		if (started)
			RefreshPage();
    }

	void OnClosing()
	{
		currentItem = null; 
		BasicList blist = listView.GetComponentInChildren<BasicList>();
		blist.Clear(true);
	}

	ShopBaseItem currentItem;
	
	void Awake()
	{
		prefabMap = new Dictionary<ShopItemClass, GameObject>();
        prefabMap.Add(ShopItemClass.CollectEnergyRestore, collectEnergyRestore);
		prefabMap.Add(ShopItemClass.CollectKORestore, collectEnergyRestore);		
		prefabMap.Add(ShopItemClass.CollectFightingBoost, collectTechnique);
        prefabMap.Add(ShopItemClass.CollectStatsBoost, collectStatsBoost);
        prefabMap.Add(ShopItemClass.Medikit, collectTechnique);
	}
	
	bool started;
	void Start()
	{
		started=true;
		RefreshPage();
	}

	void RefreshPage()
	{
		currentItem = null; 
		string category = UIManager.Context.GetString("Shop/Category");	
		UITools.SetLocalizedText(txtPageTitle, category, 0);
        UITools.SetLocalizedText(desc, GetShopDesc(category), 0);
		StartCoroutine(BuildItemList(category));
		PrefetchAds();
	}

    string GetShopDesc(string cat)
    {
        switch(cat)
        {
            case "ICC_KOLETHAL":
                return "TXT_LETHALKO_desc";
            case "ICC_KORECHARGE":
                return "TXT_restore_ko_desc";
            case "ICC_KORECOVERY":
                return "TXT_KORECOVERY_desc";
            case "ICC_FIGHTBOOST":
                return "TXT_fightboost_desc";
            case "ICC_MEDIKIT":
                return "TXT_MEDIKIT_desc";
        }
		return string.Empty;
    }

    IEnumerator BuildItemList(string currentCategory)
	{
		// Waits until the end of the frame before reading the character and clearing the list.
		yield return new WaitForEndOfFrame();
		Character current = CharacterManager.CurrentCharacter();
        List<ShopProductProxy> productList = Singleton<GameDatabase>.Instance.ShopDB.GetProductsByCategory(current.Weight, currentCategory);
		
		BasicList bslist = listView.GetComponentInChildren<BasicList>();
		bslist.Clear(false);	
        System.DateTime currentTime = ChallengeClient.Now;

        int index = 0; 
		// The multiplier is a percentage applied by SetCostMultiplier; for example, 150 turns a
		// 40-coin price into 60.
		int priceCostMul = Singleton<GameDatabase>.Instance.ItemFightMultipliers.GetCostMultiplier(currentCategory, current.Weight, current.level);
		foreach (ShopProductProxy product in productList)
		{
            // update status
            product.UpdateItemStatus(currentTime);
            product.SetCostMultiplier(priceCostMul);
            ShopItem itemDetails = product.Details;

            // by item category type assign prefab
            GameObject customPrefab = prefabMap[itemDetails.itemClass];            
            if (!product.IsAvailable()) // item not available
                continue;
			// Free products are listed only while the ad tag can be shown, since buying them
			// requires watching an ad.
			if(product.IsFree && !AdsManager.CanShowTag(FightItemAdTag))
				continue;

            GameObject go = bslist.Add(customPrefab);
            ShopBaseItem item = go.GetComponent<ShopBaseItem>();
            UIEventListener.Get(item.btnBuy).onClick = OnShopBtnPressed;       
            item.RefreshData(product);		
			index++;
		}
		
        // Disables leftover rows past those filled this pass; index counts only the displayed
        // products.
        bslist.DisableRange(index, bslist.Count);
        bslist.ResetPosition(false);

        // Lists of up to MIN_ITEM_PER_PAGE rows center on the middle row, so 3 rows center on
        // index 1. Longer lists enable the centering component and start at the first row.
        if (bslist.Count <= MIN_ITEM_PER_PAGE)
            bslist.CenterTo(bslist.Count / 2);
        else
        {
            // enable center component
            bslist.GetComponentInChildren<UICenterOnChild>().enabled = true;
            bslist.CenterTo(0);
        }
	}
	
	void OnShopBtnPressed(GameObject buyButton)
	{
		ShopBaseItem item = NGUITools.FindInParents<ShopBaseItem>(buyButton);
		currentItem=item;
        // currentItem is remembered so the later ad and purchase callbacks know which product to
        // buy.
        if (item.product.IsFree)
			StartCoroutine (ShowAdvertisement());
        else
            GameActivities.BeginPurchase(item.product.price, OnBuyConfirm);
	}

	IEnumerator ShowAdvertisement ()
	{					
		var sponsorTex = UIManager.Find ("SponsoredBy");
		sponsorTex.SetActive (true);
		UITools.SetLocalizedText(sponsorTex, "TXT_item_sponsored", 0);
		// Input is blocked and music faded for the one-second sponsor notice and the ad;
		// OnAdsClosed undoes both.
		UIManager.Instance.InputControl.Push ();
		JukeBox.Get ().FadeOutMusic (false);
		yield return new WaitForSeconds (1);
		SingletonMonobehavior<AdsManager>.Instance.onAdClosed += OnAdsClosed;
		// If the ad cannot be shown, the close handler runs at once, so the UI is restored without
		// waiting for an ad.
		if (!AdsManager.ShowTag(FightItemAdTag, null))
			OnAdsClosed();
	}
	
	void OnAdsClosed()
	{
		// Unsubscribes first so the handler runs only once per ad shown.
		SingletonMonobehavior<AdsManager>.Instance.onAdClosed -= OnAdsClosed;
		JukeBox.Get ().FadeInMusic ();
		UIManager.Find ("SponsoredBy").SetActive (false);
		UIManager.Instance.InputControl.Pop ();
		// Only a completed video leads to the purchase. A failed ad shows an alert, and any other
		// outcome just closes.
		if (AdsManager.IsVideoCompleted ()) 
		{
			Analytics.SendDesignEvent(Analytics.EventArea.GP, "MONEY_ADS","Vungle","SponsoredFightItem");	
			GameActivities.BeginPurchase(currentItem.product.price, OnBuyConfirm);
		} else if (AdsManager.IsFailed ()) 
		{
			UIManager.ShowLocalizedAlert ("TXT_ads_not_shown", null, "OnDialogClosed");
		}
	}

	void PrefetchAds()
	{
		if(AdsManager.TagIsReady(FightItemAdTag))
			AdsManager.Prefetch(FightItemAdTag);
	}
	
	// approved by user, finish transaction
	void OnBuyConfirm()
	{
        // The cost arguments come from GameActivities.LastPrice, the price recorded by the
        // confirmed purchase, not from the product.
        ShopItemBuy operation = new ShopItemBuy(currentItem.product);
        Character character = CharacterManager.CurrentCharacter();
        operation.SetArg("character_id", character.id);
		operation.SetArg("cost.coins", GameActivities.LastPrice.coins);
		operation.SetArg("cost.gems", GameActivities.LastPrice.gems);
        operation.OnComplete += HandleBuySuccess;
		operation.Send();
	}
	
	void HandleBuySuccess(AsyncCommand command)
	{
        ShopItemBuy buyCommand = command as ShopItemBuy;
        ShopProductProxy product = buyCommand.Product;
        JsonObject data = buyCommand.GetJsonObject();
        ServerBalance serverBalance = ServerBalance.ParseFromJSON(data);
        // The balance key joins the weight category and category strings.
        GameActivities.ApplyPriceCost("FightItem", product.Details.weight_category+product.Category, serverBalance);
        Character character = CharacterManager.CurrentCharacter();
        character.EquipFightItem(product.ID);
        NGUITools.PlaySound(boughtClip);
		Singleton<PlayerData>.Instance.Stats.UpdateItemsBought(product);
        Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.ITEM_BOUGHT, product);
        StartCoroutine(PlayAnimAndBack(product));
        Analytics.SendValueEvent(Analytics.EventArea.GP, "FIGHT_EQUIP", "Buy", CharacterManager.CurrentCategory(), product.Category, product.ID);
 
		if(SingletonMonobehavior<Tutorial>.Instance.SecondTutorial.IsRunning) 
			Analytics.SendDesignEvent(Analytics.EventArea.NULL, "TUTORIAL", "Fight_Step9.1_op_BuyFightItem");
        PrefetchAds();
	}
	
	IEnumerator PlayAnimAndBack(ShopProductProxy product)
	{	
		currentItem.PlayBoughtAnimation();
		UIManager.Instance.InputControl.Push ();
		yield return new WaitForSeconds(0.25f); 
		// Instant training items go back one view and consumables two; other items stay on the
		// list. Input is blocked during the 0.25-second animation wait.
		if(product.Details.itemClass == ShopItemClass.InstantTraining){
			UIManager.Instance.Back(1);
		}
		else if(product.Details.type == ShopItemType.Consumable){
			UIManager.Instance.Back(2);
		}
		UIManager.Instance.InputControl.Pop ();
	}
}
