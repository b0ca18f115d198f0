/// <summary>
/// Door behaviour for the DoorTriplePanel prototype; all logic comes from DoorBehaviour.
/// </summary>
public class DoorTriplePanelBehaviour : DoorBehaviour
{
    public DoorTriplePanelBehaviour() : base(PropPrototypeId.DoorTriplePanel)
    {

    }
}
