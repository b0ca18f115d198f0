/*
 * A refreshable-loot behaviour bound to the CanisterRack prototype, with nothing added.
 */
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CanisterRackBehavior : RefreshableLootBehavior {
	public CanisterRackBehavior() : base(PropPrototypeId.CanisterRack) {
	}
}
