/*
 * A deconstructable single-item collectable for the CollectableCanisterShort prototype, with the
 * inherited removal time and particle visuals.
 */
using DG.Tweening;

using Unity.VisualScripting;
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableCanisterShortBehavior : DeconstructableSingleItemBehavior {
	public CollectableCanisterShortBehavior() : base(PropPrototypeId.CollectableCanisterShort) {
	}
}
