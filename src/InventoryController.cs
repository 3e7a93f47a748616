/// <summary>
/// Wraps a shop product as an inventory entry with a count and the weight category copied from its
/// details. VisualItem extends it with an item level of 0 to 5 and per-stat boosts read from each
/// action's upgrade values at that level. SetLevel and UpgradeItem recompute the boosts whenever
/// the level changes.
/// </summary>
public class InventoryItem
{
    public ShopProductProxy proxy;
    public int count;
    public string weight;

    public InventoryItem(ShopProductProxy product, int itemCount=1)
    {
        count = itemCount;
        proxy = product;
        weight = product.Details.weight_category;
    }

    public ShopItem item { get { return proxy.Details; } }
    public string category { get { return proxy.Category; } }
}

public class VisualItem : InventoryItem
{
    private int currentLevel;
    private bool canUpdgrade;
    /// <summary>
    /// One slot per character stat. FillBoosts writes only the slots whose stat an action sets, and
    /// other slots keep their previous values.
    /// </summary>
    private int[] boosts = new int[CharacterAttributes.numStats];

    public VisualItem(ShopProductProxy product, int level=0, bool hasUpgrade=true) : base(product, 1)
    {
        currentLevel = level;
        canUpdgrade = hasUpgrade;
        FillBoosts();
    }

    public bool updgradable { get { return canUpdgrade; } }

    public void SetLevel(int level)
    {
        if (currentLevel <= 5)
        {
            currentLevel = level;
            FillBoosts();
        }
    }

    public void UpgradeItem()
    {
        // Upgrades stop at 5: from level 4 the item moves to 5, and at 5 nothing changes.
        if (currentLevel < 5)
        {
            SetLevel(currentLevel + 1);
        }
    }

    private void FillBoosts()
    {
        foreach (ItemAction action in item.actions)
        {
            for (int st = 0; st < CharacterAttributes.numStats; st++)
            {
                if (action.descriptor.IsStatSet(st))
                {
                    // Each action's upgrade values need an entry at the current level, so level 2
                    // reads index 2. A later action overwrites an earlier one for the same stat.
                    boosts[st] = action.updgradeValues[currentLevel];
                }
            }
        }
    }

    public int[] statsBoost { get { return boosts; } }
    public int itemLevel { get { return currentLevel; } }
    public int nextLevel { get { return currentLevel + 1; } }
    public bool canUpgrade { get { return item.actions.Count > 0 && currentLevel < 5; } }
}
