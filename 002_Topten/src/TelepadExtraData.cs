/// <summary>
/// Per-prop extra data that holds a single integer group.
/// </summary>
public struct TelepadExtraData
{
    public int group;
}
