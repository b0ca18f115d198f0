/*
 * A deconstructable single-item collectable for the CollectableChairBacked prototype, using all
 * the inherited timing and visuals.
 */
using DG.Tweening;

using Unity.VisualScripting;
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableChairBackedBehavior : DeconstructableSingleItemBehavior {
	public CollectableChairBackedBehavior() : base(PropPrototypeId.CollectableChairBacked) {
	}
}
