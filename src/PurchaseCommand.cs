/*
 * Builds the POST request that sends a store purchase to the server for validation, carrying its
 * order, SKU, signature, time, payload, store and app bundle id. The raw purchase JSON is added as
 * UTF-8 Base64 only when it is non-empty.
 */
using UnityEngine;
using System;
using OnePF;
using System.Text;

public class PurchaseCommand : ChallengeCommand {
    public PurchaseCommand(Purchase purchase, string path) : base(HttpVerb.Post, path) {
        SetArg("orderId", purchase.OrderId);
        SetArg("packageName", Application.bundleIdentifier);
        SetArg("sku", purchase.Sku);
        SetArg("signature", purchase.Signature);
        SetArg("purchaseTime", purchase.PurchaseTime);
        SetArg("payload", purchase.DeveloperPayload);
        SetArg("store", purchase.AppstoreName);
        if (!string.IsNullOrEmpty(purchase.OriginalJson)) {
            string data = Convert.ToBase64String(Encoding.UTF8.GetBytes(purchase.OriginalJson));
            SetArg("data", data);
        }
    }
}
