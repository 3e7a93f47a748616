/*
 * Runs the sell options dialog for the entry stored under Market/Sell/Character: a coin gauge
 * bounded by the configured sell minimum and maximum, and one checkbox per promotion.
 * RefreshDialog works on a copy of the entry's options and clamps its coins into the gauge range
 * before using them as the start value. Confirming stores the gauge value and checked promotion in
 * that copy, asks for confirmation, charges the promotion price through BeginPurchase and sends
 * the sell command. On reply, the entry takes its sale status, moves from the character list to
 * the sales list, and the view steps back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BC_Json;

public class CharacterSellOptions : MonoBehaviour
{
	private CharacterOnSale currentSelection = null;
	private CharacterSaleOptions currentOptions = null;

	public UILabel boxerName = null;
	public IntegerGauge coinsGauge = null;
	public GameObject promoGroup = null;

	private bool started = false;

	public CharacterSaleOptions options
	{
		get
		{
			return currentOptions;
		}
	}

	public void Awake()
	{
		// Created in Awake so the options object exists before Start or RefreshContents copy into
		// it.
		currentOptions = new CharacterSaleOptions();
	}

	public void Start()
	{
		started = true;
		RefreshDialog();
	}

	public void RefreshContents()
	{
		if (started)
		{
			RefreshDialog();
		}
	}

	private void RefreshDialog()
	{
		// The sell list must set this entry before the view opens; it is read afresh on every
		// refresh.
		currentSelection = UIManager.Context.GetObject("Market/Sell/Character") as CharacterOnSale;

		// Configure gauge
		coinsGauge.MinValue = Singleton<GameDatabase>.Instance.Configuration.sellMinCoins;
		coinsGauge.MaxValue = Singleton<GameDatabase>.Instance.Configuration.sellMaxCoins;

		// Copy options
		currentOptions.Copy(currentSelection.options);

		// With a range of 100 to 5000, stored coins of 20 start the gauge at 100 and 8000 start it
		// at 5000.
		if (currentOptions.coins < coinsGauge.MinValue)
		{
			currentOptions.coins = coinsGauge.MinValue;
		}
		else if (currentOptions.coins > coinsGauge.MaxValue)
		{
			currentOptions.coins = coinsGauge.MaxValue;
		}
		// Set text
		UITools.SetFormattedText(boxerName, "{0} \"{1}\"", currentSelection.character.Name, currentSelection.character.Alias);

		// Configure selection
		if (currentOptions != null)
		{
			coinsGauge.StartValue = currentOptions.coins;
		}
		ConfigurePromotions();
	}

	private void ConfigurePromotions()
	{
		// Configure promotions
		SellPromotionList items = Singleton<GameDatabase>.Instance.Promotions;
		// Children of promoGroup map by index to the promotion list, so there must be at least as
		// many promotions as children.
		int count = promoGroup.transform.childCount;
		for (int i = 0; i < count; ++i)
		{
			SellPromotion item = items[i];
			Transform optionT = promoGroup.transform.GetChild(i);
			
			// Fill up prices
			if (item.price.NotZero)
			{
				// A free promotion leaves its price widget untouched.
				UITools.FillSinglePrice(optionT.gameObject, item.price.coins, item.price.gems);
			}
			UITools.SetLocalizedText(optionT, "txt_promo", item.id);

			UICheckbox checkboxT = optionT.GetComponentInChildren<UICheckbox>();

			// Only the option matching the stored promotion is checked here; the others keep their
			// current checkbox state.
			if (currentOptions.promotion != null && currentOptions.promotion == item)
			{
				checkboxT.isChecked = true;	
			}
		}
	} 

	/// <summary>
	/// Returns the promotion of the first checked box; with none checked it logs an error and falls
	/// back to the last promotion.
	/// </summary>
	private SellPromotion CurrentPromotion()
	{
		for (int i = 0; i < promoGroup.transform.childCount; ++i)
		{
			UICheckbox checkboxT = promoGroup.transform.GetChild(i).GetComponentInChildren<UICheckbox>();
			if (checkboxT.isChecked)
				return Singleton<GameDatabase>.Instance.Promotions[i];
		}

		DbgUtil.Error("Promition not found");
		return Singleton<GameDatabase>.Instance.Promotions[Singleton<GameDatabase>.Instance.Promotions.Count - 1];

	}

	private void OnConfirm(GameObject btnConfirm)
	{
		SellPromotion item = CurrentPromotion();
		// Gems are always zeroed, so the asking price is set in coins only.
		currentOptions.coins = coinsGauge.Value;
		currentOptions.gems = 0;
		currentOptions.promotion = item;

		string message = TextManager.GetFormattedText("TXT_character_sell_confirm", currentSelection.character.Name);

		UIManager.ShowDialogMessage(message, gameObject, "OnConfirmDialogOK");

		Analytics.SendDesignEvent(Analytics.EventArea.GP, "MARKET_SELL", new object[] {
			"Confirm",
			currentSelection.category
		});
	}
	
	void OnConfirmDialogOK(GameObject confirmButton)
	{
		// Reads the checked promotion again; the sell command is sent only once BeginPurchase
		// calls back.
		SellPromotion item = CurrentPromotion();
		GameActivities.BeginPurchase(item.price, OnSellCharacter);
	}

	private void OnSellCharacter()
	{
		CharacterSellCommand cmd = new CharacterSellCommand(currentSelection, currentOptions);
		// The cost sent is whatever BeginPurchase last charged, read from
		// GameActivities.LastPrice.
		cmd.SetArg("cost.coins", GameActivities.LastPrice.coins);
		cmd.SetArg("cost.gems", GameActivities.LastPrice.gems);
		cmd.OnComplete += HandleSellCommandOnComplete;
		cmd.Send();
	}

	private IEnumerator PutCharacterOnSale(JsonObject response)
	{
		yield return new WaitForEndOfFrame();

		ServerBalance balance = ServerBalance.ParseFromJSON(response);
		currentSelection.ParseFromJSON(response.GetObject("sale_status"));
		
		Singleton<CharacterManager>.Instance.Characters.RemoveCharacter(currentSelection.character);
		Singleton<CharacterManager>.Instance.AddToSales(currentSelection);

		// The reply's balance is applied as a cost only when a promotion is set.
		if (currentSelection.options.promotion != null)
		{
			GameActivities.ApplyPriceCost("Market", currentSelection.options.promotion.id, balance);
		}

		Analytics.SendDesignEvent(Analytics.EventArea.GP, currentOptions.coins, "MARKET_SELL", new object[] {
			 "Sell",
			 currentSelection.category
		});
		Analytics.SendValueEvent(Analytics.EventArea.GP, "MARKET_SELL", new object[] {"Promo", currentOptions.promotion.id});
		Analytics.Sink("energy", currentSelection.character.energy.value, "Market", currentSelection.character.Weight);
        Singleton<PlayerData>.Instance.Stats.IncrementCharacterSell();
		Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.CHARACTER_ON_SALE);

		UIManager.Instance.Back(1);
	}
	
	private void HandleSellCommandOnComplete(AsyncCommand command)
	{
		CharacterSellCommand cmd = command as CharacterSellCommand;
		StartCoroutine(PutCharacterOnSale(cmd.GetJsonObject()));
	}
	
	/// <summary>
	/// Replaces the promotion table from a promo_prices entry and redraws the options; without that
	/// key nothing changes.
	/// </summary>
	private void UpdatePromotionPrices(Dictionary<string, object> jsonData)
	{
		if (jsonData.ContainsKey("promo_prices"))
		{
			Singleton<GameDatabase>.Instance.Promotions.ParseFromJSON(jsonData["promo_prices"]);
			ConfigurePromotions();
		}
	}
}
