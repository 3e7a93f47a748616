/*
 * Holds static helpers for the purchase flow: a hashed developer payload, an alert for each
 * failure result, and SKU classification by prefix.
 */
using UnityEngine;
using System;
using OnePF;

public static class InAppPurchaseUtils
{
    public static string GeneratePayload(string sku) {
        // generate the payload for the purchase
        DateTime serverTime = ChallengeClient.Now;
        // Joins user id, SKU and server time as hyphen-separated text, such as
        // "42-BUCKS_A-<filetime>", and returns its SHA1 hash. The server clock is used rather than
        // the device clock.
        string rawData = String.Format("{0}-{1}-{2}", Singleton<PlayerData>.Instance.Player.userID, sku, serverTime.ToFileTime());
        return SecurityUtils.SHA1(rawData);
    }
    
    public static void ShowErrorDialog(InAppPurchaseResult status) {
        // Cancelled and already-provisioned results show nothing. NOT_VALIDATED and NOT_CONSUMED
        // share the delayed-transaction alert. The default branch covers INVALID_PURCHASE and any
        // other result.
        switch (status) {
            case InAppPurchaseResult.IAP_ERROR:
                UIManager.ShowLocalizedAlert("TXT_iap_purchase_failed", null, "OnDialogClosed");
                break;
            case InAppPurchaseResult.NOT_VALIDATED:
            case InAppPurchaseResult.NOT_CONSUMED:
                UIManager.ShowLocalizedAlert("TXT_iap_transaction_delayed", null, "OnDialogClosed");
                break;
            case InAppPurchaseResult.IAP_CANCELLED:
            case InAppPurchaseResult.ALREADY_PROVISIONED:
                // cancelled by the user or purchase already validated. Nothing to do.
                break;
            case InAppPurchaseResult.IAP_NORECEPIT:
                UIManager.ShowLocalizedAlert("TXT_iap_no_receipt", null, "OnDialogClosed");
                break;
            default:
                UIManager.ShowLocalizedAlert("TXT_iap_invalid_receipt", null, "OnDialogClosed");
                break;
        }
    }
    
    public static bool IsBucksPack(string sku)
    {
        // The prefix check is case-sensitive, and ProcessPurchase sends every non-matching SKU to
        // the offers endpoint.
        return sku.StartsWith("BUCKS_");
    }
    
    public static bool IsOffer(string sku) {
        return sku.StartsWith("OFFER_");
    }

    public static bool IsConsumable(string sku)
    {
        // Returns true for every SKU.
        return true;
    }
}
