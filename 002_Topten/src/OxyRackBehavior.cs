/// <summary>
/// A refreshable loot container bound to the OxyRack prototype; everything else is inherited.
/// </summary>
public class OxyRackBehavior : RefreshableLootBehavior
{
    public OxyRackBehavior() : base(PropPrototypeId.OxyRack)
    {
    }
}
