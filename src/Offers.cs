/*
 * Decides whether the Fuse SDK welcome offer may be shown and completes its purchase. The
 * constructor subscribes to the SDK's offer-accepted event; the handler maps the store product to
 * a catalog pack and starts an in-app purchase with this object as the delegate, showing a spinner
 * that each delegate callback hides. On success FulfillOffer grants the gems, items and character
 * found in the purchase JSON and records the offer as bought. CheckEligibleForOffers gates on
 * billing, the per-session count kept by Shown, player progress and what the player already owns.
 * In the editor HasOffer and GetOffer stand in an offer built from the first catalog pack.
 */
using System;
using FuseMisc;
using System.Collections.Generic;
using OnePF;
using BC_Json;


//---------------------------------------------------------------------------//
// Helper class for delivering offers in only one place!
//
public class Offers : PurchaseProductDelegate {
	public const	string		MAIN_OFFER		=	"";

	/// <summary>
	/// Caps how often an offer is shown per session; with 2, the check after two Shown calls fails.
	/// </summary>
	public int MaxTimeToShowPerSession;

	private IAPOfferInfo offerInfo;
	private Purchase	purchasedOffer;
	private int			numTimeShown = 0;

	private UISpinner spinner;

	//--------------------------------------------------------------------------//
	public Offers() {
		FuseSDK.IAPOfferAcceptedWithObject += HandleIAPOfferAccepted;
		spinner = new UISpinner();
	}

	private void HandleIAPOfferAccepted(IAPOfferInfo obj) {
		// The SDK gives a store product id, which is mapped back to the catalog pack whose id is
		// used for the purchase.
		OffersCatalog.Sku offerSku = Singleton<GameDatabase>.Instance.Offers.GetPackWithStoreSku(obj.ProductId);
		
		Singleton<InAppPurchase>.Instance.Purchase(offerSku.id, "welcomepack", this);
		spinner.Show();
	}

	//--------------------------------------------------------------------------//
	/// <summary>
	/// Number of times you have seen one
	/// </summary>
	public void Shown() {
		++numTimeShown;
	}

	/// <summary>
	/// Simple check to see if an offer is available
	/// </summary>
	public bool CheckEligibleForOffers(bool permissiveCheck) {
		// Each gate below returns false on its own, so the order only changes which check ends it.
		if (!Singleton<InAppPurchase>.Instance.isBillingEnabled || String.IsNullOrEmpty(MAIN_OFFER)) {
			return false;
		}

		if (MaxTimeToShowPerSession>0 && numTimeShown>=MaxTimeToShowPerSession) {
			return false;
		}

		PlayerData p = Singleton<PlayerData>.Instance;
        // Only players who have never bought a boxer are eligible.
        if (p.Stats.GetTotalBoxerBought()>=1) {
            return false;
        }
		// The permissive form also fails when the market unlock notification should no longer be
		// shown; the strict form only needs the market unlocked.
		if (permissiveCheck) {
			if (p.Features.IsLocked(GameFeature.MARKET) || !p.Features.ShouldNotifyUnlockedFeature(GameFeature.MARKET)) {
				return false;
			}
		} else if (p.Features.IsLocked(GameFeature.MARKET)) {
				return false;
		}

		if (!this.HasOffer()) {
			return false;
		}

		IAPOfferInfo info = GetOffer();
		OffersCatalog.Sku pack = Singleton<GameDatabase>.Instance.Offers.GetPackWithStoreSku(info.ProductId);
		if (p.HasBougthOffer(pack.id)) {
			return false;
		}

		// A pack with a character template needs a free gym slot: 3 characters with 3 slots fails.
		if (!string.IsNullOrEmpty(pack.templateId) && Singleton<CharacterManager>.Instance.Characters.Count>=p.GymSlotCount) {
			return false;
		}

		// Packs with visuals need at least one offer-eligible shop item the player does not own
		// yet.
		if (pack.numVisuals>0) {
			List<ShopItem> lsi = Singleton<GameDatabase>.Instance.ShopDB.GetItemsForOffers();
			if (lsi.Count==0) {
				DbgUtil.Error("Offer has items but shop has not valid items for offers");
				return false;
			}

			List<ShopItem> notPresent = lsi.FindAll(obj => !p.Inventory.IsVisualAlreadyPresent(obj.id));
			if (notPresent.Count==0) {
				return false;
			}
		}
		return true;
	} // CheckEligibleForOffers


