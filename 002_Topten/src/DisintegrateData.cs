/// <summary>
/// Names a prop to disintegrate; converts implicitly into a Disintegrate InputAction.
/// </summary>
public struct DisintegrateData
{
    public PropNetworkIdentifier prop;

    public static implicit operator InputAction(DisintegrateData data)
    {
        return new InputAction { type = InputActionType.Disintegrate, u = { disintegrate = data } };
    }
}
