/*
 * A collectable item bound to the CollectablePowerCell prototype, with the inherited rules.
 */
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectablePowerCellBehavior : CollectableItemBehavior {
	public CollectablePowerCellBehavior() : base(PropPrototypeId.CollectablePowerCell) { }
}
