/*
 * Keeps a player's lifetime counters in one string-keyed integer dictionary and updates them as
 * matches, bets, belts, trainings, purchases and sales happen. The constructor seeds one zero
 * entry per Field name, so every Field key is always present. Free-form keys (training categories,
 * shop categories, "…CareerCompleted" flags, extra server keys) live in the same dictionary.
 * ParseFromJSON loads server values on top of this and ToJSON writes the whole dictionary back.
 * Many increments fire an Analytics first-time event when a counter reaches a set value, usually 1
 * and sometimes 2; counts loaded from the server keep these from firing again.
 */
using System;
using System.Collections.Generic;
using BC_Json;
using TapjoyUnity;

public class GameStats
{
	public enum Field
	{
		totalWins,
		totalLosses,
		totalWinsKO,
		totalLossesKO,
		totalRounds,
		totalCoins,
		totalGems,
		totalBetting,
		totalBettingWins,
		totalBelts,
		totalFriendsMatchesWins,
		totalArenaWins,
		totalTournaments,
		tournamentsWon,
		totalTrainings,
		totalTrainingStarted,
		totalMatchArena,
		totalMatchFriends,
		totalTrainingBoots,
		totalVisualUpgrade,
		totalInviteSent,
		totalFightSkip1,
		totalFightSkip2,
		totalBetSkipped,
		totalEquipFight,
		totalMarketWorldBuy,
		totalMarketBaseBuy,
		totalMarketSell,
		totalMarketSold,
		totalMoneyPacks,
		totalEnergyPacks,
		totalSponsoredEquip,
		totalSponsoredMoney,
		totalSponsoredEnergy,
		totalBronzeLIGHT,
		totalSilverLIGHT,
		totalGoldLIGHT,
		totalBronzeMIDDLE,
		totalSilverMIDDLE,
		totalGoldMIDDLE,
		totalBronzeHEAVY,
		totalSilverHEAVY,
		totalGoldHEAVY,
		totalBoxerLIGHT,
		totalBoxerMIDDLE,
		totalBoxerHEAVY,
		totalEquipBuy,
		totalShopBuy,
		totalSpentCoins,
		totalSpentGems
	}

	/// <summary>
	/// Holds both the Field counters and any free-form keys; nothing limits which keys can be
	/// added.
	/// </summary>
	private Dictionary<string, int> _stats;
	/// <summary>
	/// Snapshot of the Field names taken once, so Clear resets exactly the seeded keys and leaves
	/// free-form keys with their values.
	/// </summary>
	private readonly string[] _statsList;

	public int this[GameStats.Field key]
	{
		get
		{
			// Plain dictionary lookup with no fallback; it relies on the constructor having seeded
			// every Field name.
			return this._stats[key.ToString()];
		}
		private set
		{
			this._stats[key.ToString()] = value;
		}
	}

	/// <summary>
	/// Lookup for free-form keys: a missing key reads as 0, so "this[k] = this[k] + 1" creates the
	/// key with value 1 on first use.
	/// </summary>
	public int this[string key]
	{
		get
		{
			int result;
			if (this._stats.TryGetValue(key, out result))
			{
				return result;
			}
			return 0;
		}
		private set
		{
			this._stats[key] = value;
		}
	}

	public GameStats()
	{
		string[] names = Enum.GetNames(typeof(GameStats.Field));
		this._statsList = names;
		this._stats = new Dictionary<string, int>(names.Length);
		string[] statsList = this._statsList;
		for (int i = 0; i < statsList.Length; i++)
		{
			string key = statsList[i];
			this._stats[key] = 0;
		}
	}

	public void Clear()
	{
		string[] statsList = this._statsList;
		for (int i = 0; i < statsList.Length; i++)
		{
			string key = statsList[i];
			this._stats[key] = 0;
		}
	}

	/// <summary>
	/// Overwrites only the keys present in the JSON, each value run through utils.ParseInt with 0
	/// as default; other keys keep their current values, and a null object changes nothing.
	/// </summary>
	public void ParseFromJSON(JsonObject globalStats)
	{
		if (globalStats != null)
		{
			foreach (KeyValuePair<string, object> current in globalStats)
			{
				this._stats[current.Key] = utils.ParseInt(current.Value, 0);
			}
		}
	}

	/// <summary>
	/// Serializes every entry, including free-form keys, not just the Field counters.
	/// </summary>
	public string ToJSON()
	{
		return op.Serialize(this._stats);
	}

