/// <summary>
/// Names a prop only, with no slot index, and converts into a SlotCrafterSuperSlotInteraction
/// InputAction.
/// </summary>
public struct SlotCrafterSuperSlotInteractionData
{
    public PropNetworkIdentifier prop;

    public static implicit operator InputAction(SlotCrafterSuperSlotInteractionData data)
    {
        return new InputAction { type = InputActionType.SlotCrafterSuperSlotInteraction, u = { slotCrafterSuperSlotInteraction = data } };
    }
}
