/*
 * A door behaviour bound to the DoorGarageItem prototype, using all the shared door logic.
 */
using Unity.VisualScripting;
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class DoorGarageItemBehaviour : DoorBehaviour {
	public DoorGarageItemBehaviour() : base(PropPrototypeId.DoorGarageItem) {
	}
}
