/// <summary>
/// Payload naming the maker prop to insert into; it converts implicitly to an InputAction tagged
/// InsertMakerInput.
/// </summary>
public struct InsertMakerInputData
{
    public PropNetworkIdentifier prop;

    public static implicit operator InputAction(InsertMakerInputData data)
    {
        return new InputAction { type = InputActionType.InsertMakerInput, u = { insertMakerInput = data } };
    }
}
