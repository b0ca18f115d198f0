/// <summary>
/// Plain data for one collectable part: name, item obtained with amount, item needed, required
/// research.
/// </summary>
public class CollectablePartData {
	public string name;
	public InventoryItemPrototypeId obtainedItem = InventoryItemPrototypeId.None;
	public int obtainedAmount = 0;
	public InventoryItemPrototypeId neededItem = InventoryItemPrototypeId.None;
	public ResearchId requiredResearchId = ResearchId.Base;
}
