/// <summary>
/// Junk prop data: the item it gives, the item it needs, and its mesh index.
/// </summary>
public struct JunkExtraData
{
    public InventoryItemPrototypeId givenItem;
    public InventoryItemPrototypeId neededItem;
    public int meshIndex;
}
