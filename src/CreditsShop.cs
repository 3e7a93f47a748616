/*
 * Runs the credits shop panel, with one tab for bucks packs and one for coins packs. Awake creates
 * both controllers, and Start initialises them before opening the tab named by the UI context. The
 * tab methods make the chosen controller current and refill the scroll list from it. A buy request
 * from a row stores that row in purchasingSku and passes the SKU to the current controller. A
 * controller's purchase callback then plays the gain animation and closes the panel once all bonus
 * animations finish.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using btnutil = ZenlaTra.NGUITools;

public class CreditsShop : MonoBehaviour
{
    public GameObject btnBucks;
    public GameObject btnCoins;
    
    /// <summary>
    /// Receives skuList as its Contents, so its rows mirror whatever the current controller filled
    /// in.
    /// </summary>
    public UIArrayListWrapped scrollList;

    UISpinner spinner;
    /// <summary>
    /// The row whose purchase is in flight; the purchase callbacks read its quantity, id and "paid"
    /// child.
    /// </summary>
    VirtualCreditsSku purchasingSku;

    /// <summary>
    /// Set only once Start has run, so RefreshContents can tell whether the controllers are ready.
    /// </summary>
    bool started;
    /// <summary>
    /// True from the start of the close coroutine until OnClosePanel, and blocks new purchases in
    /// that window.
    /// </summary>
    bool closing;

    ArrayList skuList;

    BucksShopController bucksController;
    CoinsShopController coinsController;
    
    /// <summary>
    /// Null until the first tab is shown, so the first ShowBucksPacks or ShowCoinsPacks call always
    /// goes through.
    /// </summary>
    CurrencyShopController currentController;

    void Awake()
    {
        bucksController = new BucksShopController();
        coinsController = new CoinsShopController();
        currentController = null;
    }

    void Start()
    {
        started = true;
        closing = false;

        skuList = new ArrayList(10);
        spinner = new UISpinner();

        // The controllers get this shop before OpenShop, because RefreshItemList asks the current
        // one to fill the list.
        bucksController.OnInit(this);
        coinsController.OnInit(this);
        
        OpenShop();
        CheckPendingEvents();
    }

    void OnDestroy()
    {
        bucksController.OnDestroy();
        coinsController.OnDestroy();
    }

    void OnClosePanel()
    {
        // Pops one panel from the UI stack, then resets closing so the shop accepts purchases if
        // it is shown again.
        UIManager.Instance.Back(1);
        spinner.Hide();
        closing = false;
    }

    void OnButtonActivated(GameObject btn)
    {
        // Only a button whose name ends in "coins" opens the coins tab; any other button opens
        // bucks.
        if (btn.name.EndsWith("coins"))
        {
            ShowCoinsPacks();
        }
        else
        {
            ShowBucksPacks();
        }
    }

    void OpenShop()
    {
        var currency = UIManager.Context.GetString("Credits/Currency");
        if (currency == VirtualCurrency.COINS)
        {
            // mimicPress is passed because no button was actually pressed, so the tab button must
            // be toggled on by code.
            ShowCoinsPacks(true);
        }
        else
        {
            ShowBucksPacks(true);
        }
    }

    internal void ShowBucksPacks(bool mimicPress = false)
    {
        // Returns early when this tab is already shown, so re-selecting it sends no second
        // analytics event and keeps the list as it is.
        if (currentController == bucksController) return;

        Analytics.SendDesignEvent(Analytics.EventArea.GP, "MONEY", "ViewBucks");

        btnCoins.GetComponent<UIImageButtonEx>().SetToggleState(false);
        // The other tab is always toggled off, but this one is toggled on only when requested; a
        // real press is left to the button itself.
        if (mimicPress) btnBucks.GetComponent<UIImageButtonEx>().SetToggleState(true);

        currentController = bucksController;
        RefreshItemList();
    }

    internal void ShowCoinsPacks(bool mimicPress = false)
    {
        if (currentController == coinsController) return;

        Analytics.SendDesignEvent(Analytics.EventArea.GP, "MONEY_COINS", "ViewCoins");

        btnBucks.GetComponent<UIImageButtonEx>().SetToggleState(false);
        if (mimicPress) btnCoins.GetComponent<UIImageButtonEx>().SetToggleState(true);

        currentController = coinsController;
        RefreshItemList();
    }

    void RefreshContents()
    {
        // Drops any in-flight row reference, since the list is about to be rebuilt.
        purchasingSku = null;
        if (started)
        {
            // Before Start the controllers are not initialised, so reopening is deferred to Start
            // itself.
            OpenShop();
            CheckPendingEvents();
        }

        // Reconnects the ad offerwall service whenever it reports that it cannot show the
        // offerwall.
        if (!AdsManager.Tapjoy.CanShowOfferwall()) AdsManager.Tapjoy.Reconnect();
    }

    void CheckPendingEvents()
    {
        if (Singleton<RewardManager>.Instance.HasAdsRewardPending)
        {
            GetComponent<AdsRewardListener>().ShowAdRewardPopup();
        }
    }

    void ClearItemList()
    {
        skuList.Clear();
        scrollList.EnableChildrens(false);
    }

    void RefreshItemList()
    {
        // The same ArrayList is reused: it is cleared, refilled by the current controller and
        // handed to the scroll list again.
        skuList.Clear();
        currentController.FillSkuItem(skuList);
        scrollList.Contents = skuList;
    }

    void OnBuyCreditSku(VirtualCreditsSku skuItem)
    {
        // Rows with no SKU and clicks made during the closing animation are ignored.
        if (closing) return;
        if (skuItem == null) return;
        if (skuItem.sku == null) return;

        Analytics.SendDesignEvent(Analytics.EventArea.GP, "MONEY", "Choose", skuItem.sku.id);

        // Stored before Purchase so that a callback arriving from it can already read the row.
        purchasingSku = skuItem;
        currentController.Purchase(purchasingSku.sku);
    }

    internal void OnBucksPurchased()
    {
        // The coins amount comes first, so a bucks pack is reported as 0 coins and quantity bucks.
        GameActivities.BoughtCurrency(0, purchasingSku.sku.quantity, purchasingSku.sku.id);
        PlayerData.Instance.Stats.IncrementCreditsPack();
        GameActivities.PlayGainAnimation(0, purchasingSku.sku.quantity, purchasingSku.transform.FindChild("paid"));   // pseudo pas tres propre
        StartCoroutine(WaitAnimAndClose());
    }

    internal void OnCoinsPurchased()
    {
        GameActivities.BoughtCurrency(purchasingSku.sku.quantity, 0, purchasingSku.sku.id);
        GameActivities.PlayGainAnimation(purchasingSku.sku.quantity, 0, purchasingSku.transform.FindChild("paid"));   // pseudo pas tres propre
        StartCoroutine(WaitAnimAndClose());
    }

    IEnumerator WaitAnimAndClose()
    {
        // Polls once per frame until no bonus animation is active, then closes; closing stays true
        // for the whole wait.
        closing = true;
        while (BonusAnimations.Instance.HasActiveAnimations) yield return null;
        OnClosePanel();
    }
}
