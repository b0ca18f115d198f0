/*
 * A multi-part collectable bound to the CollectableSlideRack prototype, with nothing added.
 */
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableSlideRackBehaviour : MultiPartCollectable {
	public CollectableSlideRackBehaviour() : base(PropPrototypeId.CollectableSlideRack) {
	}
}
