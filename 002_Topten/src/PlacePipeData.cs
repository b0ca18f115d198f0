/// <summary>
/// Payload for a pipe between two targets, each either an existing point or a new position; it
/// converts to PlacePipe.
/// </summary>
public struct PlacePipeData
{
    public PipeTargetNetworkIdentifier from;
    public PipeTargetNetworkIdentifier to;

    public static implicit operator InputAction(PlacePipeData data)
    {
        return new InputAction { type = InputActionType.PlacePipe, u = { placePipe = data } };
    }
}
