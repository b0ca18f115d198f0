/// <summary>
/// Collectable prop data; apply collects the prop only once requiredId is unlocked.
/// </summary>
public struct CollectableExtraData
{
    public InventoryItemPrototypeId givenItem;
    public int amount;
    public ResearchId requiredId;
}