	public void UpdateMatchStats(Challenge challenge)
	{
		ChallengeMatchResults currentResults = challenge.CurrentResults;
		// Both branches count the match. Only non-tutorial categories, those whose CategoryId does
		// not start with "TUTORIAL", can send the "FightMatchCareer" event when the count reaches
		// 2.
		if (!challenge.CategoryId.StartsWith("TUTORIAL"))
		{
			int num = this[GameStats.Field.totalMatchArena] + 1;
			this[GameStats.Field.totalMatchArena] = num;
			if (num == 2)
			{
				Analytics.SendFTE("FightMatchCareer", false);
			}
		}
		else
		{
			int num = this[GameStats.Field.totalMatchArena] + 1;
			this[GameStats.Field.totalMatchArena] = num;
		}
		// Reads the count through the PlayerData singleton's Stats rather than this instance.
		Tapjoy.TrackEvent("TotalMatch", (long)Singleton<PlayerData>.Instance.Stats[GameStats.Field.totalMatchArena]);
		if (currentResults.skip1)
		{
			int num = this[GameStats.Field.totalFightSkip1] + 1;
			this[GameStats.Field.totalFightSkip1] = num;
			// Fires only on the 0→1 step. After a load from the server with, say, totalFightSkip1
			// = 3, the next skip makes it 4 and sends nothing.
			if (num == 1)
			{
				Analytics.SendFTE("FightFirstSkip", false);
			}
		}
		if (currentResults.skip2)
		{
			int num = this[GameStats.Field.totalFightSkip2] + 1;
			this[GameStats.Field.totalFightSkip2] = num;
			if (num == 1)
			{
				Analytics.SendFTE("FightSecondSkip", false);
			}
		}
		if (currentResults.useSponsored)
		{
			int num = this[GameStats.Field.totalSponsoredEquip] + 1;
			this[GameStats.Field.totalSponsoredEquip] = num;
			if (num == 1)
			{
				Analytics.SendFTE("FightEquipBuySponsored", false);
			}
		}
		// Any result other than MatchWinner.Player counts as a loss, and a KO is tallied on
		// whichever side it fell.
		if (currentResults.winner == MatchWinner.Player)
		{
			this[GameStats.Field.totalWins] = this[GameStats.Field.totalWins] + 1;
			if (currentResults.ko)
			{
				this[GameStats.Field.totalWinsKO] = this[GameStats.Field.totalWinsKO] + 1;
			}
			this[GameStats.Field.totalArenaWins] = this[GameStats.Field.totalArenaWins] + 1;
		}
		else
		{
			this[GameStats.Field.totalLosses] = this[GameStats.Field.totalLosses] + 1;
			if (currentResults.ko)
			{
				this[GameStats.Field.totalLossesKO] = this[GameStats.Field.totalLossesKO] + 1;
			}
		}
		// Adds the number of round results, so a three-round match raises totalRounds by 3.
		this[GameStats.Field.totalRounds] = this[GameStats.Field.totalRounds] + currentResults.roundResults.Count;
	}

	public void UpdateBettingStats(BetActivity betActivity)
	{
		if (betActivity == null)
		{
			return;
		}
		// The "BetBuy" event is sent on the second bet, not the first.
		int num = this[GameStats.Field.totalBetting] + 1;
		this[GameStats.Field.totalBetting] = num;
		if (num == 2)
		{
			Analytics.SendFTE("BetBuy", false);
		}
		// A bet counts as won only when its gain is strictly positive; zero gain is not a win.
		if (betActivity.gain > 0)
		{
			this[GameStats.Field.totalBettingWins] = this[GameStats.Field.totalBettingWins] + 1;
		}
		if (betActivity.matchSkip)
		{
			num = this[GameStats.Field.totalBetSkipped] + 1;
			this[GameStats.Field.totalBetSkipped] = num;
			if (num == 1)
			{
				Analytics.SendFTE("BetFightSkip", false);
			}
		}
	}

