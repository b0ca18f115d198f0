/// <summary>
/// Item maker state: the tick of its next make, plus stored and input counts with their limits.
/// </summary>
public struct ItemMakerExtraData
{
    public ulong nextMakeTick;
    public int maxStored;
    public int storedCount;
    public int connectionCount;
    public int inputCount;
    public int maxInput;
}
