/*
 * ShopProductInfo holds a product's price arrays and remove flag read from CSV. ShopProductProxy
 * pairs that info with its ShopItem to track the current price and availability. The proxy is
 * built around an item, then FromCSV reads the info from the same row. UpdateItemStatus must
 * precede SetCostMultiplier, because it resets the price from index 0 of the arrays.
 */
using System;
using BC_Json;

/// <summary>
/// 
/// Store prices and availability of items with expected following columns:
/// coins;	gems;	quantity;	remove
/// </summary>
public class ShopProductInfo :CSVImport
{
	public int[] coins;
	public int[] gems;
	public bool remove;
	public int quantity;
    public string train_cat;

	public ShopProductInfo()
	{
		remove = false;		
		quantity = 1;
	}
	
	public void FromCSV(CSVImporter importer) 
	{	
		// Price columns are arrays indexed by upgrade level, with index 0 as the base price.
		coins = importer.GetIntArray("coins", 0);
		gems = importer.GetIntArray("gems", 0);
		quantity = importer.TryGetInt("quantity");
		remove = importer.TryGetBool("remove");
	}
}

/// <summary>
/// Keep track of the state of the items
/// </summary>
public class ShopProductProxy: CSVImport
{
    ShopProductInfo _info;
    ShopItem _item;
	VirtualCurrency.Credits _price;

	bool _available;
	bool _new;
	bool _bought;
	
	public ShopProductProxy ()
	{

	}
	
	// CONSTRUCTOR FROM base
	public ShopProductProxy(ShopItem abstractItem)
	{
        _item = abstractItem;
		_bought = false;
	}

	public void FromCSV(CSVImporter importer)
	{
        _info = new ShopProductInfo();
        _info.FromCSV(importer);
		_available=!_info.remove;
		// Quantity is forced to 1 after import, whatever the column held.
		_info.quantity=1;
	}

    public void UpdateItemStatusFromJSON(JsonObject status)
    {
        if (status != null)
        {
            // Server status overwrites the remove flag and price arrays but not _available, so the
            // change takes effect at the next UpdateItemStatus.
            _info.remove = status.ParseBool("remove", false);
            _info.coins = status.ParseIntArray("coins");
            _info.gems = status.ParseIntArray("gems");
        }
    }

	public VirtualCurrency.Credits price
	{
		get { return _price; }
	}

	public VirtualCurrency.Credits GetUpgradePrice(int level)
	{
		VirtualCurrency.Credits price;
		// Throws when level is beyond either price array.
		price.coins = _info.coins [level];
		price.gems = _info.gems [level];
		return price;
	}

	public ShopProductInfo Info
	{
		get { return _info; }
	}

    public ShopItem Details
    {		
        get { return _item; }
    }    
		
	/// <summary>
	/// Resets the price to level 0 and updates whether the product is available at currentTime; call this before SetCostMultiplier.
	/// </summary>
	public void UpdateItemStatus(DateTime currentTime)
	{
		_price.coins= _info.coins[0];
		_price.gems = _info.gems[0];
		UpdateAvailable(currentTime);
	}

	public void SetCostMultiplier(int mul)
	{
		// Integer percentage with truncation; for example, 75 times 5 gems gives 375/100 = 3 gems.
		_price.coins=mul*_price.coins/100;
		_price.gems=mul*_price.gems/100;
	}
	
	public string ID{ get { return _item.id; } }
	public bool IsFree{ get { return _price.coins==0 && _price.gems==0; } }

	public bool Removed
	{
		get { return _info.remove; }
	}

	public bool IsAvailable()
	{
		// A zero price makes the product available even when it is flagged remove.
		if(_price.coins==0 && _price.gems==0)
			return true;		
		return _available;
	}

	
	public bool Bought
	{
		get { return _bought; }
		set { _bought = value; }
	}
	
	public int Quantity
	{
		get { return _info.quantity; }
	}
	
	public string Category
	{
		get { return _item.category; }
	}

	private void UpdateAvailable(DateTime currentTime)
	{
		if ( _info.remove) 
        {
			_available = false;
		} else {
			_available=true;
		}
	}
}
