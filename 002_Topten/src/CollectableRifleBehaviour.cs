/*
 * A multi-part collectable bound to the CollectableRifle prototype, with nothing added.
 */
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableRifleBehaviour : MultiPartCollectable {
	public CollectableRifleBehaviour() : base(PropPrototypeId.CollectableRifle) {
	}
}
