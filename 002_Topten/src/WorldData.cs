/// <summary>
/// The world's own state beside its allocators; saved as raw bytes at the start of a save.
/// </summary>
public struct WorldData
{
    public bool dirty;
    public ulong currentTick;
    public ulong humansWasted;
    public ResearchData researchData;
    public GoalData goalData;
    public Inventory inventory;
    public PlayerDataList players;
}
