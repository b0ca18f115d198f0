/// <summary>
/// Openable behaviour for the Locker prototype; all logic comes from OpenableBehavior.
/// </summary>
public class LockerBehavior : OpenableBehavior
{
    public LockerBehavior() : base(PropPrototypeId.Locker)
    {

    }
}
