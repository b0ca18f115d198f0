/*
 * A door behaviour bound to the DoorSingleGlass prototype, using all the shared door logic.
 */
using Unity.VisualScripting;
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class DoorSingleGlassBehaviour : DoorBehaviour {
	public DoorSingleGlassBehaviour() : base(PropPrototypeId.DoorSingleGlass) {
	}
}
