/// <summary>
/// Runs one editing session over a character's visual equipment. BeginEdit or BeginUpgrade opens
/// the session. BeginEdit copies the character's items into a snapshot (mOriginal) and into a
/// working set (mEquipped), while BeginUpgrade starts both sets empty. Equip changes the working
/// set, applies the item to the character and pushes the stat gains to the status bar. Comparing
/// the working set with the snapshot drives the pending-changes flag and the final analytics
/// report. Equip, Upgrade's notification and the analytics methods read mCurrent and mStatusBar, so
/// they need an open session, and EndEdit clears all of it.
/// </summary>
public class VisualItemChanger
{
    private StatusBar mStatusBar;

    private EquipmentSlots mEquipped;
    private EquipmentSlots mOriginal;

    private bool mPendingChanges;
    private Character mCurrent;
    private CharacterManager mManager;

    public VisualItemChanger(CharacterManager manager)
    {
        mEquipped = new EquipmentSlots();
        mOriginal = new EquipmentSlots();
        mManager = manager;

        mCurrent = null;
        mStatusBar = null;
        mPendingChanges = false;
    }

    public void BeginEdit(Character current, StatusBar statusBar)
    {
        // A second Begin call while a session is open is ignored, so EndEdit must run before
        // another character can be edited.
        if (mCurrent != null)
        {
            return;
        }

        mOriginal.Copy(current.visualItems);
        mEquipped.Copy(current.visualItems);
        mStatusBar = statusBar;
        mCurrent = current;
        mPendingChanges = false;
    }

    public void BeginUpgrade(Character current, StatusBar statusBar)
    {
        if (mCurrent != null)
        {
            return;
        }

        mOriginal.Clear();
        mEquipped.Clear();
        mStatusBar = statusBar;
        mCurrent = current;
        mPendingChanges = false;
    }

    public void EndEdit()
    {
        mCurrent = null;
        mStatusBar = null;
        mPendingChanges = false;
        mOriginal.Clear();
        mEquipped.Clear();
    }

    public bool IsEditing
    {
        get
        {
            return mCurrent != null;
        }
    }

    public bool HasPendingChanges
    {
        get
        {
            return mPendingChanges;
        }
    }

    public Character character
    {
        get
        {
            return mCurrent;
        }
    }

    public VisualItem GetEquipped(EquipmentClass itemClass)
    {
        return mEquipped.GetByItemClass(itemClass);
    }

    public void Upgrade(VisualItem visualItem)
    {
        visualItem.UpgradeItem();

        // Recomputes stats for every character from the singleton manager, not only the one being
        // edited, since the upgraded item may be equipped elsewhere.
        foreach (Character ch in Singleton<CharacterManager>.Instance.Characters)
        {
            ch.UpdateStats();
        }

        if (GetEquipped(visualItem.item.equipmentClass) == visualItem)
        {
            NotifyStatsChanges(visualItem);
        }
    }

    public void Equip(EquipmentClass itemClass, VisualItem visualItem)
    {
        mEquipped.SetByClass(visualItem);
        // Recomputed from the snapshot on every call rather than set once, so the flag follows the
        // current difference.
        mPendingChanges = mEquipped.Diff(mOriginal);

        // The slot is reset to the weight's default item and the status bar is refreshed first.
        // This gives the panel a baseline without the new item before that item is applied and its
        // boosts are announced.
        VisualItem pastItem = mManager.equipments.GetDefaultItem(mCurrent.Weight, itemClass);
        mCurrent.SetVisualItem(pastItem, true);

        mStatusBar.UpdateCharacterStats();

        mCurrent.SetVisualItem(visualItem, true);

        if (visualItem != null)
        {
            NotifyStatsChanges(visualItem);
        }
    }

    private void NotifyStatsChanges(VisualItem visualItem)
    {
        for (int i = 0; i < CharacterAttributes.numStats; ++i)
        {
			string stat = CharacterAttributes.stats[i];
			// Integer math: with baseXp 250 and a boost of 10, the gain is 2500/100 = 25. A gain
			// that truncates to 0 is not shown.
			int stat_amount = mCurrent.GetStat(stat).baseXp * visualItem.statsBoost[i]/100;
            if (stat_amount > 0)
            {
                mStatusBar.statsPanel.GetComponent<StatsPanel>().OnUpdateStat(stat, stat_amount);
            }
        }
    }

    public string[] AllEquipped()
    {
        // Holds exactly six entries: empty slots become string.Empty, and a seventh enumerated
        // slot would throw IndexOutOfRangeException.
        string[] items = new string[6];
        int i = 0;
        foreach (VisualItem item in mEquipped)
        {
            if (item != null)
            {
                items[i] = item.item.id;
            }
            else
            {
                items[i] = string.Empty;
            }
            i++;
        }

        return items;
    }

    public void ReportEquipAnalytics(EquipmentClass itemClass, VisualItem visualItem)
    {
        if (visualItem != null)
        {
            Analytics.SendDesignEvent(Analytics.EventArea.GP,
                "BOXER_EQUIP",
                "Equip",
                mCurrent.Weight,
                Equipments.EquipmentClassToCategory(itemClass),
                visualItem.item.id);
        }
        else
        {
            // An emptied slot is reported under the default equipment name for the character's
            // weight and class.
            Analytics.SendDesignEvent(Analytics.EventArea.GP,
                "BOXER_EQUIP",
                "Equip",
                mCurrent.Weight,
                Equipments.EquipmentClassToCategory(itemClass),
                Equipments.DefaultEquipmentName(mCurrent.Weight, itemClass));
        }
    }

    public void ReportFinalAnalytics()
    {
        string weightClass = mCurrent.Weight;

        for (var itemClass = EquipmentClass.FIRST;
            itemClass < EquipmentClass.MAX;
            itemClass += 1)
        {
            // Only slots whose final item differs from the snapshot produce an EquipFinal event.
            if (mOriginal[itemClass] != mEquipped[itemClass])
            {
                Analytics.SendDesignEvent(Analytics.EventArea.GP,
                    "BOXER_EQUIP",
                    "EquipFinal",
                    weightClass,
                    Equipments.EquipmentClassToCategory(itemClass),
                    mEquipped[itemClass] != null ?
                        mEquipped[itemClass].item.id :
                        Equipments.DefaultEquipmentName(weightClass, itemClass));
            }
        }
    }
}
