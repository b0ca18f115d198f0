/*
 * A deconstructable single-item collectable for the CollectableChairControl prototype, using the
 * inherited removal time and particle visuals.
 */
using DG.Tweening;

using Unity.VisualScripting;
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableChairControlBehavior : DeconstructableSingleItemBehavior {
	public CollectableChairControlBehavior() : base(PropPrototypeId.CollectableChairControl) {
	}
}
