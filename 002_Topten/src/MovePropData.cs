/// <summary>
/// Payload moving an existing prop to a new position and Euler rotation; it converts implicitly to
/// a MoveProp InputAction.
/// </summary>
public struct MovePropData
{
    public PropNetworkIdentifier prop;
    public Vec3f position;
    public Vec3f eulerRotation;

    public static implicit operator InputAction(MovePropData data)
    {
        return new InputAction { type = InputActionType.MoveProp, u = { moveProp = data } };
    }
}
