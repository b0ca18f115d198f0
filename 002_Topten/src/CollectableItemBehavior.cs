/*
 * Interaction logic for props the player picks up. The prompt names the item the prop gives, and
 * taking it is allowed only when the prop's required research is unlocked. Interact does not
 * change the world directly; it queues a collect action with the input action manager. The visual
 * hooks here are empty and the interaction time is zero, so subclasses add hold-to-take effects by
 * overriding them.
 */
using System.Collections.Generic;
using UnityEngine.Serialization;
using UnityEngine;
using static Utils;
using UnityEngine.UIElements;

public class CollectableItemBehavior : PropBehaviour, IInteractable {
	/// <summary>
	/// FormerlySerializedAs keeps values saved under the old field names. The methods below read
	/// the item and research from the prop's collectable data, not from these fields.
	/// </summary>
	[FormerlySerializedAs("givenItem")] public InventoryItemPrototypeId editorOnly_givenItem = InventoryItemPrototypeId.GreenSlate;
	[FormerlySerializedAs("amount")] public int editorOnly_amount = 1;
	public ResearchId editorOnly_requiredResearch = ResearchId.Base;
	

	public CollectableItemBehavior(PropPrototypeId propPrototypeId) : base(propPrototypeId) { }

	public virtual float interactionTime() {
		return 0.0f;
	}

	public virtual unsafe void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage) {
		text = "Take " + InventoryItemPrototypes.instance[propHandle.p->data.collectable.givenItem].name;
		string errMsg = ErrorMessage();
		actionEnabled = errMsg == "";
		errorMessage = errMsg;
	}

	/// <summary>
	/// An empty string means no error; GetPrimaryVerb and IsInteractable both test for it.
	/// </summary>
	public unsafe string ErrorMessage() {
		return PiperMain.p.game.world.data.researchData.getUnlocked(propHandle.p->data.collectable.requiredId)
			? ""
			: $"Requires research {propHandle.p->data.collectable.requiredId}";
		
	}

	public unsafe void Interact(InteractionMode interactionMode) {
		// The research check is repeated here, so a call that skips IsInteractable still queues
		// nothing when research is locked.
		if (!PiperMain.p.game.world.data.researchData.getUnlocked(propHandle.p->data.collectable.requiredId)) return;
		PiperMain.p.game.inputActionManager.add(new CollectCollectableData {prop = new PropNetworkIdentifier(this)});
	}

	public bool IsInteractable(InteractionMode interactionMode) {
		return ErrorMessage() == "";
	}

	public GameObject GetGameObject() {
		return gameObject;
	}

	/// <summary>
	/// Only an item tooltip is built, and updateTooltips leaves it unchanged.
	/// </summary>
	public override unsafe List<VisualElement> createTooltips() {
		var tooltips = new List<VisualElement>();
		tooltips.Add(ItemTooltip.Create(propHandle.p->data.collectable.givenItem));
		return tooltips;
	}

	public override void updateTooltips() {
	}

	public virtual void StartVisuals() {
	}

	public virtual void EndVisuals() {
	}

	public virtual void UpdateVisuals() {
	}

	public virtual void ResetVisuals() {
	}

	public virtual bool IsBeingInteractedWith() {
		return false;
	}

	public virtual CrosshairStyle GetCrosshairStyle() {
		return CrosshairStyle.Collecting;
	}
}
