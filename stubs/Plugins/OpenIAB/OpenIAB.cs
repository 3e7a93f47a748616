// Stand-in for OpenIAB (OnePF) billing: the store answers, holds no purchases and reports every purchase unpaid.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OnePF
{
	/// <summary>
	/// Every call answers on a later frame through PluginLoop, and the outcome depends only on
	/// which skus PayPurchasesForTests has marked paid, not on any store.
	/// </summary>
	public enum OptionsVerifyMode { VERIFY_EVERYTHING, VERIFY_SKIP }
	public enum SearchStrategy { INSTALLER_THEN_BEST_FIT }

	public class Options
	{
		public bool checkInventory;
		public string[] availableStoreNames;
		public string[] prefferedStoreNames;
		public SearchStrategy storeSearchStrategy;
		public OptionsVerifyMode verifyMode;
	}

	public static class OpenIAB_Android
	{
		public static readonly string STORE_GOOGLE = "com.google.play";
		public static readonly string STORE_AMAZON = "com.amazon.apps";
	}

	public static class OpenIAB_iOS
	{
		public static readonly string STORE = "appstore";
	}

	public class Purchase
	{
		public string Sku { get; set; }
		public string ProductId { get; set; }
		public string OrderId { get; set; }
		public string Token { get; set; }
		public string Signature { get; set; }
		public string Receipt { get; set; }
		public string DeveloperPayload { get; set; }
		public long PurchaseTime { get; set; }
		public string OriginalJson { get; set; }
		public string AppstoreName { get; set; }

		public string GetPurchaseData() { return OriginalJson; }
	}

	public class SkuDetails
	{
		public string Sku { get; set; }
		public string Price { get; set; }
		public int PriceValue { get; set; }
		public string CurrencyCode { get; set; }

		public string ToGoogleSkuDetails()
		{
			return string.Format("{{\"productId\":\"{0}\",\"price\":\"{1}\",\"price_amount_micros\":{2},\"price_currency_code\":\"{3}\"}}", Sku, Price, PriceValue * 10000L, CurrencyCode);
		}
	}

	public class Inventory
	{
		readonly Dictionary<string, SkuDetails> mDetails = new Dictionary<string, SkuDetails>();
		readonly List<Purchase> mPurchases = new List<Purchase>();

		public SkuDetails GetSkuDetails(string sku)
		{
			SkuDetails d;
			return sku != null && mDetails.TryGetValue(sku, out d) ? d : null;
		}

		public bool HasDetails(string sku) { return sku != null && mDetails.ContainsKey(sku); }
		public bool HasPurchase(string sku) { return mPurchases.Exists(p => p.Sku == sku); }
		public List<Purchase> GetPurchases(string sku) { return mPurchases.FindAll(p => p.Sku == sku); }
		public List<Purchase> GetAllPurchases() { return new List<Purchase>(mPurchases); }
		public void AddPurchase(Purchase purchase) { mPurchases.Add(purchase); }
		internal void AddSkuDetails(SkuDetails details) { mDetails[details.Sku] = details; }
		public void ErasePurchase(string sku, string orderId) { mPurchases.RemoveAll(p => p.Sku == sku && p.OrderId == orderId); }
	}

	public static class OpenIABEventManager
	{
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<Inventory> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<Purchase> purchaseSucceededEvent;
		public static event Action<int, string> purchaseFailedEvent;
		public static event Action<string> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;
		public static event Action<string> receiptSuccess;
		public static event Action<string> receiptFailed;

		internal static void BillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
		internal static void QueryInventorySucceeded(Inventory inv) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(inv); }
		internal static void PurchaseSucceeded(Purchase p) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(p); }
		internal static void PurchaseFailed(int code, string error) { if (purchaseFailedEvent != null) purchaseFailedEvent(code, error); }
		internal static void ConsumeSucceeded(string sku) { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(sku); }
		internal static void ReceiptFailed(string error) { if (receiptFailed != null) receiptFailed(error); }
	}

	public static class OpenIAB
	{
		const int UnpaidErrorCode = 6;

		static readonly Dictionary<string, SkuDetails> sPaidForTests = new Dictionary<string, SkuDetails>();
		static Inventory sInventory;
		static int sOrder;

		public static void enableDebugLogging(bool enabled) { }

		public static void mapSku(string sku, string storeName, string storeSku) { }

		/// <summary>
		/// Options are ignored and billing is always reported supported, where OpenIAB picks a
		/// store from them and can raise billingNotSupportedEvent.
		/// </summary>
		public static void init(Options options)
		{
			PluginLoop.Post(OpenIABEventManager.BillingSupported);
		}

		/// <summary>
		/// The requested skus are ignored: the inventory holds details only for skus paid for tests
		/// and never any purchase, and it is kept so later test payments add to it.
		/// </summary>
		public static void queryInventory(string[] skus)
		{
			Inventory inv = new Inventory();
			foreach (SkuDetails d in sPaidForTests.Values) inv.AddSkuDetails(d);
			sInventory = inv;
			PluginLoop.Post(() => OpenIABEventManager.QueryInventorySucceeded(inv));
		}

		public static void purchaseProduct(string sku, string developerPayload)
		{
			SkuDetails paid;
			if (sku == null || !sPaidForTests.TryGetValue(sku, out paid))
			{
				Debug.Log("OpenIAB: purchase of " + sku + " not paid");
				PluginLoop.Post(() => OpenIABEventManager.PurchaseFailed(UnpaidErrorCode, "Purchase not paid"));
				return;
			}
			Purchase p = new Purchase();
			p.Sku = sku;
			p.ProductId = sku;
			p.OrderId = "TEST." + (++sOrder);
			p.Token = "test-token-" + sOrder;
			p.Signature = "test-signature";
			p.Receipt = "test-receipt-" + sOrder;
			p.DeveloperPayload = developerPayload;
			p.PurchaseTime = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
			p.OriginalJson = string.Format("{{\"orderId\":\"{0}\",\"productId\":\"{1}\"}}", p.OrderId, sku);
			p.AppstoreName = "test";
			PluginLoop.Post(() => OpenIABEventManager.PurchaseSucceeded(p));
		}

		/// <summary>
		/// Consumption always succeeds and removes nothing from the kept inventory.
		/// </summary>
		public static void consumeProduct(Purchase purchase)
		{
			string sku = purchase.Sku;
			PluginLoop.Post(() => OpenIABEventManager.ConsumeSucceeded(sku));
		}

		public static void getReceipt(Purchase purchase)
		{
			PluginLoop.Post(() => OpenIABEventManager.ReceiptFailed("No receipt"));
		}

		// Test-only: makes purchases of sku succeed (paid at priceCents in currency). Nothing in the game calls it.
		public static void PayPurchasesForTests(string sku, int priceCents, string currency)
		{
			SkuDetails d = new SkuDetails();
			d.Sku = sku;
			d.PriceValue = priceCents;
			d.CurrencyCode = currency;
			d.Price = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00} {1}", priceCents / 100f, currency);
			sPaidForTests[sku] = d;
			if (sInventory != null) sInventory.AddSkuDetails(d);
		}

		// Test-only: back to every purchase unpaid.
		public static void ResetPaymentsForTests()
		{
			sPaidForTests.Clear();
		}
	}
}