	private bool HasOffer() {
		if (UnityEngine.Application.isEditor) {
			return true;
		}

		if (numTimeShown>=MaxTimeToShowPerSession || string.IsNullOrEmpty(MAIN_OFFER)) {
			return false;
		}

		bool res = FuseSDK.ZoneHasIAPOffer(MAIN_OFFER);
		
		return res;
	}

	private static IAPOfferInfo GetOffer() {
		if (UnityEngine.Application.isEditor) {
	        IAPOfferInfo info = new IAPOfferInfo();
        	// The editor offer uses the Android SKU of the first catalog pack, so the catalog must
        	// hold at least one pack.
        	info.ProductId = Singleton<GameDatabase>.Instance.Offers.offerPacks[0].sku_android;
        	info.StartTime = DateTime.MinValue;
        	info.EndTime = DateTime.MinValue;
        	info.ItemAmount = 1;
        	info.ItemName = "WelcomPack";
        	info.Metadata = string.Empty;
        	info.ProductPrice = 0.0f;
        	return info;
		}
		return FuseSDK.GetIAPOfferInfoForZone(MAIN_OFFER);
	}

	private void FulfillOffer(JsonObject purchaseJson) {
		string offerId = purchaseJson.ParseString("offerID", null);
		ServerBalance balance = ServerBalance.ParseFromJSON(purchaseJson);
		// Gems are applied and announced only when the purchase reports a positive "bucks" count.
		int bucks = purchaseJson.ParseInt("bucks", 0);
		if (bucks>0) {
			GameActivities.ApplyCreditsGains(balance, "Offers", offerId);
			Singleton<PlayerData>.Instance.Credits.Update(balance);
			if (bucks>0) {
				Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.CREDITS_CHANGED, "gems", bucks);
			}
		}

        string[] items = purchaseJson.ParseStringArray("items");
        if (items!=null && items.Length>0) {
	        ShopCatalog shopDB = Singleton<GameDatabase>.Instance.ShopDB;
            // Each listed item id adds one unit of that product to the inventory.
            foreach(string itemid in items) {
	            ShopProductProxy resPrd = shopDB.GetProductById(itemid);
				Singleton<PlayerData>.Instance.Inventory.AddProduct(resPrd, 1);
            }
        }
 
		JsonObject characterJson = purchaseJson.GetObject("character");
        if (characterJson!=null) {
            Character ch = CharacterManager.ParseCharacter(characterJson, true, true);
            Singleton<CharacterManager>.Instance.AddCharacter(ch);
            Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.CHARACTER_BOUGTH, null);
        }

		// Recording the offer id makes HasBougthOffer reject the same pack in later eligibility
		// checks.
		Singleton<PlayerData>.Instance.RegisterBoughtOffer(offerId);
	}

	//-----------------------------------------------------------
	public void OnPurchaseSuccess(SkuDetails sku, JsonObject purchaseJson) {
		spinner.Hide();
		FulfillOffer(purchaseJson);
	}

	public void OnPurchaseFailed(SkuDetails sku, InAppPurchaseResult result) {
		spinner.Hide();
		InAppPurchaseUtils.ShowErrorDialog(result);
    }

    /*Consume has no relevance*/
    public void OnPurchaseConsumed(SkuDetails sku) {
		spinner.Hide();
    }

	public void OnPurchaseNotConsumed(SkuDetails sku) {
		spinner.Hide();
    }
}
