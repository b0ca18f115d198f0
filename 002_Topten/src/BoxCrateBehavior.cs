/*
 * An openable behaviour bound to the BoxCrate prototype, with nothing added.
 */
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class BoxCrateBehavior : OpenableBehavior {
	public BoxCrateBehavior() : base(PropPrototypeId.BoxCrate) {
	}
}
