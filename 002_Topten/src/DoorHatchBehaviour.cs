/*
 * A door behaviour bound to the DoorHatch prototype, with the shared logic.
 */
using Unity.VisualScripting;
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class DoorHatchBehaviour : DoorBehaviour {
	public DoorHatchBehaviour() : base(PropPrototypeId.DoorHatch) {
	}
}
