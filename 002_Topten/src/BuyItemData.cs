/// <summary>
/// Payload naming the item to buy; converts implicitly into a BuyItem InputAction.
/// </summary>
public struct BuyItemData
{
    public InventoryItemPrototypeId itemToBuy;

    public static implicit operator InputAction(BuyItemData data)
    {
        return new InputAction { type = InputActionType.BuyItem, u = { buyItem = data } };
    }
}
