/*
 * Static helpers for the game economy and progression: energy costs, purchases with coin-to-gem
 * conversion, applying server balances, XP gains, and building localized alert messages. Most
 * changes to the wallet or a character also raise events through EventPublisher and record
 * analytics sources and sinks. A purchase crosses calls through the shared static fields
 * lastPrice, converted and paymentDelegate. BeginPurchase fills them, ConvertCurrency runs the
 * stored callback after the conversion dialog, and ApplyPriceCost reads lastPrice once the server
 * answers. ResetConversion clears them.
 */
using UnityEngine;
using System;

using System.Collections;
using System.Collections.Generic;

using static GameEvents;

public class GameActivities
{
	/// <summary>
	/// The price being paid, after any conversion has moved the coin shortfall into gems.
	/// </summary>
	private static VirtualCurrency.Credits lastPrice = VirtualCurrency.Zero;
	/// <summary>
	/// The coin shortfall and its cost in gems for the current purchase.
	/// </summary>
	private static VirtualCurrency.Credits converted = VirtualCurrency.Zero;

	public static VirtualCurrency.Credits LastPrice { get { return lastPrice; } set { lastPrice = value; } }
	public static VirtualCurrency.Credits Converted { get { return converted; } }

	/// <summary>
	/// The purchase callback held while the conversion dialog is shown.
	/// </summary>
	private static Action paymentDelegate = null;

	/// <summary>
	/// For example, a challenge at level 10 with training level 7 gives a delta of 3. The hint is
	/// needed when the configured delta is 3 or less.
	/// </summary>
	public static bool ChallengeRequireTraining(Character current, int challengeLevel)
	{
		int level = challengeLevel - current.trainingLevel;
		return level >= Singleton<GameDatabase>.Instance.Configuration.hintTrainingLevelDelta;
	}

	public static bool IsStrongOpponent(Character current, Character opponent)
	{
		float levelReal = current.GetActualTrainingLevel();
		float levelOpp = opponent.GetActualTrainingLevel();

		float delta = levelOpp - levelReal;

		return delta >= Singleton<GameDatabase>.Instance.Configuration.strongOpponentDelta;
	}

