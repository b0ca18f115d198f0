/// <summary>
/// Decorative pot prop. Remove mode is the only thing that acts on it.
/// </summary>
public class PotBehaviour : PropBehaviour
{
    public PotBehaviour() : base(PropPrototypeId.PROP_POT)
    {
    }
}
