using System.Collections.Generic;
using BC_Json;

/// <summary>
/// DB_BoxerSlots: one row per gym slot, in order; a locked slot is bought for its coins and gems.
/// </summary>
public class BoxerSlots
{
	public class SlotParams
	{
		public bool locked;
		public int coins;
		public int gems;
	}

	public int numSlots;
	public int numFreeSlots;
	public List<SlotParams> slotParams = new List<SlotParams>();

	public void LoadDescriptor(string data)
	{
		slotParams.Clear();
		numFreeSlots = 0;
		CSVImporter importer = new CSVImporter(data, true, true);
		while (importer.MoveNext())
		{
			SlotParams slot = new SlotParams();
			slot.locked = importer.TryGetInt("locked") != 0;
			slot.coins = importer.TryGetInt(VirtualCurrency.COINS);
			slot.gems = importer.TryGetInt(VirtualCurrency.GEMS);
			if (!slot.locked)
				numFreeSlots++;
			slotParams.Add(slot);
		}
		numSlots = slotParams.Count;
	}
}

public class SellPromotion : CSVImport
{
	public string id;
	public VirtualCurrency.Credits price;

	public void FromCSV(CSVImporter importer)
	{
		id = importer.GetString(0);
		price.FromCSV(importer);
	}
}

/// <summary>
/// DB_SellPromotions, in display order; the server can send newer prices.
/// </summary>
public class SellPromotionList
{
	List<SellPromotion> promotions = new List<SellPromotion>();

	public void LoadDescriptor(string data)
	{
		promotions = new CSVImporter(data, true, true).Parse<SellPromotion>();
	}

	public SellPromotion this[int index]
	{
		get { return promotions[index]; }
	}

	public int Count
	{
		get { return promotions.Count; }
	}

	/// <summary>
	/// Takes an object of promotion id to {coins, gems}; unknown ids are ignored.
	/// </summary>
	public void ParseFromJSON(object data)
	{
		JsonObject json = data as JsonObject;
		if (json == null)
			return;
		foreach (SellPromotion promotion in promotions)
		{
			if (json.ContainsKey(promotion.id))
				promotion.price.ParseFromJSON(json[promotion.id]);
		}
	}

	public int GetPromotionIndexById(string id)
	{
		return promotions.FindIndex(p => p.id == id);
	}
}

/// <summary>
/// A currency pack: quantity of coins bought for value gems, or of gems (bucks) bought for value
/// US cents in a store.
/// </summary>
public class CreditsSKU
{
	public string id;
	public VirtualCurrency.Type type;
	public bool isFree;
	public int quantity;
	public int value;
	public string localizedPrice;
	public string icon;
	public string credits_icon;
	public int discount;
	public bool showDiscount;
	public Dictionary<string, string> storesSku;
}

/// <summary>
/// DB_CreditsShop: the gem (bucks) packs and the coin packs.
/// </summary>
public class CreditsSKUCatalog
{
	public List<CreditsSKU> bucksPacks = new List<CreditsSKU>();
	public List<CreditsSKU> coinsPacks = new List<CreditsSKU>();

	public void LoadDescriptor(string data)
	{
		bucksPacks.Clear();
		coinsPacks.Clear();
		CSVImporter importer = new CSVImporter(data, true, true);
		while (importer.MoveNext())
		{
			CreditsSKU sku = new CreditsSKU();
			sku.id = importer.GetString(0);
			sku.type = VirtualCurrency.GetCurrencyType(importer.GetString("type"));
			sku.quantity = importer.GetInt("quantity");
			sku.value = importer.GetInt("value");
			sku.isFree = importer.TryGetInt("free") != 0;
			sku.showDiscount = importer.TryGetInt("showDiscount") != 0;
			sku.icon = importer.TryGetString("icon");
			sku.credits_icon = importer.TryGetString("credits_icon") ?? VirtualCurrency.GetIcon(sku.type);
			sku.storesSku = importer.GetDictionary("store", s => s) ?? new Dictionary<string, string>();
			if (sku.type == VirtualCurrency.Type.Gems)
			{
				bucksPacks.Add(sku);
			}
			else
			{
				sku.localizedPrice = sku.value.ToString();
				coinsPacks.Add(sku);
			}
		}
	}

	public CreditsSKU GetBucksPack(string sku)
	{
		return bucksPacks.Find(p => p.id == sku);
	}

	/// <summary>
	/// Each paid pack's discount is how much more it gives per unit of price than the first paid
	/// pack, in percent: 100 for 10 and 220 for 20 gives 10.
	/// </summary>
	public static void SetDiscount(List<CreditsSKU> packs)
	{
		CreditsSKU basePack = packs.Find(p => !p.isFree && p.value > 0 && p.quantity > 0);
		foreach (CreditsSKU pack in packs)
		{
			pack.discount = 0;
			if (basePack != null && !pack.isFree && pack.value > 0)
			{
				float ratio = (float)pack.quantity * basePack.value / ((float)pack.value * basePack.quantity);
				pack.discount = UnityEngine.Mathf.RoundToInt((ratio - 1f) * 100f);
			}
		}
	}
}

/// <summary>
/// DB_Offers: the real-money special offers; templateId names a boxer given with the pack and
/// numVisuals the outfit items.
/// </summary>
public class OffersCatalog
{
	public class Sku : CSVImport
	{
		public string id;
		public string sku_apple;
		public string sku_android;
		public string templateId;
		public int numVisuals;

		public void FromCSV(CSVImporter importer)
		{
			id = importer.GetString(0);
			sku_apple = importer.TryGetString("sku_apple");
			sku_android = importer.TryGetString("sku_android");
			templateId = importer.TryGetString("templateId");
			numVisuals = importer.TryGetInt("numVisuals");
		}
	}

	public List<Sku> offerPacks = new List<Sku>();

	public void LoadDescriptor(string data)
	{
		offerPacks = new CSVImporter(data, true, true).Parse<Sku>();
	}

	/// <summary>
	/// Matches the store product id of either store, or the pack id; null when none matches.
	/// </summary>
	public Sku GetPackWithStoreSku(string storeProductId)
	{
		return offerPacks.Find(p => p.sku_android == storeProductId || p.sku_apple == storeProductId || p.id == storeProductId);
	}
}
