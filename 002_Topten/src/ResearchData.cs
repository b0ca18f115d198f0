/// <summary>
/// One bit per ResearchId; the default has nothing unlocked.
/// </summary>
public struct ResearchData
{
    public ulong unlockedBits;

    public bool getUnlocked(ResearchId id)
    {
        return (unlockedBits & (1ul << (int)id)) != 0;
    }

    public void setUnlocked(ResearchId id, bool value)
    {
        if (value) unlockedBits |= 1ul << (int)id;
        else unlockedBits &= ~(1ul << (int)id);
    }
}
