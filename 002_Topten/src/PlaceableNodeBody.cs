using UnityEngine;


//combines both a piping PipeBody and a static PiperAirBuildings-System PropPlaceable.
public class PlaceableNodeBody : PlaceableObject {
}
