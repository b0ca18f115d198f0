/// <summary>
/// Decorative chair prop. Remove mode is the only thing that acts on it.
/// </summary>
public class ChairBehaviour : PropBehaviour
{
    public ChairBehaviour() : base(PropPrototypeId.PROP_CHAIR)
    {
    }
}
