/// <summary>
/// Names a connection point by its network identifier; converts implicitly into a DisconnectPipe
/// InputAction.
/// </summary>
public struct DisconnectPipeData
{
    public ConnectionPointNetworkIdentifier point;

    public static implicit operator InputAction(DisconnectPipeData data)
    {
        return new InputAction { type = InputActionType.DisconnectPipe, u = { disconnectPipe = data } };
    }
}
