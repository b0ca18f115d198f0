/*
 * A collectable item bound to the CollectableGreenSlate prototype, using the inherited interaction
 * rules.
 */
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableGreenSlateBehavior : CollectableItemBehavior {
	public CollectableGreenSlateBehavior() : base(PropPrototypeId.CollectableGreenSlate) { }
}
