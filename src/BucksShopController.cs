/*
 * Fills the real-money bucks shop and runs its purchases. OnInit copies store prices into the
 * catalog packs before the shop lists them. FillSkuItem adds the packs and warns when billing is
 * off. Purchase either opens the offerwall for a free pack or starts a store purchase with this
 * object as the callback delegate. The spinner shown for a store purchase is hidden when that
 * purchase fails or is consumed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using OnePF;

internal class BucksShopController : CurrencyShopController, PurchaseProductDelegate
{
	private string					entrance;
	private UISpinner 				spinner;

	public override void OnInit( CreditsShop shop )
	{
		base.OnInit(shop);
		spinner = new UISpinner();
		GetPrices();
	}

	public override void OnDestroy()
	{

	}

	public override void FillSkuItem( System.Collections.IList availablePacks )
	{
		var packs = GameDatabase.Instance.CreditsShopCatalog.bucksPacks;
		
		for(int i=0; i<packs.Count; i++)
		{
			var pack = packs[i];
			// Free packs are listed only when the offerwall can be shown, but in the editor every
			// pack is listed.
			if(!pack.isFree || AdsManager.Tapjoy.CanShowOfferwall() || Application.isEditor)
			{
				availablePacks.Add(pack);
			}
		}

		if(!InAppPurchase.Instance.isBillingEnabled)
		{
			// Separate events record whether billing failed at init or at the price query, and
			// both can be sent.
			if(InAppPurchase.Instance.isInitFailed)
			{
				Analytics.SendDesignEvent(Analytics.EventArea.GP, "MONEY", new object[]{"ViewError", "Billing"});
			}

			if(InAppPurchase.Instance.isQueryFailed)
			{
				Analytics.SendDesignEvent(Analytics.EventArea.GP, "MONEY", new object[]{"ViewError", "Prices"});
			}

			UIManager.ShowLocalizedAlert("TXT_billing_notavail", null, "OnDialogClosed");
		}
	}

	public override void Purchase( CreditsSKU pack )
	{
		if(pack.isFree)
		{
			AdsManager.Tapjoy.ShowOfferWall();	
			return;
		}
		if(InAppPurchase.Instance.isBillingEnabled)
		{
			if(!Application.isEditor)
			{
				spinner.Show();
			}
			InAppPurchase.Instance.Purchase(pack.id, UIManager.Context.GetString("CreditShopFrom"), this);
		}
		else 
		{
			Debug.LogWarning("Billing disabled. Cannot purchase " + pack.id);
		}
	}

	public void OnPurchaseFailed(SkuDetails skuDetails, InAppPurchaseResult result)
	{
		spinner.Hide();

		// A user cancel only hides the spinner, while any other failure result also shows an error
		// dialog.
		if(result != InAppPurchaseResult.IAP_CANCELLED)
		{
			InAppPurchaseUtils.ShowErrorDialog(result);
		}

	}
	
	public void OnPurchaseSuccess(SkuDetails skuDetails, BC_Json.JsonObject response)
	{
	}
	
	public void OnPurchaseConsumed(SkuDetails skuDetails)
	{
		spinner.Hide();

		controller.OnBucksPurchased();
	}
	
	private void GetPrices()
	{
		var packs = GameDatabase.Instance.CreditsShopCatalog.bucksPacks;
		var inventory = InAppPurchase.Instance.Inventory;
		
		foreach(var pack in packs)
		{
			if(!pack.isFree)
			{
				if(inventory != null && inventory.HasDetails(pack.id))
				{
					pack.localizedPrice = inventory.GetSkuDetails(pack.id).Price;
					
					var details = inventory.GetSkuDetails(pack.id);
					// A store price value of 0 leaves the catalog value in place, and any other
					// value replaces it.
					if( details.PriceValue != 0 )
					{
						pack.value = details.PriceValue;
					}
				}
				else {
					// Packs without store details show a placeholder price.
					pack.localizedPrice = "---";
				}
			}
		}
		
		// Runs after the store values have been written, so the discount is worked out from them.
		CreditsSKUCatalog.SetDiscount( packs );
	}
}
