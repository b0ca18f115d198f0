/// <summary>
/// Prop behaviour for the DoubleSlideLocker prototype, adding nothing to PropBehaviour.
/// </summary>
public class DoubleSlideLockerBehaviour : PropBehaviour
{
    public DoubleSlideLockerBehaviour() : base(PropPrototypeId.DoubleSlideLocker)
    {
        
    }
}
