/*
 * A struct collectable that keeps the default removal time but shows the hold-to-deconstruct
 * crosshair instead of the collecting one.
 */
using DG.Tweening;

using Unity.VisualScripting;
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableStructBehavior : DeconstructableSingleItemBehavior {
	public CollectableStructBehavior() : base(PropPrototypeId.CollectableStruct) { }

	public override CrosshairStyle GetCrosshairStyle() {
		return CrosshairStyle.DeconstructHold;
	}
}
