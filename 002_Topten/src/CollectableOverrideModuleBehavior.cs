/*
 * A collectable item bound to the CollectableOverrideModule prototype, using the inherited
 * interaction rules.
 */
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableOverrideModuleBehavior : CollectableItemBehavior {
	public CollectableOverrideModuleBehavior() : base(PropPrototypeId.CollectableOverrideModule) { }
}
