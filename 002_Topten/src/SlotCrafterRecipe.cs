/// <summary>
/// Serializable recipe: input item and amount to output item and amount, craft time, fluid, slots.
/// </summary>
[System.Serializable]
public class SlotCrafterRecipe {
	public InventoryItemPrototypeId outputId;
	public int outputAmount;
	public InventoryItemPrototypeId inputId;
	public int inputAmount;
	public int craftTime;
	public FluidPrototypeId requiredFluid;
	public int slotsAvailable;
}
