/// <summary>
/// One PlayerData per player slot; an empty slot has the Empty id.
/// </summary>
public unsafe struct PlayerDataList
{
    /// <summary>
    /// Each slot is taken as 104 bytes and read as PlayerData*, so sizeof(PlayerData) must be 104
    /// for get and set to stay inside the buffer.
    /// </summary>
    private fixed byte slots[Constants.MAX_PLAYER_COUNT * 104];

    public PlayerData get(int index)
    {
        SUtil.ReleaseAssert(index >= 0 && index < Constants.MAX_PLAYER_COUNT);
        fixed (byte* s = slots)
            return ((PlayerData*)s)[index];
    }

    public void set(int index, PlayerData playerData)
    {
        SUtil.ReleaseAssert(index >= 0 && index < Constants.MAX_PLAYER_COUNT);
        fixed (byte* s = slots)
            ((PlayerData*)s)[index] = playerData;
    }

    /// <summary>
    /// Linear scan that returns the first matching slot, or -1. Searching for the Empty id
    /// therefore yields the first free slot.
    /// </summary>
    public int indexOf(NetUid id)
    {
        for (int i = 0; i < Constants.MAX_PLAYER_COUNT; i++)
        {
            if (get(i).id == id) return i;
        }
        return -1;
    }
}
