/*
 * Runs the energy-bar shop. Products for the character's weight are filtered by availability, with
 * free ones kept only while an energy ad may be shown, and passed to a wrapped scroll list. A buy
 * stores the product and its entry in currentProduct and selectedItem, which the ad handler,
 * server command and result handlers read later. Paid products go through an availability and
 * level check before purchase confirmation, while free products show an ad first. Success applies
 * the returned balance and prunes the list in place. Failure updates the product from the server
 * reply and rebuilds the list.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnergyShop : MonoBehaviour
{
    public UIArrayListWrapped scrollList;
    public GameObject txtPageTitle;
    public GameObject sponsoredBy;
    public AudioClip boughtClip;

    /// <summary>
    /// Set in Start. RefreshContents rebuilds only once it is true, because currentItems is created
    /// in Start.
    /// </summary>
    private bool started;

    private ShopProductProxy currentProduct;
    private GameObject selectedItem;
    private List<ShopProductProxy> currentItems;

    //---------------------------------------------------------------------

    private void Start()
    {
        currentItems = new List<ShopProductProxy>();
        started = true;
        Refresh();
    }

    //---------------------------------------------------------------------

    private void RefreshContents()
    {

    	// The view event is sent on every call, before the started check, so it is reported even
    	// before Start has run.
    	Analytics.SendDesignEvent(Analytics.EventArea.GP, "ENERGY", "View", CharacterManager.CurrentCategory());

		if(started)
		{
	        Refresh();
		}
    }

    /// <summary>
    /// Leaving the panel drops the pending selection.
    /// </summary>
    private void OnChangePanel()
    {
        currentProduct = null;
        selectedItem = null;
    }

    private void OnClosePanel()
    {
        UIManager.Instance.Back(1);
    }

    //---------------------------------------------------------------------

    private void Refresh()
    {
        currentProduct = null;
        selectedItem = null;
        UITools.SetLocalizedText(txtPageTitle, "ICI_BAR", 0);

        string category = CharacterManager.CurrentCharacter().Weight;
        List<ShopProductProxy> shopItems = Singleton<GameDatabase>.Instance.ShopDB.GetProductsByCategory(category, "ICI_BAR");

       

        // When the query returns null or nothing, BuildItemList is skipped and the scroll list
        // keeps its previous contents.
        if (shopItems != null && shopItems.Count > 0)
        {
            BuildItemList(shopItems);
        }
        
        PrefetchAds();
    }

    private void BuildItemList(List<ShopProductProxy> shopItems)
    {
        DateTime currentTime = ChallengeClient.Now;
        currentItems.Clear();

        foreach (ShopProductProxy product in shopItems)
        {
            product.UpdateItemStatus(currentTime);

            if (product.IsAvailable())
            {
                // Paid products are always listed. Free ones are listed only while CanShowTag
                // allows the energy ad.
                if(!product.IsFree)
                {
                    currentItems.Add(product);
                }
                else if(AdsManager.CanShowTag(AdsManager.TAG_ENERGY))
                {
                    currentItems.Add(product);
                }
            }
        }

        // The scroll list is given the same list instance that RefreshItems later edits in place.
        scrollList.Contents = currentItems;
    }

    /// <summary>
    /// Removes products that have become unavailable, and free products whose ad may no longer
    /// show. The walk runs backwards so RemoveAt never shifts an entry not yet visited: removing
    /// index 3 of 5 leaves indexes 0 to 2 still to check. Contents is reassigned only when
    /// something was removed.
    /// </summary>
    private void RefreshItems()
    {
        DateTime currentTime = ChallengeClient.Now;
        bool refresh = false;

        for (int i = currentItems.Count - 1; i >= 0; --i)
        {
            currentItems[i].UpdateItemStatus(currentTime);

            if (!currentItems[i].IsAvailable())
            {
                currentItems.RemoveAt(i);
                refresh = true;
            }
            else if(currentItems[i].IsFree && !AdsManager.CanShowTag(AdsManager.TAG_ENERGY))
            {
                currentItems.RemoveAt(i);
                refresh = true;
            }
        }

        if(refresh)
        {
            scrollList.Contents = currentItems;
        }
    }

    private void OnBuyItem(ShopEnergyBar item)
    {
        currentProduct = item.product;
        selectedItem = item.gameObject;

        if(item.product.IsFree)
        {
            // A zero-cost purchase is opened before the ad. Once the video completes, OnAdsClosed
            // begins a second one with the product price and PostBuyCommand.
            GameActivities.BeginPurchase(VirtualCurrency.Zero, null);
            StartCoroutine(ShowAdvertisement());            
        }
        else
        {
            OnBuyRequest(currentProduct);
        }
    }

    //---------------------------------------------------------------------

    private IEnumerator ShowAdvertisement()
    {
        sponsoredBy.SetActive(true);
        UITools.SetLocalizedText(sponsoredBy, "TXT_item_sponsored", 0);

        JukeBox.Get().FadeOutMusic(false);
        yield return new WaitForSeconds(1.0f);

        SingletonMonobehavior<AdsManager>.Instance.onAdClosed += OnAdsClosed;

        // If the ad cannot be shown, the close handler runs at once to restore the music and hide
        // the label.
        if(!AdsManager.ShowTag(AdsManager.TAG_ENERGY, null))
        {
            OnAdsClosed();
        }
    }

    private void OnAdsClosed()
    {
        SingletonMonobehavior<AdsManager>.Instance.onAdClosed -= OnAdsClosed;

        JukeBox.Get().FadeInMusic();
        sponsoredBy.SetActive(false);

        // Only a completed video continues to the purchase. A failed ad shows an alert, and any
        // other outcome just closes.
        if(AdsManager.IsVideoCompleted())
        {
            Analytics.SendDesignEvent(Analytics.EventArea.GP, "MONEY_ADS", "Vungle", "SponsoredEnergy");
            GameActivities.BeginPurchase(currentProduct.price, PostBuyCommand);
        }
        else if(AdsManager.IsFailed())
        {
            UIManager.ShowLocalizedAlert("TXT_ads_not_shown", null, "OnDialogClosed");
        }
    }

    private void PostBuyCommand() 
    {
        // Success and failure handlers are both attached. The failure handler reads the product
        // from the command, not from currentProduct.
        ChallengeCommand cmd = new ShopItemBuy(currentProduct);
        Character current = CharacterManager.CurrentCharacter();
        cmd.SetArg("character_id", current.id);
        cmd.SetArg("cost.coins", GameActivities.LastPrice.coins);
        cmd.SetArg("cost.gems", GameActivities.LastPrice.gems);
        cmd.OnComplete += HandleBuySuccess;
        cmd.OnFailure += HandleBuyFailure;
        cmd.Send(); 
    }

    //---------------------------------------------------------------------

    private void HandleBuySuccess(AsyncCommand command)
    {
        var jsonObject = command.GetJsonObject();
        ServerBalance balance = ServerBalance.ParseFromJSON(jsonObject);

        // The spend is tagged with the weight category only.
        GameActivities.ApplyPriceCost("EnergyShop", currentProduct.Details.weight_category, balance);
        GameActivities.ApplyInstantActions(currentProduct.Details);
        selectedItem.GetComponent<ShopEnergyBar>().PlayBoughtAnimation();

        NGUITools.PlaySound(boughtClip);
        Singleton<PlayerData>.Instance.Stats.UpdateItemsBought(currentProduct);
        Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.ITEM_BOUGHT, currentProduct);

        Analytics.SendValueEvent(Analytics.EventArea.GP, "ENERGY", "Buy", currentProduct.Details.weight_category, currentProduct.ID);

        // After success only the in-place prune runs, so a product the purchase made unavailable
        // drops out without a full rebuild.
        RefreshItems();
        PrefetchAds();
    }

    private void PrefetchAds()
    {
        if (AdsManager.TagIsReady(AdsManager.TAG_ENERGY))
        {
            AdsManager.Prefetch(AdsManager.TAG_ENERGY);
        }
    }

    public void OnBuyRequest(ShopProductProxy shopProduct)
    {
        // Availability is re-checked at server time just before buying, so a stale entry shows the
        // not-available alert instead of sending a request.
        shopProduct.UpdateItemStatus(ChallengeClient.Now);

        if (!shopProduct.IsAvailable())
        {
            string text = TextManager.GetFormattedText("TXT_shop_not_avail");
            UIManager.ShowAlert(text, shopProduct, "OnDialogClosed");
            return;
        }

        Character character = CharacterManager.CurrentCharacter();
        ShopItem shopItem = shopProduct.Details;

        // For example, level 4 against limit_level 5 shows the limit message, while level 5
        // proceeds to the purchase.
        if (character.level < shopItem.limit_level)
        {
            string text = GameActivities.BuildLimitConstraintMessage(character, shopProduct.Details);
            UIManager.ShowAlert(text, null, "OnDialogClosed");
        }
        else
        {
            GameActivities.BeginPurchase(shopProduct.price, PostBuyCommand);
        }
    }
        

    public void HandleBuyFailure(AsyncCommand command)
    {
        int status = command.Status;
        ShopItemBuy shopCommand = command as ShopItemBuy;
        ShopProductProxy product = shopCommand.Product;
        // The product's status is updated from the failure reply first, so the alert and the
        // rebuilt list reflect the server's view.
        product.UpdateItemStatusFromJSON(command.GetJsonObject());
        string text;

        switch (status)
        {
           // Status 2003 shows the not-available alert. Any other status is logged and shows the
           // generic server error dialog.
           case 2003:
                text = TextManager.GetFormattedText("TXT_shop_not_avail");
                UIManager.ShowAlert(text, product, "OnDialogClosed");
                break;

            default:
                DbgUtil.Error("Invalid energy shop error: " + command.Status);
                GameManager.Instance.ShowServerErrorDialog();
                break;
        }

        // The list is fully rebuilt after every failure, whatever the status.
        Refresh();
    }
}
