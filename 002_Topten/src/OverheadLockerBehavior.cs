/// <summary>
/// A refreshable loot container bound to the OverheadLocker prototype; everything else is
/// inherited.
/// </summary>
public class OverheadLockerBehavior : RefreshableLootBehavior
{
    public OverheadLockerBehavior() : base(PropPrototypeId.OverheadLocker)
    {
    }
}
