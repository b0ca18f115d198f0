/// <summary>
/// Refreshable loot behaviour for the LootablePanel prototype; all logic comes from
/// RefreshableLootBehavior.
/// </summary>
public class LootablePanelBehavior : RefreshableLootBehavior
{
    public LootablePanelBehavior() : base(PropPrototypeId.LootablePanel)
    {

    }
}
