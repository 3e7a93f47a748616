/*
 * Maps equipment classes to slot indexes and builds the default gear for each weight.
 * EquipmentSlots holds one VisualItem per EquipmentClass, indexed by the enum's integer value.
 * Equipments.Init builds one DefaultEquipments set for each of the LIGHT, MIDDLE and HEAVY weights
 * by looking up fixed product ids in the shop catalog. GetDefaultItem then reads a slot from these
 * sets. Static helpers translate between weight or class and the catalog names and category ids.
 */
using CYTEDEX;
using ZenlaTra.Utils;
using DataModel;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;



public class EquipmentSlots
{
    /// <summary>
    /// Array length is (int)EquipmentClass.LAST, so LAST itself is never a valid index.
    /// </summary>
    protected VisualItem[] items;

    public EquipmentSlots()
    {
        items = new VisualItem[(int)EquipmentClass.LAST];
    }

    public VisualItem GetByItemClass(ShopItemClass itemClass)
    {
        // Casts the ShopItemClass to its integer, so both enums are read on the same numbering.
        return items[(int)itemClass];
    }

    public VisualItem GetByItemClass(EquipmentClass itemClass)
    {
        return items[(int)itemClass];
    }

    public void SetByClass(VisualItem visual)
    {
        // The slot is chosen by the item's own equipmentClass, and any item already in that slot
        // is replaced.
        items[(int)visual.item.equipmentClass] = visual;
    }

    public void Clear()
    {
        for (int i = 0; i < items.Length; ++i) items[i] = null;
    }

    public void Copy(EquipmentSlots other)
    {
        // Copies references slot by slot, so both sets share the same VisualItem objects
        // afterwards.
        for (int i = 0; i < items.Length; ++i) items[i] = other.items[i];
    }

    public bool Diff(EquipmentSlots other)
    {
        bool diff = false;
        for (int i = 0; i < items.Length; ++i)
        {
            // Compares references rather than contents, and every slot is visited because there is
            // no early exit.
            diff |= (items[i] != other.items[i]);
        }
        return diff;
    }
    
    public IEnumerator GetEnumerator()
    {
        // Yields every slot in class order, including empty (null) slots.
        return items.GetEnumerator();
    }

    public VisualItem this[EquipmentClass itemClass]
    {
        get { return GetByItemClass(itemClass); }
    }
}

public class Equipments
{
    /// <summary>
    /// Each name array is indexed by an EquipmentClass integer, so it needs an entry for every
    /// class below LAST, in enum order.
    /// </summary>
    static readonly string[] DefaultCatNamesLIGHT = new string[]   { "L_SHIELD_000", "L_HELMET_000", "L_WEAPON_000", "L_ARMOUR_000", "L_GAUNTLET_000", "L_GREAVE_000" };
    static readonly string[] DefaultCatNamesMIDDLE = new string[]  { "M_SHIELD_000", "M_HELMET_000", "M_WEAPON_000", "M_ARMOUR_000", "M_GAUNTLET_000", "M_GREAVE_000" };
    static readonly string[] DefaultCatNamesHEAVY = new string[]   { "H_SHIELD_000", "H_HELMET_000", "H_WEAPON_000", "H_ARMOUR_000", "H_GAUNTLET_000", "H_GREAVE_000" };
    
    /// <summary>
    /// Shields map to EquipmentClass.FIRST, and EquipmentClassToCategory below is the reverse of
    /// this table.
    /// </summary>
    public static readonly Dictionary<string, EquipmentClass> VisualCatToEquipClass = new Dictionary<string, EquipmentClass>
    {
        { "ICV_SHIELDS", EquipmentClass.FIRST }, { "ICV_HELMETS", EquipmentClass.HELMET }, { "ICV_WEAPONS", EquipmentClass.WEAPON },
        { "ICV_ARMOURS", EquipmentClass.ARMOUR }, { "ICV_GAUNTLETS", EquipmentClass.GAUNTLET }, { "ICV_GREAVES", EquipmentClass.GREAVE }
    };

