/// <summary>
/// Who allocates (player index, -1 while unknown) and the next per-player id of each kind.
/// </summary>
public struct AllocatorContextData
{
    public int playerIndex;
    public uint nextPropId;
    public uint nextNodeId;
    public uint nextConnectionPointId;
}
