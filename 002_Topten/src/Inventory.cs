/// <summary>
/// Item counts and which items the player has ever had, indexed by InventoryItemPrototypeId.
/// None is never marked seen, because it has no prototype to show.
/// </summary>
public unsafe struct Inventory
{
    public const int MAX_ITEMS = 32;

    public fixed int counts[MAX_ITEMS];
    public uint seenBits;

    public int getCount(InventoryItemPrototypeId id)
    {
        return counts[(int)id];
    }

    public void setCount(InventoryItemPrototypeId id, int count)
    {
        counts[(int)id] = count;
    }

    /// <summary>
    /// Gaining an item marks it seen.
    /// </summary>
    public void adjustCount(InventoryItemPrototypeId id, int delta)
    {
        counts[(int)id] += delta;
        if (delta > 0) setSeen(id, true);
    }

    public bool getSeen(InventoryItemPrototypeId id)
    {
        return (seenBits & (1u << (int)id)) != 0;
    }

    public void setSeen(InventoryItemPrototypeId id, bool value)
    {
        if (id == InventoryItemPrototypeId.None) return;
        if (value) seenBits |= 1u << (int)id;
        else seenBits &= ~(1u << (int)id);
    }
}
