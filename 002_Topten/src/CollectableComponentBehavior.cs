/*
 * A collectable item bound to the CollectableComponent prototype, using the inherited interaction
 * rules.
 */
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableComponentBehavior : CollectableItemBehavior {
	public CollectableComponentBehavior() : base(PropPrototypeId.CollectableComponent) { }
}
