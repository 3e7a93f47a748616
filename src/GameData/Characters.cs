using System;
using System.Collections;
using System.Collections.Generic;
using BC_Json;

/// <summary>
/// The player's boxers in the gym (not those on sale), kept in creation order, and the selected one.
/// </summary>
public class CharacterList : IEnumerable<Character>
{
	List<Character> characters = new List<Character>();

	public Character currentSelect { get; set; }

	public int Count
	{
		get { return characters.Count; }
	}

	public Character Get(int index)
	{
		return characters[index];
	}

	public void AddCharacter(Character character)
	{
		characters.Add(character);
	}

	public void InsertCharacter(Character character)
	{
		int index = characters.FindIndex(c => c.created > character.created);
		characters.Insert(index < 0 ? characters.Count : index, character);
	}

	/// <summary>
	/// Removing the selected boxer selects the first one left, or none.
	/// </summary>
	public void RemoveCharacter(Character character)
	{
		characters.Remove(character);
		if (currentSelect == character)
			currentSelect = characters.Count > 0 ? characters[0] : null;
	}

	public void Sort()
	{
		characters.Sort((a, b) => DateTime.Compare(a.created, b.created));
	}

	public void Clear()
	{
		characters.Clear();
		currentSelect = null;
	}

	public int CountByCategory(string weight)
	{
		return characters.FindAll(c => c.Weight == weight).Count;
	}

	public IEnumerator<Character> GetEnumerator()
	{
		return characters.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return characters.GetEnumerator();
	}
}

public class CharacterSaleOptions
{
	public int coins;
	public int gems;
	public SellPromotion promotion;

	public void Copy(CharacterSaleOptions other)
	{
		coins = other.coins;
		gems = other.gems;
		promotion = other.promotion;
	}
}

/// <summary>
/// A boxer in the sell view: either a gym boxer that can be put on sale, or a sale
/// {id, characterId, coins, gems, promoCode, endDate, sold}.
/// </summary>
public class CharacterOnSale : JsonParsable
{
	public Character character;
	public string characterId;
	public string saleId;
	public DateTime endDate;
	public ManagedTimer timer;
	public CharacterSaleOptions options = new CharacterSaleOptions();
	bool isCurrent;

	public bool IsActive { get; set; }
	public bool IsSold { get; set; }

	public bool IsOnSale
	{
		get { return saleId != null; }
	}

	public string category
	{
		get { return character.Weight; }
	}

	public CharacterOnSale()
	{
	}

	public CharacterOnSale(Character character, bool isCurrent)
	{
		this.character = character;
		characterId = character.id;
		this.isCurrent = isCurrent;
	}

	public void ParseFromJSON(object data)
	{
		JsonObject json = data as JsonObject;
		saleId = json.ParseString("id");
		characterId = json.ParseString("characterId") ?? characterId;
		endDate = json.ParseTime("endDate");
		IsSold = json.ParseBool("sold", false);
		options.coins = json.ParseInt(VirtualCurrency.COINS, 0);
		options.gems = json.ParseInt(VirtualCurrency.GEMS, 0);
		SellPromotionList promotions = Singleton<GameDatabase>.Instance.Promotions;
		int promo = promotions.GetPromotionIndexById(json.ParseString("promoCode"));
		options.promotion = promo >= 0 ? promotions[promo] : null;
	}

	/// <summary>
	/// Sold sales first, then expired ones, running ones, gym boxers, and the selected boxer last.
	/// </summary>
	public int SortValue()
	{
		if (IsOnSale)
			return IsSold ? 4 : (IsActive ? 2 : 3);
		return isCurrent ? 0 : 1;
	}

	/// <summary>
	/// Back to a plain gym boxer once its sale is over.
	/// </summary>
	public void Reset()
	{
		saleId = null;
		IsSold = false;
		IsActive = false;
		endDate = DateTime.MinValue;
		timer = null;
		options = new CharacterSaleOptions();
	}
}

public class CharacterSales : IEnumerable<CharacterOnSale>
{
	public List<CharacterOnSale> List = new List<CharacterOnSale>();

	public int Count
	{
		get { return List.Count; }
	}

