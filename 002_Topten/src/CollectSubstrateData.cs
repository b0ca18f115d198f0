/// <summary>
/// Empty payload; converts implicitly into a CollectSubstrate InputAction, which needs no further
/// data.
/// </summary>
public struct CollectSubstrateData
{
    public static implicit operator InputAction(CollectSubstrateData data)
    {
        return new InputAction { type = InputActionType.CollectSubstrate, u = { collectSubstrate = data } };
    }
}
