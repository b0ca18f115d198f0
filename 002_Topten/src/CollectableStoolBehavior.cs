/*
 * A stool collectable that needs a one-second hold and shows the hold-to-deconstruct crosshair.
 */
using DG.Tweening;

using Unity.VisualScripting;
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableStoolBehavior : DeconstructableSingleItemBehavior {
	public CollectableStoolBehavior() : base(PropPrototypeId.CollectableStool) { }
	/// <summary>
	/// StartVisuals reads this value, so the progress tween also lasts one second.
	/// </summary>
	public override float interactionTime() {
		return 1f;
	}

	public override CrosshairStyle GetCrosshairStyle() {
		return CrosshairStyle.DeconstructHold;
	}
}
