/*
 * One prefab serves many items. The first child is a fallback model, and on the first Update after
 * a reset, the child named after the given item replaces it.
 */
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CollectableGenericItemBehavior : CollectableItemBehavior {
	/// <summary>
	/// Each reset clears this flag, so the model lookup runs again for a reused object.
	/// </summary>
	public bool visSet = false;

	public CollectableGenericItemBehavior() : base(PropPrototypeId.CollectableGeneric) { }

	public override void resetVisualisation(bool isNewlyPlacedByPlayer) {
		base.resetVisualisation(isNewlyPlacedByPlayer);
		visSet = false;
		for (int i = 0; i < transform.childCount; i++)
			transform.GetChild(i).gameObject.SetActive(i == 0);
	}

	public override unsafe void Update() {
		base.Update();
		// Runs once per spawn; after the first Update the model never changes even if the item does.
		if (visSet) return;
		Prop* prop = propHandle.p;
		var item = prop->data.collectable.givenItem;
		for (int i = 0; i < transform.childCount; i++) {
			string childName = transform.GetChild(i).gameObject.name;
			// The match uses the item's enum name; with no matching child, the fallback stays
			// shown.
			if (childName == item.ToString()) {
				transform.GetChild(0).gameObject.SetActive(false);
				transform.GetChild(i).gameObject.SetActive(true);
				break;
			}
		}
		visSet = true;
	}
}
