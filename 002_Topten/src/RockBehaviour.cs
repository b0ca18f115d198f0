/// <summary>
/// Decorative rock prop. Remove mode is the only thing that acts on it.
/// </summary>
public class RockBehaviour : PropBehaviour
{
    public RockBehaviour() : base(PropPrototypeId.PROP_ROCK)
    {
    }
}
