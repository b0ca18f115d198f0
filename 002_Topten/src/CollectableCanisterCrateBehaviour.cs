/*
 * A multi-part collectable bound to the CollectableCanisterCrate prototype, adding no behaviour.
 */
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableCanisterCrateBehaviour : MultiPartCollectable {
	public CollectableCanisterCrateBehaviour() : base(PropPrototypeId.CollectableCanisterCrate) {
	}
}