	public void Insert(CharacterOnSale sale)
	{
		if (!List.Contains(sale))
			List.Add(sale);
	}

	public void Remove(CharacterOnSale sale)
	{
		List.Remove(sale);
	}

	public void Clear()
	{
		List.Clear();
	}

	/// <summary>
	/// Sales waiting for the player: sold ones to collect and unsold ones that ended.
	/// </summary>
	public int SoldAndExpiredCount()
	{
		return List.FindAll(s => s.IsSold || !s.IsActive).Count;
	}

	public IEnumerator<CharacterOnSale> GetEnumerator()
	{
		return List.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return List.GetEnumerator();
	}
}

/// <summary>
/// A boxer's career counters.
/// </summary>
public class CharacterStats
{
	public int totalWins;
	public int totalWinsKO;
	public int totalLosses;
	public int totalLossesKO;
	public int totalRounds;
	public int totalCoins;
	public int totalGems;
	public int tournamentWins;
}

/// <summary>
/// The belts a boxer holds, out of GameDatabase.Belts.
/// </summary>
public class CharacterBelts
{
	public List<string> unlocked = new List<string>();

	public void UnlockBelt(string beltId)
	{
		if (!unlocked.Contains(beltId))
		{
			unlocked.Add(beltId);
			Singleton<EventPublisher>.Instance.notifyEvent(GameEvent.CHARACTER_BELTS_CHANGED);
		}
	}

	public void Reset()
	{
		unlocked.Clear();
	}

	/// <summary>
	/// The first belt, in table order, not held yet; null when all are held.
	/// </summary>
	public ChallengeBelt NextBelt()
	{
		return Singleton<GameDatabase>.Instance.Belts.Find(b => !unlocked.Contains(b.id));
	}
}

/// <summary>
/// A boxer's career: {stats: {totalWins, ..., tournamentWins}, belts: [ids]}.
/// </summary>
public class CharacterCareer
{
	public CharacterStats stats = new CharacterStats();
	public CharacterBelts belts = new CharacterBelts();

	public void ParseFromJSON(object data)
	{
		stats = new CharacterStats();
		belts.Reset();
		JsonObject career = data as JsonObject;
		if (career == null)
			return;
		belts.unlocked = career.ParseStringList("belts");
		JsonObject json = career.GetObject("stats");
		if (json == null)
			return;
		stats.totalWins = json.ParseInt("totalWins", 0);
		stats.totalWinsKO = json.ParseInt("totalWinsKO", 0);
		stats.totalLosses = json.ParseInt("totalLosses", 0);
		stats.totalLossesKO = json.ParseInt("totalLossesKO", 0);
		stats.totalRounds = json.ParseInt("totalRounds", 0);
		stats.totalCoins = json.ParseInt("totalCoins", 0);
		stats.totalGems = json.ParseInt("totalGems", 0);
		stats.tournamentWins = json.ParseInt("tournamentWins", 0);
	}

	/// <summary>
	/// Winner 0 is this boxer's side.
	/// </summary>
	public void UpdateMatchStats(ChallengeMatchResults results)
	{
		if (results.winner == MatchWinner.Player)
		{
			stats.totalWins++;
			stats.tournamentWins++;
			if (results.ko)
				stats.totalWinsKO++;
		}
		else
		{
			stats.totalLosses++;
			if (results.ko)
				stats.totalLossesKO++;
		}
		stats.totalRounds += results.roundResults.Count;
	}

	public void UpdateEarnings(int coins, int gems)
	{
		stats.totalCoins += coins;
		stats.totalGems += gems;
	}
}

/// <summary>
/// One gym slot in the boxer selection: a boxer, a free slot or a locked one.
/// </summary>
public class BoxerData
{
	public int slotNumber;
	public Character character;
	public bool injured;
	public bool current;
	public bool showEquipArrow;
	public bool showTrainArrow;
	public bool statsPressed;
	public bool nextToUnlock;
	public bool slotLocked;
	public VirtualCurrency.Credits unlockPrice;

	public BoxerData(int slotNumber, bool locked, int coins, int gems)
	{
		this.slotNumber = slotNumber;
		slotLocked = locked;
		unlockPrice = new VirtualCurrency.Credits(coins, gems);
	}

