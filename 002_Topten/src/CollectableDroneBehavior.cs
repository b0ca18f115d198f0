/*
 * A multi-part collectable bound to the CollectableDrone prototype, with nothing added.
 */
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableDroneBehavior : MultiPartCollectable {
	public CollectableDroneBehavior() : base(PropPrototypeId.CollectableDrone) {
	}
}
