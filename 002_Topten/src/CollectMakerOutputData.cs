/// <summary>
/// Names a maker prop; converts implicitly into a CollectMakerOutput InputAction, which collects
/// its items.
/// </summary>
public struct CollectMakerOutputData
{
    public PropNetworkIdentifier prop;

    public static implicit operator InputAction(CollectMakerOutputData data)
    {
        return new InputAction { type = InputActionType.CollectMakerOutput, u = { collectMakerOutput = data } };
    }
}
