/*
 * A multi-part collectable bound to the CollectableControlDeskSingle prototype, adding no
 * behaviour.
 */
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableControlDeskSingleBehaviour : MultiPartCollectable {
	public CollectableControlDeskSingleBehaviour() : base(PropPrototypeId.CollectableControlDeskSingle) {
	}
}
