/*
 * Sells coin packs for gems through the game server. Purchase checks the gem balance, records the
 * price in GameActivities.LastPrice and posts the pack id. The response balance is applied as the
 * cost, logged and passed on to the shop controller. With too few gems, the player is offered the
 * bucks shop instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BC_Json;

internal class CoinsShopController : CurrencyShopController
{
	/// <summary>
	/// Set by Purchase and read by the response handler, so a second purchase sent before the first
	/// reply makes the handler use the newer pack.
	/// </summary>
	CreditsSKU currentPack;

	public override void OnInit( CreditsShop shop )
	{
		base.OnInit(shop);
		
		CreditsSKUCatalog.SetDiscount( GameDatabase.Instance.CreditsShopCatalog.coinsPacks );
	}

	public override void OnDestroy()
	{
		
	}

	public override void FillSkuItem( System.Collections.IList availablePacks )
	{
		var packs = GameDatabase.Instance.CreditsShopCatalog.coinsPacks;
		
		for(int i=0; i<packs.Count; i++)
		{
			var pack = packs[i];
			availablePacks.Add(pack);
		}
	}

	public override void Purchase( CreditsSKU pack )
	{
		currentPack = pack;
		
		var player = PlayerData.Instance;
		if(player.Credits.HasEnoughGems( pack.value ))
		{
			// The pack value is its gem cost and the coin cost is zero; a pack of value 50 sends
			// cost.coins 0 and cost.gems 50.
			GameActivities.LastPrice = new VirtualCurrency.Credits(0, pack.value);
			var reqCmd = new ChallengeCommand( HttpVerb.Post, "/shop/packs/coins/" + pack.id);
			reqCmd.SetArg("cost.coins", GameActivities.LastPrice.coins);
			reqCmd.SetArg("cost.gems", GameActivities.LastPrice.gems);

			reqCmd.OnComplete += OnPurchaseSuccess;
			reqCmd.Send();
		}
		else
		{
			Analytics.SendDesignEvent(Analytics.EventArea.GP, "MONEY_POPUP", new object[]{"View"});
			// OnBuyBucks is named by string and runs when the player takes the dialog action.
			UIManager.ShowActionDialog(TextManager.GetText("TXT_alert_no_bucks"), TextManager.GetText("TXT_goto_credits"), this, "OnBuyBucks", null);
		}
	}

	public void OnBuyBucks(GameObject dlg)
	{
		controller.ShowBucksPacks(true);
	}

	void OnPurchaseSuccess( AsyncCommand cmd )
	{
		JsonObject response = cmd.GetJsonObject();
		ServerBalance reward = ServerBalance.ParseFromJSON(response);
		
		GameActivities.ApplyPriceCost("MoneyShop", currentPack.id, reward);

		Analytics.SendDesignEvent(Analytics.EventArea.GP, currentPack.quantity, "MONEY_COINS", new object[]{"Buy", currentPack.id});
		controller.OnCoinsPurchased();
	}
}
