/// <summary>
/// Empty payload whose only use is converting into a RequestFish InputAction.
/// </summary>
public struct RequestFishData
{
    public static implicit operator InputAction(RequestFishData data)
    {
        return new InputAction { type = InputActionType.RequestFish, u = { requestFish = data } };
    }
}
