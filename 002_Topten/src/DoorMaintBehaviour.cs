/*
 * A door behaviour bound to the DoorMaint prototype, with the shared logic.
 */
using Unity.VisualScripting;
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class DoorMaintBehaviour : DoorBehaviour {
	public DoorMaintBehaviour() : base(PropPrototypeId.DoorMaint) {
	}
}
