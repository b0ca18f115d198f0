/*
 * A multi-part collectable bound to the CollectableObtainiumTank prototype, adding no behaviour.
 */
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableObtainiumTankBehavior : MultiPartCollectable {
	public CollectableObtainiumTankBehavior() : base(PropPrototypeId.CollectableObtainiumTank) {
	}
}
