/*
 * A multi-part collectable bound to the CollectableCarbine prototype, with nothing added.
 */
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableCarbineBehaviour : MultiPartCollectable {
	public CollectableCarbineBehaviour() : base(PropPrototypeId.CollectableCarbine) {
	}
}
