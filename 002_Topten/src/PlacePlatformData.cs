/// <summary>
/// Payload for a platform spanning from start to end; it converts implicitly to a PlacePlatform
/// InputAction.
/// </summary>
public struct PlacePlatformData
{
    public PlatformPointNetworkIdentifier start;
    public PlatformPointNetworkIdentifier end;

    public static implicit operator InputAction(PlacePlatformData data)
    {
        return new InputAction { type = InputActionType.PlacePlatform, u = { placePlatform = data } };
    }
}
