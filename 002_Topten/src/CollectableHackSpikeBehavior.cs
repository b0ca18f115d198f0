/*
 * A collectable item bound to the CollectableHackSpike prototype, with the inherited rules.
 */
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableHackSpikeBehavior : CollectableItemBehavior {
	public CollectableHackSpikeBehavior() : base(PropPrototypeId.CollectableHackSpike) { }
}
