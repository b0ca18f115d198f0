/// <summary>
/// Names a prop to delete; converts implicitly into a DeleteProp InputAction.
/// </summary>
public struct DeletePropData
{
    public PropNetworkIdentifier prop;

    public static implicit operator InputAction(DeletePropData data)
    {
        return new InputAction { type = InputActionType.DeleteProp, u = { deleteProp = data } };
    }
}
