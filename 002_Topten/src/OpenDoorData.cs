/// <summary>
/// Payload naming the door prop to open; it converts implicitly to an OpenDoor InputAction.
/// </summary>
public struct OpenDoorData
{
    public PropNetworkIdentifier prop;

    public static implicit operator InputAction(OpenDoorData data)
    {
        return new InputAction { type = InputActionType.OpenDoor, u = { openDoor = data } };
    }
}
