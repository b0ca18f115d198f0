/*
 * A multi-part collectable bound to the CollectableLocker prototype, with nothing added.
 */
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableLockerBehaviour : MultiPartCollectable {
	public CollectableLockerBehaviour() : base(PropPrototypeId.CollectableLocker) {
	}
}
