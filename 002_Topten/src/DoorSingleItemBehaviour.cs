/// <summary>
/// Door behaviour for the DoorSingleItem prototype; all logic comes from DoorBehaviour.
/// </summary>
public class DoorSingleItemBehaviour : DoorBehaviour
{
    public DoorSingleItemBehaviour() : base(PropPrototypeId.DoorSingleItem)
    {

    }
}
