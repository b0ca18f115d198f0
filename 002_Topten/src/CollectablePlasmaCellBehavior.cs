/*
 * A collectable item bound to the CollectablePlasmaCell prototype, using the inherited interaction
 * rules.
 */
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectablePlasmaCellBehavior : CollectableItemBehavior {
	public CollectablePlasmaCellBehavior() : base(PropPrototypeId.CollectablePlasmaCell) { }
}
