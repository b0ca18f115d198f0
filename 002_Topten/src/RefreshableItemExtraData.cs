/// <summary>
/// Refill racks. A "collected" slot is one that holds an item ready to be taken.
/// </summary>
public struct RefreshableItemExtraData
{
    public ulong nextRefreshTick;
    public ulong lastOpened;
    public int maxAmount;
    public int amountPerPull;
    public InventoryItemPrototypeId givenItem;
    public ResearchId requiredId;
    public uint collectedBits;

    public bool getCollected(int index)
    {
        return Bit.get((int)collectedBits, index);
    }

    public void setCollected(int index, bool value)
    {
        int bits = (int)collectedBits;
        Bit.set(ref bits, index, value);
        collectedBits = (uint)bits;
    }
}
