/// <summary>
/// Names a collectable prop; converts implicitly into a CollectCollectable InputAction.
/// </summary>
public struct CollectCollectableData
{
    public PropNetworkIdentifier prop;

    public static implicit operator InputAction(CollectCollectableData data)
    {
        return new InputAction { type = InputActionType.CollectCollectable, u = { collectCollectable = data } };
    }
}
