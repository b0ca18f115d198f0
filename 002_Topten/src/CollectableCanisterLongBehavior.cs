/*
 * A deconstructable single-item collectable for the CollectableCanisterLong prototype, with the
 * inherited removal time and particle visuals.
 */
using DG.Tweening;

using Unity.VisualScripting;
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableCanisterLongBehavior : DeconstructableSingleItemBehavior {
	public CollectableCanisterLongBehavior() : base(PropPrototypeId.CollectableCanisterLong) {
	}
}
