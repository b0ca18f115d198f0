/// <summary>
/// Payload for placing a new prop of a given prototype at a position and Euler rotation; it
/// converts to PlaceProp.
/// </summary>
public struct PlacePropData
{
    public PropPrototypeId propPrototypeId;
    public Vec3f position;
    public Vec3f eulerRotation;

    public static implicit operator InputAction(PlacePropData data)
    {
        return new InputAction { type = InputActionType.PlaceProp, u = { placeProp = data } };
    }
}
