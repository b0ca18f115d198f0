/// <summary>
/// Names a prop and one of its slot indices, and converts into a SlotCrafterSlotInteraction
/// InputAction.
/// </summary>
public struct SlotCrafterSlotInteractionData
{
    public PropNetworkIdentifier prop;
    public int slotIndex;

    public static implicit operator InputAction(SlotCrafterSlotInteractionData data)
    {
        return new InputAction { type = InputActionType.SlotCrafterSlotInteraction, u = { slotCrafterSlotInteraction = data } };
    }
}
