/// <summary>
/// Decorative rock stairs prop. Remove mode is the only thing that acts on it.
/// </summary>
public class RockStairsBehaviour : PropBehaviour
{
    public RockStairsBehaviour() : base(PropPrototypeId.PROP_ROCK_STAIRS)
    {
    }
}