	public void SetEmpty()
	{
		character = null;
		injured = false;
		current = false;
		showEquipArrow = false;
		showTrainArrow = false;
		statsPressed = false;
	}
}

/// <summary>
/// The gym's score multiplier; it grows as the boxers level up.
/// </summary>
public class GymPower
{
	public float current = 1f;

	public void UpdatePower(Character character)
	{
		current += Singleton<GameDatabase>.Instance.ScoreSystem.gpTable.GetIncrement(character.Weight, character.level);
	}

	public override string ToString()
	{
		return ToString(current);
	}

	/// <summary>
	/// The bonus over 1 in percent: 1.25 gives "+25%".
	/// </summary>
	public static string ToPercent(float power)
	{
		return UITools.FormatIncPercent(UnityEngine.Mathf.RoundToInt((power - 1f) * 100f));
	}

	/// <summary>
	/// 1.25 gives "x1.25".
	/// </summary>
	public static string ToString(float power)
	{
		return "x" + power.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
	}
}

/// <summary>
/// Features locked until enough arena wins. "locks" from the server is {"MARKET": 0|1, ...} with 1
/// for unlocked; a feature unlocked during the session waits to be announced.
/// </summary>
public class LockedFeatures
{
	HashSet<GameFeature> unlocked = new HashSet<GameFeature>();
	HashSet<GameFeature> pending = new HashSet<GameFeature>();

	public void Clear()
	{
		unlocked.Clear();
		pending.Clear();
	}

	public void ParseFromJSON(object data)
	{
		Clear();
		JsonObject locks = data as JsonObject;
		foreach (GameFeature feature in Enum.GetValues(typeof(GameFeature)))
		{
			if (locks != null && locks.ParseInt(feature.ToString(), 0) != 0)
				unlocked.Add(feature);
		}
	}

	public void Unlock(GameFeature feature)
	{
		if (unlocked.Add(feature))
			pending.Add(feature);
	}

	public bool IsUnlocked(GameFeature feature)
	{
		return unlocked.Contains(feature);
	}

	public bool IsLocked(GameFeature feature)
	{
		return !unlocked.Contains(feature);
	}

	public bool ShouldNotifyUnlockedFeature(GameFeature feature)
	{
		return pending.Contains(feature);
	}

	public void SetNotified(GameFeature feature)
	{
		pending.Remove(feature);
	}

	public bool HasPendingUnlock
	{
		get { return pending.Count > 0; }
	}
}

/// <summary>
/// The player's outfit items, one per product: {id, level} entries.
/// </summary>
public class Inventory
{
	List<VisualItem> visuals = new List<VisualItem>();

	public void Clear()
	{
		visuals.Clear();
	}

	public void LoadFromJSON(object data)
	{
		Clear();
		IList<object> list = data as IList<object>;
		if (list == null)
			return;
		ShopCatalog shop = Singleton<GameDatabase>.Instance.ShopDB;
		foreach (object item in list)
		{
			JsonObject json = item as JsonObject;
			ShopProductProxy product = json != null ? shop.GetProductById(json.ParseString("id")) : null;
			if (product != null)
				visuals.Add(new VisualItem(product, json.ParseInt("level", 0)));
		}
	}

	/// <summary>
	/// A product already owned is not added twice; its entry is returned.
	/// </summary>
	public VisualItem AddProduct(ShopProductProxy product, int quantity)
	{
		VisualItem item = GetVisualItemById(product.ID);
		if (item == null)
		{
			item = new VisualItem(product);
			visuals.Add(item);
		}
		return item;
	}

	public VisualItem GetVisualItemById(string id)
	{
		return visuals.Find(v => v.proxy.ID == id);
	}

	public bool IsVisualAlreadyPresent(string id)
	{
		return GetVisualItemById(id) != null;
	}

	public int GetCount(string category)
	{
		return visuals.FindAll(v => v.category == category).Count;
	}

	public List<VisualItem> Filter(Predicate<VisualItem> match)
	{
		return visuals.FindAll(match);
	}

	public List<VisualItem> FilterVisual(string category, string weight)
	{
		return visuals.FindAll(v => v.category == category && v.weight == weight);
	}
}