	/// <summary>
	/// Always counts the belt, then files it by weight and by the ending of beltID. Any weight
	/// other than "LIGHT" or "MIDDLE" is filed as HEAVY, and any ID not ending in "GOLD" or
	/// "SILVER" is filed as bronze. For example, a MIDDLE character with an ID ending "_SILVER"
	/// raises totalSilverMIDDLE.
	/// </summary>
	public void IncrementBelts(Character character, string beltID)
	{
		this[GameStats.Field.totalBelts] = this[GameStats.Field.totalBelts] + 1;
		if (character.Weight == "LIGHT")
		{
			if (beltID.EndsWith("GOLD"))
			{
				this[GameStats.Field.totalGoldLIGHT] = this[GameStats.Field.totalGoldLIGHT] + 1;
			}
			else if (beltID.EndsWith("SILVER"))
			{
				this[GameStats.Field.totalSilverLIGHT] = this[GameStats.Field.totalSilverLIGHT] + 1;
			}
			else
			{
				this[GameStats.Field.totalBronzeLIGHT] = this[GameStats.Field.totalBronzeLIGHT] + 1;
			}
		}
		else if (character.Weight == "MIDDLE")
		{
			if (beltID.EndsWith("GOLD"))
			{
				this[GameStats.Field.totalGoldMIDDLE] = this[GameStats.Field.totalGoldMIDDLE] + 1;
			}
			else if (beltID.EndsWith("SILVER"))
			{
				this[GameStats.Field.totalSilverMIDDLE] = this[GameStats.Field.totalSilverMIDDLE] + 1;
			}
			else
			{
				this[GameStats.Field.totalBronzeMIDDLE] = this[GameStats.Field.totalBronzeMIDDLE] + 1;
			}
		}
		else if (beltID.EndsWith("GOLD"))
		{
			this[GameStats.Field.totalGoldHEAVY] = this[GameStats.Field.totalGoldHEAVY] + 1;
		}
		else if (beltID.EndsWith("SILVER"))
		{
			this[GameStats.Field.totalSilverHEAVY] = this[GameStats.Field.totalSilverHEAVY] + 1;
		}
		else
		{
			this[GameStats.Field.totalBronzeHEAVY] = this[GameStats.Field.totalBronzeHEAVY] + 1;
		}
	}

	public void IncrementUpgrade()
	{
		int num = this[GameStats.Field.totalVisualUpgrade] + 1;
		this[GameStats.Field.totalVisualUpgrade] = num;
		if (num == 1)
		{
			Analytics.SendFTE("BoxerEquipUpgrade", false);
		}
	}

	public void IncrementTrainings(string categoryId)
	{
		int num = this[GameStats.Field.totalTrainings] + 1;
		this[GameStats.Field.totalTrainings] = num;
		// Also counts per categoryId through the free-form indexer, so a new category starts at 1.
		num = this[categoryId] + 1;
		this[categoryId] = num;
		Tapjoy.TrackEvent("TotalTraining", (long)Singleton<PlayerData>.Instance.Stats[GameStats.Field.totalTrainings]);
	}

	public void UpdateEarnings(VirtualCurrency.Credits credits)
	{
		// Adds the amounts without checking their sign, so a negative amount lowers the total.
		int num = this[GameStats.Field.totalCoins] + credits.coins;
		this[GameStats.Field.totalCoins] = num;
		num = this[GameStats.Field.totalGems] + credits.gems;
		this[GameStats.Field.totalGems] = num;
	}

	public void UpdateSpent(VirtualCurrency.Credits credits)
	{
		int num = this[GameStats.Field.totalSpentCoins] + credits.coins;
		this[GameStats.Field.totalSpentCoins] = num;
		num = this[GameStats.Field.totalSpentGems] + credits.gems;
		this[GameStats.Field.totalSpentGems] = num;
	}

	/// <summary>
	/// Same update as the Credits overload, for callers holding plain amounts.
	/// </summary>
	public void UpdateEarnings(int coins, int gems)
	{
		int num = this[GameStats.Field.totalCoins] + coins;
		this[GameStats.Field.totalCoins] = num;
		num = this[GameStats.Field.totalGems] + gems;
		this[GameStats.Field.totalGems] = num;
	}

	public void UpdateBaseMarketBuy(string cat)
	{
		int num = this[GameStats.Field.totalMarketBaseBuy] + 1;
		this[GameStats.Field.totalMarketBaseBuy] = num;
		if (num == 1)
		{
			Analytics.SendFTE("MarketBuyLocal", false);
		}
		this.UpdateBoxerCat(cat);
	}

	public void UpdateWorldMarketBuy(string cat)
	{
		int num = this[GameStats.Field.totalMarketWorldBuy] + 1;
		this[GameStats.Field.totalMarketWorldBuy] = num;
		if (num == 1)
		{
			Analytics.SendFTE("MarketBuyWorld", false);
		}
		this.UpdateBoxerCat(cat);
	}

	/// <summary>
	/// Any category other than "LIGHT" or "MIDDLE" returns the HEAVY count, the same fallback
	/// UpdateBoxerCat uses when counting.
	/// </summary>
	public int GetBoughtBoxers(string cat)
	{
		if (cat == "LIGHT")
		{
			return this[GameStats.Field.totalBoxerLIGHT];
		}
		if (cat == "MIDDLE")
		{
			return this[GameStats.Field.totalBoxerMIDDLE];
		}
		return this[GameStats.Field.totalBoxerHEAVY];
	}

