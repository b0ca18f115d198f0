/*
 * A deconstructable single-item collectable for the CollectableKeyboard prototype, using all the
 * inherited timing and visuals.
 */
using DG.Tweening;

using Unity.VisualScripting;
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableKeyboardBehavior : DeconstructableSingleItemBehavior {
	public CollectableKeyboardBehavior() : base(PropPrototypeId.CollectableKeyboard) {
	}
}
