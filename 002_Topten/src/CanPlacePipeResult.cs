/// <summary>
/// Result of a pipe placement check: whether allowed, plus an error message.
/// </summary>
public struct CanPlacePipeResult
{
    public bool canPlace;
    public string errorMessage;
}
