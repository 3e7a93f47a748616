/*
 * Runs in-app purchases through the OpenIAB plugin, one purchase flow at a time. Initialize
 * subscribes to the plugin's events, maps catalog ids to store SKUs and starts the plugin. Once
 * billing is supported, an inventory query follows, and its result marks the service initialized.
 * A flow is store purchase, then a receipt fetch if none is present, then server validation
 * through PurchaseCommand, then consumption, then the delegate callback. All of these steps share
 * the fields for the current SKU, purchase, delegate and result. ResetFlowData clears that state,
 * and the next flow can start only after it has run.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using OnePF;

public class InAppPurchase : Singleton<InAppPurchase>{
    private OnePF.Inventory productInventory;
    #region inapp
    bool initialized;
    bool billingEnabled;
    bool inventoryQueryFailed;
    bool initFailed;
    /// <summary>
    /// Non-null while a flow is in progress; Purchase refuses to start another flow until it is
    /// cleared.
    /// </summary>
    string purchasingSku; // current sku being purchase
    Purchase currentPurchase; // current purchase metadata
    string purchaseFrom;
    /// <summary>
    /// Holds the server outcome between validation and the consume callback, which uses it to
    /// report success or failure.
    /// </summary>
    InAppPurchaseResult currentResult;
    /// <summary>
    /// Filled by RegisterProducts and passed to the inventory query once billing is confirmed.
    /// </summary>
    string[] skuids;
    PurchaseProductDelegate purchaseDelegate;
    public bool isInitialized { get { return initialized; } }
    public bool isBillingEnabled { get { return billingEnabled; } }
    public bool isQueryFailed { get { return inventoryQueryFailed; } }
    public bool isInitFailed { get { return initFailed; } }

    #region initialization

    public void Initialize() {
        initialized = false;
        billingEnabled = false;
        initFailed = false;
        inventoryQueryFailed = false;
        currentPurchase = null;
        currentResult = InAppPurchaseResult.IAP_UNKNOWN_RESULT;
        
        // Every plugin callback below advances or ends the shared flow state, so the handlers must
        // be attached before init starts the service.
        OpenIABEventManager.billingSupportedEvent += OnBillingSupported;
        OpenIABEventManager.billingNotSupportedEvent += OnBillingNotSupported;
        OpenIABEventManager.purchaseSucceededEvent += OnPurchasSuccess;
        OpenIABEventManager.purchaseFailedEvent += OnPurchaseFailed;
        OpenIABEventManager.consumePurchaseSucceededEvent += OnConsumeSuccess;
        OpenIABEventManager.consumePurchaseFailedEvent += OnConsumeFailed;
        OpenIABEventManager.queryInventorySucceededEvent += OnQueryInventorySuccess;
        OpenIABEventManager.queryInventoryFailedEvent += QueryInventoryFailed;
        OpenIABEventManager.receiptSuccess += OnReceiptSuccess;
        OpenIABEventManager.receiptFailed += OnReceiptFailed;  
        Options o = new Options();
        o.checkInventory = false;

        // Android uses the Google store. Every other platform, including the editor, is set up for
        // the iOS store.
        if(Application.platform == RuntimePlatform.Android){
            o.availableStoreNames = new[] {OpenIAB_Android.STORE_GOOGLE};
            o.prefferedStoreNames = new[] { OpenIAB_Android.STORE_GOOGLE };
        }else{
            o.availableStoreNames = new[] {OpenIAB_iOS.STORE};
            o.prefferedStoreNames = new[] { OpenIAB_iOS.STORE };
        }

        o.storeSearchStrategy = SearchStrategy.INSTALLER_THEN_BEST_FIT;
        // The plugin skips its own verification; validity is decided by the server command in
        // ProcessPurchase.
        o.verifyMode = OptionsVerifyMode.VERIFY_SKIP;
        // SKU mappings and the id list are built before OpenIAB.init is called.
        RegisterProducts();
        // Transmit options and start the service
        OpenIAB.enableDebugLogging(false);
        OpenIAB.init(o);
    }

    private void RegisterProducts() {

        List<string> ids = new List<string>(10); 
        // Free bucks packs are neither mapped nor queried. The Amazon store reuses the Google SKU
        // for each pack.
        foreach (CreditsSKU bp in Singleton<GameDatabase>.Instance.CreditsShopCatalog.bucksPacks) {
            if (!bp.isFree) {                           
                OpenIAB.mapSku(bp.id, OpenIAB_iOS.STORE, bp.storesSku["apple"]);
                OpenIAB.mapSku(bp.id, OpenIAB_Android.STORE_GOOGLE, bp.storesSku["google"]);
                OpenIAB.mapSku(bp.id, OpenIAB_Android.STORE_AMAZON, bp.storesSku["google"]);
                ids.Add(bp.id);                
            }            
        }

        // Every offer pack is registered. Amazon likewise reuses the Android SKU.
        foreach (OffersCatalog.Sku sku in Singleton<GameDatabase>.Instance.Offers.offerPacks) {
            ids.Add(sku.id);
            OpenIAB.mapSku(sku.id, OpenIAB_iOS.STORE, sku.sku_apple);
            OpenIAB.mapSku(sku.id, OpenIAB_Android.STORE_GOOGLE, sku.sku_android);
            OpenIAB.mapSku(sku.id, OpenIAB_Android.STORE_AMAZON, sku.sku_android);
        }
        skuids = ids.ToArray();        
    }
    #endregion initialization
    #endregion

    public OnePF.Inventory Inventory { get { return productInventory; } }
    /// <summary>
    /// Returns null until an inventory query has succeeded.
    /// </summary>
    public List<Purchase> GetPurchasedSkus() {
        if (productInventory != null)
            return productInventory.GetAllPurchases();
        return null;
    }


    #region iap purchase
    // purchases a product. (this is the starting point)
    // purchased OrderId is used as receipt notification.
    public void Purchase(string sku, string from, PurchaseProductDelegate purchaseHandler)
    {
        // A second call during a flow is only logged; the new handler is never called.
        if (purchasingSku != null) {
            DbgUtil.Error("Purchase already in progress!!");
            return;
        }
        purchaseFrom = from;
        purchasingSku = sku;
        currentResult = InAppPurchaseResult.IAP_UNKNOWN_RESULT;
        purchaseDelegate = purchaseHandler;

        // A purchase still in the inventory belongs to an earlier flow that never reached
        // consumption. The first one is reused and goes straight to validation instead of buying
        // again.
        if (productInventory.HasPurchase(sku)) {
            // there is a pending purchase for this item. Process it and then continue. 
            DbgUtil.Warning("Purchase already present. Purchase flow was not completed (pending state)");
            List<Purchase> pendingPurchases = productInventory.GetPurchases(sku);
            currentPurchase = pendingPurchases[0];
            RegisterInAppPurchase();
        }else{
            OpenIAB.purchaseProduct(purchasingSku, InAppPurchaseUtils.GeneratePayload(purchasingSku));
        }
    }
    //fullfill a given purchase
    public void FullFillPurchase(Purchase purchase, string from, PurchaseProductDelegate purchaseHandler) {
        purchaseFrom = from;
        purchasingSku = purchase.Sku;
        currentPurchase = purchase;
        purchaseDelegate = purchaseHandler;
        currentResult = InAppPurchaseResult.IAP_UNKNOWN_RESULT;
        RegisterInAppPurchase();
    }
    // iap purchase succeded, register in server and validate. Starting point for iOS receipt
    private void RegisterInAppPurchase() {
        if (String.IsNullOrEmpty(currentPurchase.Receipt))
        {
            OpenIAB.getReceipt(currentPurchase);
        } else
        {
            // receipt found, success
            ProcessPurchase();
        }
    }

    private void ProcessPurchase() {
        SkuDetails skuDetail = productInventory.GetSkuDetails(purchasingSku);
        // Missing details are only logged; validation is sent anyway.
        if (skuDetail == null) {
            DbgUtil.Error("Cannot find details for sku {0}", new object[] { purchasingSku });
        }
        // SKUs starting with BUCKS_ go to the bucks pack endpoint. Every other SKU is treated as
        // an offer.
        if (InAppPurchaseUtils.IsBucksPack(purchasingSku)) {
            ChallengeCommand cmd = new PurchaseCommand(currentPurchase, "/purchases/bucks_packs");
            cmd.OnComplete += ServerPurchaseSuccess;
            cmd.OnFailure += ServerPurchaseFailed;
            cmd.Send();

        } else {
            // offer pack
            ChallengeCommand cmd = new PurchaseCommand(currentPurchase, "/purchases/offers");
            cmd.OnComplete += ServerPurchaseSuccess;
            cmd.OnFailure += ServerPurchaseFailed;
            cmd.Send();
        }
        // Ads are told about the purchase as soon as the request is sent, before the server
        // replies.
        AdsManager.RegisterPurchasedProduct(currentPurchase);
    }

    /// <summary>
    /// The delegate hears of success before the purchase is consumed. OnPurchaseConsumed follows
    /// from OnConsumeSuccess.
    /// </summary>
    private void ServerPurchaseSuccess(AsyncCommand cmd) {
        currentResult = InAppPurchaseResult.IAP_SUCCESS;
        purchaseDelegate.OnPurchaseSuccess(productInventory.GetSkuDetails(purchasingSku), cmd.GetJsonObject());

        if (InAppPurchaseUtils.IsBucksPack(currentPurchase.Sku)) {
            CreditsSKU bp = Singleton<GameDatabase>.Instance.CreditsShopCatalog.GetBucksPack(currentPurchase.Sku);

            // Analytics
            Analytics.SendDesignEvent(Analytics.EventArea.GP, 0, bp.quantity, "MONEY", "Buy", bp.id);

            SkuDetails details = productInventory.GetSkuDetails(currentPurchase.Sku);
            // With a store price, analytics and Tapjoy receive the store currency, and Tapjoy gets
            // the value scaled by 0.01 (a PriceValue of 199 becomes 1.99). Without a store price,
            // the catalog value is reported in USD with the same scaling.
            if (details.PriceValue > 0) {
                Analytics.SendBusinessEvent("MONEY_REAL", details.Sku, details.CurrencyCode, details.PriceValue,
                    purchaseFrom, currentPurchase.Receipt, currentPurchase.Signature);
                if (Application.platform == RuntimePlatform.IPhonePlayer) {
                    TapjoyUnity.Tapjoy.TrackPurchaseInAppleAppStore(details.Sku, details.CurrencyCode, details.PriceValue * 0.01f, currentPurchase.OrderId, null);
                } else if (Application.platform == RuntimePlatform.Android) {
                    TapjoyUnity.Tapjoy.TrackPurchaseInGooglePlayStore(details.ToGoogleSkuDetails(), currentPurchase.GetPurchaseData(), currentPurchase.Signature, null);
                } else {
                    TapjoyUnity.Tapjoy.TrackPurchase(details.Sku, details.CurrencyCode, details.PriceValue * 0.01f, null);
                }
            } else {
                Analytics.SendBusinessEvent("MONEY_REAL", details.Sku, "USD", bp.value,
                    purchaseFrom, currentPurchase.Receipt, currentPurchase.Signature);
                TapjoyUnity.Tapjoy.TrackPurchase(details.Sku, "USD", bp.value * 0.01f, null);
            }
        }

        // IsConsumable returns true for every SKU, so each validated purchase is consumed here.
        if (InAppPurchaseUtils.IsConsumable(currentPurchase.Sku)) {
            OpenIAB.consumeProduct(currentPurchase);
        }
    }

    private void ServerPurchaseFailed(AsyncCommand _cmd) {
        // Statuses 1000 and 1002 end the flow without consuming. The purchase stays in the
        // inventory, and the next Purchase of the same SKU takes it as pending and validates it
        // again.
        if (_cmd.Status == 1002 || _cmd.Status == 1000) {
            // request timeout.
            FlowError(InAppPurchaseResult.NOT_VALIDATED);
        } else {
            // Any other failure still consumes the purchase. The stored result then makes
            // OnConsumeSuccess report ALREADY_PROVISIONED as consumed and the rest as a failure.
            if (_cmd.Status == 1004) {
                currentResult = InAppPurchaseResult.ALREADY_PROVISIONED;
            } else {
                currentResult = InAppPurchaseResult.INVALID_PURCHASE;
            }
            
            OpenIAB.consumeProduct(currentPurchase);
        }
    }
    
    

    /// <summary>
    /// Notifies the delegate and then clears the flow, so a new Purchase can start.
    /// </summary>
    private void FlowError(InAppPurchaseResult result) {
        purchaseDelegate.OnPurchaseFailed(productInventory.GetSkuDetails(purchasingSku), result);
        ResetFlowData();
    }

    private void ResetFlowData() {
        currentPurchase = null;
        purchasingSku = null;
        purchaseDelegate = null;
        currentResult = InAppPurchaseResult.IAP_UNKNOWN_RESULT;
    }
    #endregion 

    #region events iap plugin callback
    private void OnBillingSupported()
    {
        billingEnabled = true;
        OpenIAB.queryInventory(skuids);
    }
    
    /// <summary>
    /// Initialized is set even on failure, so callers need isInitFailed or isBillingEnabled to tell
    /// a usable service from a failed one.
    /// </summary>
    private void OnBillingNotSupported(string error)
    {
        billingEnabled = false;
        initFailed = true;
        initialized = true;
    }

    /// <summary>
    /// On the success path, this is the only place where initialized becomes true, so purchases
    /// need the inventory it stores.
    /// </summary>
    private void OnQueryInventorySuccess(OnePF.Inventory inventory)
    {
        productInventory = inventory;
        initialized = true;
        AdsManager.RegisterIAPForAds(inventory);
    }
    private void QueryInventoryFailed(string error) {
        initialized = true;
        billingEnabled = false;
        inventoryQueryFailed = true;
    }

    // iab callbacks
    private void OnPurchasSuccess(Purchase purchase) {
        // Added to the inventory so that consumption can erase it later, and so that an
        // interrupted flow finds it as pending.
        productInventory.AddPurchase(purchase);
        currentPurchase = purchase;
        RegisterInAppPurchase();
    }

    private void OnPurchaseFailed(int errorCode, string error) {
        // Error code -1005 or the text "Cancelled" count as a user cancel. Anything else is a
        // generic error.
        if (errorCode == -1005 || error == "Cancelled") {
            FlowError(InAppPurchaseResult.IAP_CANCELLED);
        } else {
            FlowError(InAppPurchaseResult.IAP_ERROR);
        }
    }

    private void OnConsumeSuccess(string sku) {
        // The purchase is erased by the stored current purchase; the SKU argument from the plugin
        // is not used.
        productInventory.ErasePurchase(currentPurchase.Sku, currentPurchase.OrderId);
        if (currentResult == InAppPurchaseResult.IAP_SUCCESS || 
            currentResult == InAppPurchaseResult.ALREADY_PROVISIONED) {
            purchaseDelegate.OnPurchaseConsumed(productInventory.GetSkuDetails(currentPurchase.Sku));
        } else {
            FlowError(currentResult);
        }
        // Runs after FlowError as well, which has already cleared the same fields.
        ResetFlowData();
    }

    /// <summary>
    /// The purchase stays in the inventory, so a later Purchase of this SKU treats it as pending.
    /// </summary>
    private void OnConsumeFailed(string error) {
        FlowError(InAppPurchaseResult.NOT_CONSUMED);
    }

    // only iOS
    private void OnReceiptSuccess(string receiptData) {
        // Stores the fetched receipt on the current purchase and calls RegisterInAppPurchase again
        // to continue the flow.
        currentPurchase.Receipt = receiptData;
        RegisterInAppPurchase();
    }

    private void OnReceiptFailed(string error) {
        DbgUtil.Error("Unable to retrieve purchase receipt: " + error);
        FlowError(InAppPurchaseResult.IAP_NORECEPIT);
    }

    #endregion   

}
