/// <summary>
/// Plain prop behaviour for the HabPanel6 prototype, adding nothing to PropBehaviour.
/// </summary>
public class HabPanel6Behaviour : PropBehaviour
{
    public HabPanel6Behaviour() : base(PropPrototypeId.HabPanel6)
    {
        
    }
}
