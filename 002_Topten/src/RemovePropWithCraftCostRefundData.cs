/// <summary>
/// Input action payload that names a prop by prototype and position and converts into a
/// RemovePropWithCraftCostRefund InputAction.
/// </summary>
public struct RemovePropWithCraftCostRefundData
{
    public PropNetworkIdentifier prop;

    public static implicit operator InputAction(RemovePropWithCraftCostRefundData data)
    {
        return new InputAction { type = InputActionType.RemovePropWithCraftCostRefund, u = { removePropWithCraftCostRefund = data } };
    }
}
