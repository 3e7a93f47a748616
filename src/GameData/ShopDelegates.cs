/// <summary>
/// What a quick-skip dialog asks of its owner: pay to skip, watch a video to reduce, or the wait ended.
/// </summary>
public interface QuickSkipDelegate
{
	void OnSkip();
	void OnReduce();
	void OnCompleted();
}

/// <summary>
/// Receives the outcome of a real-money purchase flow.
/// </summary>
public interface PurchaseProductDelegate
{
	void OnPurchaseSuccess(OnePF.SkuDetails skuDetails, BC_Json.JsonObject response);
	void OnPurchaseFailed(OnePF.SkuDetails skuDetails, InAppPurchaseResult result);
	void OnPurchaseConsumed(OnePF.SkuDetails skuDetails);
}

/// <summary>
/// One currency's part of the credits shop: lists its packs and buys one.
/// </summary>
public abstract class CurrencyShopController
{
	protected CreditsShop controller;

	public virtual void OnInit(CreditsShop shop)
	{
		controller = shop;
	}

	public abstract void OnDestroy();

	public abstract void FillSkuItem(System.Collections.IList availablePacks);

	public abstract void Purchase(CreditsSKU pack);
}