	public int GetTotalBoxerBought()
	{
		return this[GameStats.Field.totalBoxerLIGHT] + this[GameStats.Field.totalBoxerMIDDLE] + this[GameStats.Field.totalBoxerHEAVY];
	}

	/// <summary>
	/// Called by both market-buy methods; an unknown category is counted as HEAVY.
	/// </summary>
	public void UpdateBoxerCat(string cat)
	{
		if (cat == "LIGHT")
		{
			this[GameStats.Field.totalBoxerLIGHT] = this[GameStats.Field.totalBoxerLIGHT] + 1;
		}
		else if (cat == "MIDDLE")
		{
			this[GameStats.Field.totalBoxerMIDDLE] = this[GameStats.Field.totalBoxerMIDDLE] + 1;
		}
		else
		{
			this[GameStats.Field.totalBoxerHEAVY] = this[GameStats.Field.totalBoxerHEAVY] + 1;
		}
	}

	public void UpdateItemsBought(ShopProductProxy proxy)
	{
		// Instant items of any class other than energy or training, and items of any type other
		// than Instant or Consumable, change no counter.
		if (proxy.Details.type == ShopItemType.Instant)
		{
			if (proxy.Details.itemClass == ShopItemClass.InstantEnergy)
			{
				if (proxy.Details.sponsored)
				{
					int num = this[GameStats.Field.totalSponsoredEnergy] + 1;
					this[GameStats.Field.totalSponsoredEnergy] = num;
					if (num == 1)
					{
						Analytics.SendFTE("EnergyBuySponsored", false);
					}
				}
				else
				{
					int num = this[GameStats.Field.totalEnergyPacks] + 1;
					this[GameStats.Field.totalEnergyPacks] = num;
					if (num == 1)
					{
						Analytics.SendFTE("EnergyBuy", false);
					}
				}
			}
			else if (proxy.Details.itemClass == ShopItemClass.InstantTraining)
			{
				int num = this[GameStats.Field.totalTrainingBoots] + 1;
				this[GameStats.Field.totalTrainingBoots] = num;
				if (num == 1)
				{
					Analytics.SendFTE("BoxerBuyBoost", false);
				}
			}
		}
		else
		{
			if (proxy.Details.type == ShopItemType.Consumable)
			{
				int num = this[GameStats.Field.totalEquipFight] + 1;
				this[GameStats.Field.totalEquipFight] = num;
				if (num == 1)
				{
					Analytics.SendFTE("FightEquipBuy", false);
				}
			}
		}
	}

	public void UpdateVisualBought(ShopProductProxy proxy, string from)
	{
		// Counts the purchase under the product's category key, creating it at 1 if absent.
		this[proxy.Category] = this[proxy.Category] + 1;
		// Only a purchase from "ShopMenu" counts as a shop buy; any other source is counted as an
		// equipment buy and logged under "BOXER_EQUIP".
		if (from == "ShopMenu")
		{
			int num = this[GameStats.Field.totalShopBuy] + 1;
			this[GameStats.Field.totalShopBuy] = num;
			if (num == 1)
			{
				Analytics.SendFTE("ShopBuy", false);
			}
			Analytics.SendValueEvent(Analytics.EventArea.GP, "SHOP", new object[]
			{
				"Buy",
				proxy.Details.weight_category,
				proxy.Category,
				proxy.ID
			});
		}
		else
		{
			int num = this[GameStats.Field.totalEquipBuy] + 1;
			this[GameStats.Field.totalEquipBuy] = num;
			if (num == 1)
			{
				Analytics.SendFTE("BoxerEquipBuy", false);
			}
			Analytics.SendValueEvent(Analytics.EventArea.GP, "BOXER_EQUIP", new object[]
			{
				"ShopBuy",
				proxy.Details.weight_category,
				proxy.Category,
				proxy.ID
			});
		}
		// Called on both paths, after the counters and events.
		SingletonMonobehavior<Tutorial>.Instance.NotifyMenuAction();
	}

	public void IncrementCreditsPack()
	{
		int num = this[GameStats.Field.totalMoneyPacks] + 1;
		this[GameStats.Field.totalMoneyPacks] = num;
		if (num == 1)
		{
			Analytics.SendFTE("MoneyBuyReal", false);
		}
	}

