/*
 * Describes one shop item read from a CSV row and derives its kind and class from text columns.
 * FromCSV reads the columns, rewrites id with a weight prefix while keeping the raw id in
 * item_base_id, and parses up to two actions. PostImport must run afterwards to turn itemType and
 * category into type, itemClass and equipmentClass. SortByUtilityValue orders items for the
 * catalog's consumable lists.
 */
using System;
using System.Collections.Generic;
using System.Text;
#pragma warning disable 0162
using UnityEngine;
using BC_Json;

public class ShopItem : BaseItemWithIcon
{
	public ShopItemType	type;
	public ShopItemClass	itemClass;
	public EquipmentClass	equipmentClass;
	public string		itemType;
	public string		category;
	public string       weight_category;
	string      		_model;
	public string       item_base_id;
	public string		visualTexture;
    public string       train_cat;
	public int			limit_level;	// min character level
	public int			utilityValue;
	public int			maxPerCharacter;
	public bool			sponsored;
	public bool			forOffers;	
	public List<ItemAction>		actions;

	public string model
	{
		get
		{
			return _model;
		}	
	}

	public override void FromCSV(CSVImporter importer)
	{
		base.FromCSV(importer);
		itemType = importer.TryGetString("itemType");
		icon_small = importer.TryGetString("icon_small");
		category = importer.TryGetString("category");
        _model = importer.TryGetString("model");
		weight_category = importer.TryGetString("weight_category");
        item_base_id = id;

        visualTexture = importer.TryGetString("visual_texture"); 	
        train_cat = importer.TryGetString("train_cat");
        limit_level	= importer.TryGetInt("limit_level");	
		utilityValue = importer.GetInt("utilityValue",0);
		maxPerCharacter = importer.GetInt("maxCount",0);		
        // Computed from the unprefixed id, so any id ending in FREE marks the item as sponsored.
        sponsored = item_base_id.EndsWith("FREE");
		forOffers = importer.GetBool("for_offer");
        // Prefixes the id with the first character of weight_category. For example, "Light" with
        // "GLOVES" gives "L_GLOVES". An empty weight_category throws.
        id = string.Format("{0}_{1}",weight_category[0], id);
		ParseActions(importer);
	}
	
	void ParseActions(CSVImporter importer)
	{
		actions = new List<ItemAction>(2);
		int numActions = 0;
		// Reads action1, then action2, and stops at the first action whose name is null or empty.
		// Each action's values come from the fields of its "actionNvalue" column group, one int
		// per field, with 0 as the default.
		while((++numActions)<=2)
		{
			string actionFields = "action"+numActions;
			List<int> fields = importer.GetFields(actionFields);
			string actionName=importer.GetString(fields[0]);
			if(actionName==null || actionName.Length==0)
				break;
			ItemAction action = new ItemAction();			
			action.name = actionName;
			
			actionFields += "value";
			
			List<int> valuesFields = importer.GetFields(actionFields);
			action.updgradeValues = new int[valuesFields.Count];
			for(int i=0;i<valuesFields.Count; i++)
				action.updgradeValues[i] = importer.GetInt(valuesFields[i],0);
			action.descriptor = Singleton<GameDatabase>.Instance.Actions.GetAction(actionName);			
			actions.Add(action);			
		}
		
	}
	
	public bool IsUpgradable()
	{
		return type==ShopItemType.Equipment;
	}
	
	/// <summary>
	/// Comparison for List.Sort: ascending item class, then ascending utility value; otherwise the
	/// items are equal.
	/// </summary>
	public static int SortByUtilityValue(ShopItem x, ShopItem y)
	{
		if(x.itemClass<y.itemClass)
			return -1;
		if(x.itemClass>y.itemClass)
			return 1;
		if(x.utilityValue<y.utilityValue)
			return -1;
		if(x.utilityValue>y.utilityValue)
			return 1;
		return 0;
	}
	
	public void PostImport()
	{
		switch(itemType)
		{
			case "INSTANT":
				type = ShopItemType.Instant;
				break;
			case "VISUAL":
				type = ShopItemType.Equipment;
				break;
			case "COLLECT":
				type= ShopItemType.Consumable;
				break;
			// Unknown item types are logged and treated as equipment.
			default:
				DbgUtil.Error("Unknown item type {0}",itemType);
				type = ShopItemType.Equipment;
				break;
		}
				
		// Equipment gets class Unknown. Every other type gets equipment class LAST and a class
		// chosen by category, where both KOLETHAL and KORECOVERY map to CollectFightingBoost and
		// unmatched categories are logged as Unknown.
		if(type==ShopItemType.Equipment)
		{
			equipmentClass = Equipments.GetVisualTypeByCategory(category);
			itemClass = ShopItemClass.Unknown;
		}
		else
		{			
			equipmentClass = EquipmentClass.LAST;
			if(category=="ICI_BAR")
				itemClass = ShopItemClass.InstantEnergy;
			else
			if(category=="ICI_DRINK_TRA")
				itemClass = ShopItemClass.InstantTraining;	
			else
			if(category=="ICC_KOLETHAL")
				itemClass = ShopItemClass.CollectFightingBoost; 	
			else
			if(category=="ICC_KORECOVERY")
				itemClass = ShopItemClass.CollectFightingBoost;
			else
			if(category=="ICC_KORECHARGE")
				itemClass = ShopItemClass.CollectKORestore;
			else
			if(category=="ICC_FIGHTBOOST")
				itemClass =ShopItemClass.CollectStatsBoost;
			else
			if(category=="ICC_MEDIKIT")
				itemClass =ShopItemClass.Medikit;
			else
			{
				Debug.LogErrorFormat("Unknown category {0}",category);
				itemClass = ShopItemClass.Unknown;
			}
		}
	}
}
#pragma warning restore 0162
