/// <summary>
/// Holds one BasicPlayerData per player in a fixed byte buffer sized at 40 bytes per player and
/// read through a pointer cast. Both get and set reject any index outside 0..MAX_PLAYER_COUNT-1
/// with a release assert.
/// </summary>
public unsafe struct BasicPlayerDataList
{
    private fixed byte slots[Constants.MAX_PLAYER_COUNT * 40];

    public BasicPlayerData get(int index)
    {
        SUtil.ReleaseAssert(index >= 0 && index < Constants.MAX_PLAYER_COUNT);
        fixed (byte* s = slots)
            return ((BasicPlayerData*)s)[index];
    }

    public void set(int index, BasicPlayerData playerData)
    {
        SUtil.ReleaseAssert(index >= 0 && index < Constants.MAX_PLAYER_COUNT);
        fixed (byte* s = slots)
            ((BasicPlayerData*)s)[index] = playerData;
    }
}
