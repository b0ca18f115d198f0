/// <summary>
/// Names a prop and one of its parts; converts implicitly into a CollectPart InputAction.
/// </summary>
public struct CollectPartData
{
    public PropNetworkIdentifier prop;
    public int partIndex;

    public static implicit operator InputAction(CollectPartData data)
    {
        return new InputAction { type = InputActionType.CollectPart, u = { collectPart = data } };
    }
}
