/// <summary>
/// Plain prop behaviour for the LifeSupport prototype, adding nothing to PropBehaviour.
/// </summary>
public class LifeSupportBehaviour : PropBehaviour
{
    public LifeSupportBehaviour() : base(PropPrototypeId.LifeSupport)
    {
        
    }
}
