/*
 * A deconstructable single-item collectable for the CollectableScreen prototype, with nothing
 * added.
 */
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableScreenBehavior : DeconstructableSingleItemBehavior {
	public CollectableScreenBehavior() : base(PropPrototypeId.CollectableScreen) {
	}
}