	public void IncrementAdsCredits()
	{
		// Updates the PlayerData singleton's Stats, not necessarily this instance.
		GameStats stats = Singleton<PlayerData>.Instance.Stats;
		int num = stats[GameStats.Field.totalSponsoredMoney] + 1;
		stats[GameStats.Field.totalSponsoredMoney] = num;
		if (num == 1)
		{
			Analytics.SendFTE("MoneyBuySponsored", false);
		}
	}

	public void IncrementCharacterSold()
	{
		int num = this[GameStats.Field.totalMarketSold] + 1;
		this[GameStats.Field.totalMarketSold] = num;
		if (num == 1)
		{
			Analytics.SendFTE("MarketSellRedeem", false);
		}
	}

	public void IncrementCharacterSell()
	{
		int num = this[GameStats.Field.totalMarketSell] + 1;
		this[GameStats.Field.totalMarketSell] = num;
		if (num == 1)
		{
			Analytics.SendFTE("MarketSell", false);
		}
	}

	public void IncrementInviteSent()
	{
		int num = this[GameStats.Field.totalInviteSent] + 1;
		this[GameStats.Field.totalInviteSent] = num;
		// Re-reads the counter instead of using num; the result is the same because nothing runs
		// in between.
		if (this[GameStats.Field.totalInviteSent] == 1)
		{
			Analytics.SendFTE("FriendsInvite", false);
		}
	}

	/// <summary>
	/// Writes straight into the dictionary, e.g. category "LIGHT" sets "LIGHTCareerCompleted" to 1.
	/// Clear does not reset these keys.
	/// </summary>
	public void SetCareerCompleted(string category)
	{
		string key = category + "CareerCompleted";
		this._stats[key] = 1;
	}

	public int GetTotalArenaWins()
	{
		return this[GameStats.Field.totalArenaWins];
	}

	public int GetCareerCompleted(string category)
	{
		string key = category + "CareerCompleted";
		// Returns 0 for a category that was never completed, because the free-form indexer
		// defaults missing keys.
		return this[key];
	}

	/// <summary>
	/// Builds a Field name from the parts, e.g. ("BELT_GOLD", "MIDDLE") gives "totalGoldMIDDLE". An
	/// unknown type returns 0 directly, and an unknown cat yields an absent key, which also reads
	/// 0.
	/// </summary>
	public int getTotalBelt(string type, string cat)
	{
		string key;
		if (type == "BELT_BRONZE")
		{
			key = "totalBronze" + cat;
		}
		else if (type == "BELT_SILVER")
		{
			key = "totalSilver" + cat;
		}
		else
		{
			if (!(type == "BELT_GOLD"))
			{
				return 0;
			}
			key = "totalGold" + cat;
		}
		return this[key];
	}

	/// <summary>
	/// Unlike getTotalBelt, an unknown category returns the HEAVY count rather than 0.
	/// </summary>
	public int getTotalBronzeBelts(string category)
	{
		if (category == "LIGHT")
		{
			return this[GameStats.Field.totalBronzeLIGHT];
		}
		if (category == "MIDDLE")
		{
			return this[GameStats.Field.totalBronzeMIDDLE];
		}
		return this[GameStats.Field.totalBronzeHEAVY];
	}

	public int getTotalSilverBelts(string category)
	{
		if (category == "LIGHT")
		{
			return this[GameStats.Field.totalSilverLIGHT];
		}
		if (category == "MIDDLE")
		{
			return this[GameStats.Field.totalSilverMIDDLE];
		}
		return this[GameStats.Field.totalSilverHEAVY];
	}

	public int getTotalGoldBelts(string category)
	{
		if (category == "LIGHT")
		{
			return this[GameStats.Field.totalGoldLIGHT];
		}
		if (category == "MIDDLE")
		{
			return this[GameStats.Field.totalGoldMIDDLE];
		}
		return this[GameStats.Field.totalGoldHEAVY];
	}

	/// <summary>
	/// Sums all three weight classes for one belt tier.
	/// </summary>
	public int getTotalBronzeBelts()
	{
		return this[GameStats.Field.totalBronzeLIGHT] + this[GameStats.Field.totalBronzeMIDDLE] + this[GameStats.Field.totalBronzeHEAVY];
	}

	public int getTotalSilverBelts()
	{
		return this[GameStats.Field.totalSilverLIGHT] + this[GameStats.Field.totalSilverMIDDLE] + this[GameStats.Field.totalSilverHEAVY];
	}

	public int getTotalGoldBelts()
	{
		return this[GameStats.Field.totalGoldLIGHT] + this[GameStats.Field.totalGoldMIDDLE] + this[GameStats.Field.totalGoldHEAVY];
	}
}
