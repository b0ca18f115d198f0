/// <summary>
/// Door prop data; opening needs accessLevel unlocked and uses up one requiredItem.
/// </summary>
public struct DoorExtraData
{
    public int sectorIndex;
    public InventoryItemPrototypeId requiredItem;
    public ResearchId accessLevel;
    public bool doorOpen;
}
