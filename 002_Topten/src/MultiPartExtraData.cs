/// <summary>
/// Records which parts have been collected as bits of one int, indexed by part number.
/// </summary>
public struct MultiPartExtraData
{
    public int collectedBits;

    public bool getCollected(int index)
    {
        return Bit.get(collectedBits, index);
    }

    public void setCollected(int index, bool value)
    {
        Bit.set(ref collectedBits, index, value);
    }
}
