/*
 * A deconstructable single-item collectable for the CollectableCart prototype, using all the
 * inherited timing and visuals.
 */
using DG.Tweening;

using Unity.VisualScripting;
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableCartBehavior : DeconstructableSingleItemBehavior {
	public CollectableCartBehavior() : base(PropPrototypeId.CollectableCart) {
	}
}
