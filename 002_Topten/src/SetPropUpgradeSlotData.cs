/// <summary>
/// Names a prop and one slot index, and sets or clears that slot's upgraded flag through a
/// SetPropUpgradeSlot InputAction.
/// </summary>
public struct SetPropUpgradeSlotData
{
    public PropNetworkIdentifier prop;
    public int index;
    public bool upgraded;

    public static implicit operator InputAction(SetPropUpgradeSlotData data)
    {
        return new InputAction { type = InputActionType.SetPropUpgradeSlot, u = { setPropUpgradeSlot = data } };
    }
}
