/*
 * Holds the shop's categories and products imported from CSV text, and builds lookup indexes over
 * them. ImportCategories and ImportProducts fill the raw lists. RefreshMapping must then be called
 * to rebuild the id index and the per-weight, per-category lists, because every lookup method
 * reads only those indexes. Products are grouped first by their weight_category string and then by
 * category, and each weight group also gathers its consumables sorted by class and utility value.
 * Items flagged for offers are collected during product import, separately from the mapping.
 */
using System;
using System.Collections.Generic;

public class ShopCatalog
{
	public const string CATEGORY_FILTER="ShopCategoryFilter";

	const string FreeKORechargeId = "C_KORESTORE_FREE";
	
		
    /// <summary>
    /// Raw imported products in CSV order. Both lookup dictionaries are derived from this list by
    /// RefreshMapping.
    /// </summary>
    List<ShopProductProxy> _products;   
    public ShopCatalog()
    {
        _products = new List<ShopProductProxy>();
		_categories = new List<Category>();	
		_productMap = new Dictionary<string, ProductsList>();
		_productById = new Dictionary<string, ShopProductProxy>();
		_forOffers = new List<ShopItem>(32);
    }
	
	List<Category> _categories;
	public List<Category> Categories
	{
		get { return _categories; }
	}
	
	public Category GetCategoryById(string category)
	{
		// Returns the first category whose id matches, or null when none does.
		return _categories.Find(obj => { return (obj.id==category); });
	}
	
	public List<Category> FilterCategories(string categoryType)
	{
		return ListUtils.FindAll<Category>(Categories, category => { return category.type==categoryType; });
	}
	
	public Category DefaultCategory
	{
		// Throws when no categories have been imported, since it indexes the first entry.
		get { return Categories[0]; }
	}
	
	
	/// <summary>
	/// Index for one weight group: every non-removed product in insertion order, the same products
	/// split by category key, and the details of consumables not flagged remove.
	/// </summary>
	class ProductsList
	{	
		Dictionary<string, List<ShopProductProxy>> mProductMap;
		List<ShopProductProxy> mProductList;
		List<ShopItem>	mCollectables;
		
		public ProductsList()
		{
			mProductMap = new Dictionary<string, List<ShopProductProxy>>(10);
			mProductList = new List<ShopProductProxy>(32);  
			mCollectables = new List<ShopItem>(16);
		}
		
		public void Add(string key, ShopProductProxy product)
		{
			// Removed products are skipped entirely, so they appear in none of the three lists.
			if(product.Removed)
				return;
			mProductList.Add(product);  
			if (mProductMap.ContainsKey(key))
				mProductMap[key].Add(product);
			else
			{
				List<ShopProductProxy> shopItemList = new List<ShopProductProxy>(16);
				shopItemList.Add(product);
				mProductMap[key] = shopItemList;
			}
			if(product.Details.type==ShopItemType.Consumable && !product.Info.remove)
				mCollectables.Add(product.Details);
		}
		
		public List<ShopProductProxy> GetProducts()
		{
			return mProductList;
		}
		
		public List<ShopProductProxy> Get(string key)
		{
			// A category key with no products throws KeyNotFoundException here; there is no
			// empty-list fallback.
			return mProductMap[key];		
		}
		
		public List<ShopItem> GetCollectables()
		{
			return mCollectables;
		}
		
		public void SortCollectables()
		{
			mCollectables.Sort(ShopItem.SortByUtilityValue);	
		}
		
	}
		
	// map[characterWeight][category]
	Dictionary<string,ProductsList> _productMap;
	Dictionary<string, ShopProductProxy> _productById;
		
	/// <summary>
	/// Returns null, not an empty list, when no product has this weight.
	/// </summary>
	public List<ShopItem> GetCollectables(string weight)
	{
		if(_productMap.ContainsKey(weight))
			return _productMap[weight].GetCollectables();
		return null;
	}
		
