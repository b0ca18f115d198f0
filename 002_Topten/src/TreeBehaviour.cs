/// <summary>
/// Decorative tree prop. Remove mode is the only thing that acts on it.
/// </summary>
public class TreeBehaviour : PropBehaviour
{
    public TreeBehaviour() : base(PropPrototypeId.PROP_TREE)
    {
    }
}
