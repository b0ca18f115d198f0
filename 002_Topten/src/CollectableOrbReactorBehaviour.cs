/*
 * A multi-part collectable bound to the CollectableOrbReactor prototype, adding no behaviour.
 */
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableOrbReactorBehaviour : MultiPartCollectable {
	public CollectableOrbReactorBehaviour() : base(PropPrototypeId.CollectableOrbReactor) {
	}
}