    internal class DefaultEquipments : EquipmentSlots
    {
        public DefaultEquipments(string weight, ShopCatalog catalog)
        {
            string[] equipements = GetDefaultEquipments(weight);
            items = new VisualItem[(int)EquipmentClass.LAST];
            // Fills every class from FIRST up to LAST with the catalog product named for that
            // class and weight.
            for (EquipmentClass i = EquipmentClass.FIRST; i < EquipmentClass.LAST; ++i)
            {
                int iClass = (int)i;
                items[iClass] = new VisualItem(catalog.GetProductById(equipements[iClass]), 0, false);
            }
        }
    }

    DefaultEquipments[] defaultEquipments;

    public void Init()
    {
        // Index 0 holds LIGHT, 1 MIDDLE and 2 HEAVY, which is the order GetDefaultItem relies on;
        // Init must run before any lookup.
        defaultEquipments = new DefaultEquipments[3];
        defaultEquipments[0] = new DefaultEquipments("LIGHT", Singleton<GameDatabase>.Instance.ShopDB);
        defaultEquipments[1] = new DefaultEquipments("MIDDLE", Singleton<GameDatabase>.Instance.ShopDB);
        defaultEquipments[2] = new DefaultEquipments("HEAVY", Singleton<GameDatabase>.Instance.ShopDB);
    }

    public VisualItem GetDefaultItem(string weight, EquipmentClass itemClass)
    {
        DefaultEquipments list;
        if (weight == "LIGHT")
        {
            list = defaultEquipments[0];
        }
        else if (weight == "MIDDLE")
        {
            list = defaultEquipments[1];
        } 
        else
        {
            list = defaultEquipments[2];
        }
        return list.GetByItemClass(itemClass);
    }

    public static string DefaultEquipmentName(string weight, EquipmentClass itemClass)
    {
        switch (weight)
        {
            case "LIGHT": return DefaultCatNamesLIGHT[(int)itemClass];
            case "MIDDLE": return DefaultCatNamesMIDDLE[(int)itemClass];
            case "HEAVY": return DefaultCatNamesHEAVY[(int)itemClass];
            default:
                UnityEngine.Debug.LogErrorFormat("invalid category {0}", weight);
                break;
        }
        // Reached only for an unknown weight, after the error is logged.
        return "V_None";
    }

    static string[] GetDefaultEquipments(string weight)
    {
        switch (weight)
        {
            case "LIGHT" : return DefaultCatNamesLIGHT;
            case "MIDDLE": return DefaultCatNamesMIDDLE;
            case "HEAVY": return DefaultCatNamesHEAVY;
            default: 
                UnityEngine.Debug.LogErrorFormat("invalid category {0}", weight);
                break;
        }
        // Returns null after logging when the weight is unknown.
        return null;
    }
    

    public static EquipmentClass GetVisualTypeByCategory(string categoryId)
    {
        if (VisualCatToEquipClass.ContainsKey(categoryId))
        {
            return VisualCatToEquipClass[categoryId];
        }
        UnityEngine.Debug.LogErrorFormat("Unknown category ID {0}", categoryId);
        // LAST serves as the "unknown" result, and it is one past the final index of a slot array.
        return EquipmentClass.LAST;
    }

    public static string EquipmentClassToCategory(EquipmentClass itemClass)
    {
        switch (itemClass)
        {
            case EquipmentClass.FIRST:  return "ICV_SHIELDS";
            case EquipmentClass.HELMET: return "ICV_HELMETS";
            case EquipmentClass.WEAPON: return "ICV_WEAPONS";
            case EquipmentClass.ARMOUR: return "ICV_ARMOURS";
            case EquipmentClass.GAUNTLET: return "ICV_GAUNTLETS";
            case EquipmentClass.GREAVE: return "ICV_GREAVES";
        }
        // Returns null for LAST or any value not listed.
        return null;
    }
}
