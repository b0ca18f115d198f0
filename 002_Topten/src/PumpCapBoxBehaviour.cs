/// <summary>
/// Deconstructable single-item container for the pump cap box prop.
/// </summary>
public class PumpCapBoxBehaviour : DeconstructableSingleItemBehavior
{
    public PumpCapBoxBehaviour() : base(PropPrototypeId.PumpCapBox)
    {
    }
}