	/// <summary>
	/// An unknown weight gives a new empty list, but a known weight with an unknown category throws
	/// from ProductsList.Get.
	/// </summary>
	public  List<ShopProductProxy> GetProductsByCategory(string weight, string categoryId)
	{
		if (_productMap.ContainsKey(weight))
			return _productMap[weight].Get(categoryId);
		return new List<ShopProductProxy>();
	}
	
	public ShopProductProxy GetProductById(string productId)
	{  
		ShopProductProxy product;
		// A null or empty id yields null instead of reaching the dictionary.
		if(!String.IsNullOrEmpty(productId) && _productById.TryGetValue(productId, out product))			
			return product;		
		return null;
	}

	public ShopProductProxy GetFreeKoRecharge(string weight)
	{
		// Builds the id the way ShopItem.FromCSV prefixes ids: first character of the weight, an
		// underscore, then the free recharge id. For example, weight "Heavy" gives
		// "H_C_KORESTORE_FREE". An empty weight throws.
		string productLookupId = String.Format("{0}_{1}", weight[0], FreeKORechargeId);
		if (_productById.ContainsKey(productLookupId))
			return _productById[productLookupId];
		return null;
	}

	public ShopItem GetItemById(String productId)
	{
		ShopProductProxy product=null;
		// A null id yields null silently, while an id that is not found is logged as an error and
		// also yields null.
		if(productId!=null)
			if(_productById.TryGetValue(productId,out product))
				return product.Details;
			else
				DbgUtil.Error("ShopItem {0} not found",productId);
		return null;
	}
	
	public string GetVisualTexture(string productId)
	{
		ShopProductProxy product;
		if(productId!=null && _productById.TryGetValue(productId, out product))
		{
			return product.Details.visualTexture;
		}
		return null;
	}
	
	List<ShopItem> _forOffers;
	public List<ShopItem> GetItemsForOffers()
	{
		return _forOffers;
	}
	
	public void ImportCategories(string categories)
	{
		_categories.Clear();
		CSVImporter importer = new CSVImporter(categories, true, true);
		Category category;
		while (importer.ParseRow<Category>(out category)) 
		{
			_categories.Add(category);
		}
	}
		
	
	public void ImportProducts(string products)
	{
		// Importing replaces the previous product and offer lists; the lookup indexes stay stale
		// until RefreshMapping runs.
		_products.Clear();
		_forOffers.Clear();
        CSVImporter importer = new CSVImporter(products, true,true);
        ShopItem abstractProduct;
        while (importer.ParseRow<ShopItem>(out abstractProduct))
        {
            // The item's type and class are resolved before the proxy wraps it, and the proxy then
            // reads its price columns from the same current row.
            abstractProduct.PostImport();
            ShopProductProxy aproduct = new ShopProductProxy(abstractProduct);
			aproduct.FromCSV(importer);           
            _products.Add(aproduct);
			if(aproduct.Details.forOffers)
				_forOffers.Add(aproduct.Details);
        }
	}
	
	public void RefreshMapping()
	{		
		_productMap.Clear();      
        _productById.Clear();	
		foreach (ShopProductProxy product in _products)
		{
			// Dictionary.Add throws on a duplicate id, so ids must be unique after their weight
			// prefix is applied.
			_productById.Add(product.ID, product);
		}
		foreach (ShopProductProxy product in _products)
		{
			ShopItem currentListing = product.Details;
			if (_productMap.ContainsKey(currentListing.weight_category))
				_productMap[currentListing.weight_category].Add(currentListing.category, product);
			else
			{
				ProductsList prodList = new ProductsList();
				prodList.Add(currentListing.category, product);
				_productMap[currentListing.weight_category]= prodList;
			}
		}
		// Sorting runs once after all products are added, so each group's consumables end up
		// ordered by item class and then by utility value.
		foreach (KeyValuePair<string,ProductsList> pair in _productMap)
		{
			pair.Value.SortCollectables();
		}
	}

}