	/// <summary>
	/// The event and the analytics sink fire only when UseEnergy reports success. The event carries
	/// the negative amount.
	/// </summary>
	public static void ApplyEnergyCost(int energy, Character currentCharacter, string context, string activityId)
	{
		if (currentCharacter.UseEnergy(energy))
		{
			Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.CHARACTER_ENERGY_CHANGED, -energy);
			Analytics.Sink("energy", energy, context, activityId);
		}
	}

	/// <summary>
	/// lastPrice is read before the wallet is updated, so the spend stats and the choice of
	/// analytics branch use the price with conversion applied. If the server reports both converted
	/// coins and converted gems, the conversion is logged as a gem sink and a coin source, and then
	/// the coin spend is logged. Otherwise the sink follows whichever currency the price used.
	/// </summary>
	public static void ApplyPriceCost(string itemType, string itemId, ServerBalance balance)
	{
		PlayerBalance wallet = Singleton<PlayerData>.Instance.Credits;
		VirtualCurrency.Credits priceUsed = lastPrice;
		wallet.Update(balance);

		if(balance.consumedCoins > 0)
		{
			Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.CREDITS_CHANGED, "coins", -balance.consumedCoins);
		}
		
		if(balance.consumedGems > 0)
		{
			Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.CREDITS_CHANGED, "gems", -balance.consumedGems);
		}

		if (balance.convertedCoins > 0 && balance.convertedGems > 0)
		{
				Analytics.Sink("bucks", balance.convertedGems, "MoneyConv", "BuyCoins");
				Analytics.Source("coins", balance.convertedCoins, "MoneyConv", "BuyCoins");
				Analytics.Sink("coins", balance.consumedCoins, itemType, itemId);
				Analytics.SetCustom2();
		}
		else if (priceUsed.coins > 0)
		{
			Analytics.Sink("coins", balance.consumedCoins, itemType, itemId);
		}
		else if (priceUsed.gems > 0)
		{
			Analytics.SetCustom2();
			Analytics.Sink("bucks", balance.consumedGems, itemType, itemId);
		}

		AdsManager.RegisterCurrency(wallet);
		Singleton<PlayerData>.Instance.Stats.UpdateSpent(priceUsed);
	}

	/// <summary>
	/// Only the direct gem price is checked here; ConvertCurrency checks the total after
	/// conversion. For example, a price of 500 coins against a wallet of 300 sets converted.coins
	/// to 200. lastPrice becomes 300 coins plus the gem cost of those 200 coins, and the dialog is
	/// shown. If coins cover the price, OnPurchase runs at once and no state is kept.
	/// </summary>
	public static void BeginPurchase(VirtualCurrency.Credits price, Action OnPurchase)
	{
		PlayerBalance playerWallet = Singleton<PlayerData>.Instance.Credits;
		if (price.gems > playerWallet.Gems)
		{
			ResetConversion();
			Shorcuts.ShowNotEnoughBucks(price.gems);
			return;
		}	
		
		lastPrice = price;
		converted.coins = 0;
		converted.gems = 0;

		if (price.coins > playerWallet.Coins)
		{
			converted.coins = price.coins - playerWallet.Coins;
			converted.gems = VirtualCurrency.ConvertCoinsToGems(converted.coins);

			lastPrice.coins = playerWallet.Coins;
			lastPrice.gems += converted.gems;

			paymentDelegate = OnPurchase;
			Shorcuts.ShowBucksConversion();
		}
		else
		{
			if(OnPurchase != null) OnPurchase();
		}
	}

	/// <summary>
	/// The stored callback runs later through GameManager.ExecuteLate, not inline. Without enough
	/// gems, every field of the purchase state is cleared.
	/// </summary>
	public static void ConvertCurrency()
	{
		PlayerBalance playerWallet = Singleton<PlayerData>.Instance.Credits;
		if (playerWallet.HasEnoughGems(lastPrice.gems))
		{
			GameManager.Instance.ExecuteLate(paymentDelegate);
			paymentDelegate = null;
		}
		else
		{
			Shorcuts.ShowNotEnoughBucks(lastPrice.gems);
			ResetConversion();
		}
	}

	public static void ResetConversion()
	{
		lastPrice.gems = 0;
		lastPrice.coins = 0;
		converted.gems = 0;
		converted.coins = 0;
		paymentDelegate = null;
	}

	/// <summary>
	/// For energy items, each action restores the percentage in its first upgrade value, and
	/// weight_category is passed on as the analytics item id. Training boosts apply to the training
	/// id stored in the UI context.
	/// </summary>
	public static void ApplyInstantActions(ShopItem shopItem)
	{
		if (shopItem.itemClass == ShopItemClass.InstantEnergy)
		{
			foreach (ItemAction action in shopItem.actions)
			{
				RestoreEnergy(action.updgradeValues[0], shopItem.weight_category);
			}
		}
		else if (shopItem.itemClass == ShopItemClass.InstantTraining)
		{
			string id = UIManager.Context.GetString("Training/Activity/TrainingId");
			Character currentCharacter = CharacterManager.CurrentCharacter();
			currentCharacter.AddTrainingBoost(id, shopItem);
		}
	}

	public static void RestoreEnergy(int energyPercent, string item_id)
	{
		Character currentCharacter = CharacterManager.CurrentCharacter();
		currentCharacter.RestoreEnergy(energyPercent);
		Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.CHARACTER_ENERGY_CHANGED, energyPercent);
		Analytics.Source("energy", energyPercent, "EnergyShop", item_id);
	}

	/// <summary>
	/// Returns true only when the XP causes a level-up. In that case gym power is recalculated and
	/// level-up and new-challenge events are queued for the character. The XP-changed event fires
	/// whenever EarnXp returns a nonzero result.
	/// </summary>
	public static bool ApplyBattleXp(Character character, int battleXp)
	{
		if (battleXp > 0)
		{
			int result = character.GetLevel().EarnXp(battleXp);

			if (result != 0)
			{
				Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.CHARACTER_LEVEL_XP_CHANGED, result);
                if (character.GetLevel().LevelUp())
                {
					Singleton<PlayerData>.Instance.gymPower.UpdatePower(character);
					Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.CHARACTER_LEVEL_UP, result);

					GameManager.Instance.Events.AddCharacterEvent(BoxerEvent.LEVEL_UP, character);
					GameManager.Instance.Events.AddCharacterEvent(BoxerEvent.NEW_CHALLENGES, character);
					
					return true;
                }
				return false;
			}
		}
		return false;
	}


	/// <summary>
	/// For each nonzero stat, the gain is scaled by the boost, the XP is added to the stat, and the
	/// XP gained is also added to the training level. realGains records 0 for capped stats and also
	/// gets a "training_level" entry, which is why its capacity is one more than the input count.
	/// </summary>
	public static bool ApplyActivityGains(
		SortedList<string, int> activityGains, 
		TrainingBoost trainingBoost,
		Character currentCharacter,
		out SortedList<string, int> realGains)
	{
		realGains = new SortedList<string, int>(activityGains.Count + 1);
		int totalXpTrainingLevel = 0;
		foreach (KeyValuePair<string, int> kv in activityGains)
		{
			if (kv.Value != 0)
			{
				string stat = kv.Key;
				int boost = 0;
				int valueToApply = kv.Value;

                if (trainingBoost != null)
                {
                    boost = trainingBoost.GetBoost(kv.Key);
                }

				valueToApply = TrainingActivity.GetGainValue(valueToApply, boost);

				XpBasedAttribute attr = currentCharacter.GetStat(stat);

				int gainedXp = attr.EarnXp(valueToApply);
				totalXpTrainingLevel += currentCharacter.GetTrainingLevel().EarnXp(gainedXp);

				if (attr.isCapped) { realGains[stat] = 0; }
				else { realGains[stat] = gainedXp; }

				attr.LevelUp();
			}
		}

		// Holds for zero too, so the training_level entry is present whenever no negative total
		// was returned.
		if (totalXpTrainingLevel >= 0)
		{
			realGains["training_level"] = totalXpTrainingLevel;
			if (currentCharacter.GetTrainingLevel().LevelUp())
			{
				Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.CHARACTER_TRAINING_XP_CHANGED, realGains["training_level"]);
			}
		}

		return false;
	}

	/// <summary>
	/// During the main tutorial, analytics use "Tutorial" as the item id instead of the current
	/// tournament tier.
	/// </summary>
	public static void ApplyChallengeGains(Challenge challenge, ServerBalance balance)
	{
		if (SingletonMonobehavior<Tutorial>.Instance.MainTutorial.IsRunning)
		{
			ApplyCreditsGains(balance, "Challenge", "Tutorial");
		}
		else
		{
			ApplyCreditsGains(balance, "Challenge", Singleton<TournamentManager>.Instance.currentTier);
		}
		
		
		challenge.CurrentCharacter.career.UpdateEarnings(balance.earnedCoins, balance.earnedGems);
	}

	/// <summary>
	/// Analytics record only positive amounts, but both gains are always applied to the wallet.
	/// </summary>
	public static void BoughtCurrency(int coins, int gems, string itemId)
	{
		if(coins > 0)
		{
			Analytics.Source("coins", coins, "MoneyShop", itemId);
		}

		if (gems > 0)
		{
			Analytics.Source("bucks",  gems, "MoneyShop", itemId);
		}

		Singleton<PlayerData>.Instance.Credits.GainCoins(coins);
		Singleton<PlayerData>.Instance.Credits.GainGems(gems);
		AdsManager.RegisterCurrency(Singleton<PlayerData>.Instance.Credits);
	}

	public static void ApplyCreditsGains(ServerBalance balance, string context, string itemId)
	{	
		UpdateCredits(balance, context, itemId);
		Singleton<PlayerData>.Instance.Stats.UpdateEarnings(balance.earnedCoins, balance.earnedGems);
	} 

	public static void ApplyMissionGain(GenericReward reward, string itemId)
	{
		PlayerBalance wallet = Singleton<PlayerData>.Instance.Credits;
		if(reward.coins > 0)
		{
			Analytics.Source("coins", reward.coins, "Missions", itemId);
		}

		if (reward.gems > 0) 
		{
			Analytics.Source("bucks", reward.gems, "Missions", itemId);
		}
        

		wallet.GainCoins(reward.coins);
		wallet.GainGems(reward.gems);
		AdsManager.RegisterCurrency(wallet);
	}

	// Private methods
	private static void UpdateCredits(ServerBalance balance, string context, string itemId)
	{
		if(balance.earnedCoins > 0)
		{
			Analytics.Source("coins", balance.earnedCoins, context, itemId);
		}
		
		if(balance.earnedGems > 0)
		{
			Analytics.Source("bucks",  balance.earnedGems, context, itemId);
		}
        
		AdsManager.RegisterCurrency(Singleton<PlayerData>.Instance.Credits);
		Singleton<PlayerData>.Instance.Credits.Update(balance);
	}

	public static string BuildNotEnoughEnergyForTrainingMessage()
	{
		return TextManager.GetText("TXT_alert_no_energy");
	}

	public static string BuildTrainingLimitConstraintMessage(Character currentCharacter, int level)
	{
		return TextManager.GetFormattedText("TXT_alert_training_level", level);
	}

	public static string BuildLimitConstraintMessage(Character currentCharacter, ShopItem product)
	{
		string itemName = TextManager.GetText(product.id);
		return TextManager.GetFormattedText("TXT_alert_buy_min_level", currentCharacter.Name, 
			product.limit_level, itemName);
	}

	/// <summary>
	/// "severe" maps to heavy and "average" to middle. Any other severity, null included, maps to
	/// light.
	/// </summary>
	public static string BuildInjuredMessage(Character current)
	{
		string injuryStrength;
		if (current.InjurySeverity == "severe")
        {
            injuryStrength = TextManager.GetText("TXT_injury_level_heavy");
        }
        else if (current.InjurySeverity == "average")
        {
            injuryStrength = TextManager.GetText("TXT_injury_level_middle");
        }
        else
        {
            injuryStrength = TextManager.GetText("TXT_injury_level_light");
        }

        return TextManager.GetFormattedText("TXT_popup_injured", injuryStrength);
	}

	/// <summary>
	/// When the gem price is positive it is shown alone; otherwise the coin amount is shown.
	/// </summary>
	public static string BuildQuickUnlockMessage(VirtualCurrency.Credits quickUnlock, string format1)
	{
		string COINSTR = TextManager.GetText("TXT_coins");
		string BUCKS = TextManager.GetText("TXT_gems");

		string message = null;
		
		if (quickUnlock.gems > 0)
		{
			message = TextManager.GetFormattedText(format1, quickUnlock.gems, BUCKS);
		}
		else
		{
			message = TextManager.GetFormattedText(format1, quickUnlock.coins, COINSTR);
		}

		return message;
	}

	/// <summary>
	/// The key gets "_2" when both currencies are positive and "_1" otherwise. For example, textID
	/// "TXT_buy" with 100 coins and 0 gems formats "TXT_buy_1" with the coins.
	/// </summary>
	public static string BuildBuyConfirmMessage(string textID, string itemID, int coins, int gems)
	{
		string COINSTR = TextManager.GetText("TXT_coins");
		string BUCKS = TextManager.GetText("TXT_gems");

		if (coins > 0 && gems > 0)
		{
			return TextManager.GetFormattedText(textID+"_2", itemID, coins, COINSTR, gems, BUCKS);
		}
		else if (coins > 0)
		{
			return TextManager.GetFormattedText(textID+"_1", itemID, coins, COINSTR);
		}
		else
		{
			return TextManager.GetFormattedText(textID+"_1", itemID, gems, BUCKS);
		}
	}

	public static void PlayGainAnimation(int coins, int gems, Transform obj, string child)
	{
		PlayGainAnimation(coins, gems, obj.FindChild(child));
	}

	/// <summary>
	/// Bonus animations spawn at the positions of icon children found by name under obj.
	/// </summary>
	public static void PlayGainAnimation(int coins, int gems, Transform obj)
	{
		if(coins > 0 && gems > 0)
		{
			BonusAnimations.Instance.SpawnCoinsBonus(coins, obj.FindChild("img_ico_coins").position, true);
			BonusAnimations.Instance.SpawnGemsBonus(gems, obj.FindChild("img_ico_dollars").position, true);
		}
		else if(coins > 0)
		{
			BonusAnimations.Instance.SpawnCoinsBonus(coins, obj.FindChild("img_ico_coins").position, true);
		}
		else if(gems > 0)
		{
			BonusAnimations.Instance.SpawnGemsBonus(gems, obj.FindChild("img_ico_coins").position, true);
		}
	}
}
