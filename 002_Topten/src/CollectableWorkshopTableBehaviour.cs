/*
 * A multi-part collectable bound to the CollectableWorkshopTable prototype, adding no behaviour.
 */
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableWorkshopTableBehaviour : MultiPartCollectable {
	public CollectableWorkshopTableBehaviour() : base(PropPrototypeId.CollectableWorkshopTable) {
	}
}
