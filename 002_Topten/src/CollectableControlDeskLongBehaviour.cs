/*
 * A multi-part collectable bound to the CollectableControlDeskLong prototype, adding no behaviour.
 */
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableControlDeskLongBehaviour : MultiPartCollectable {
	public CollectableControlDeskLongBehaviour() : base(PropPrototypeId.CollectableControlDeskLong) {
	}
}
