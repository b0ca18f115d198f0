/// <summary>
/// Names a prop and the recipe to switch it to, and converts into a SlotCrafterChangeRecipe
/// InputAction.
/// </summary>
public struct SlotCrafterChangeRecipeData
{
    public PropNetworkIdentifier prop;
    public InventoryItemPrototypeId recipe;

    public static implicit operator InputAction(SlotCrafterChangeRecipeData data)
    {
        return new InputAction { type = InputActionType.SlotCrafterChangeRecipe, u = { slotCrafterChangeRecipe = data } };
    }
}
