/*
 * Shared logic for doors. The prop's door data holds the open flag, the access research level, an
 * optional required item and a sector index. Resets sync indicators, sector materials and the
 * highlight to that data, and Update keeps the indicators following it each frame. Interact queues
 * an open-door action rather than opening directly. ErrorMessage sets both the prompt's enabled
 * state and the highlight state, while tooltips are built only for closed doors with a research or
 * item requirement.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public abstract class DoorBehaviour : PropBehaviour, IInteractable, IGetHighlighted {
	public BaseIndicator doorAnimIndicator;
	public BaseIndicator doorAccessPossibleIndicator;
	public Material[] sectorMaterials;
	public HologramObject highlight;
	public BaseIndicator upgradedIndicator;


	/// <summary>
	/// These are editor-only setup values; the methods here read the prop's door data instead.
	/// </summary>
	public int _editorOnlySectorIndex = 0;
	public ResearchId _editorOnlyRequiredResearch = ResearchId.Base;
	public InventoryItemPrototypeId _editorOnlyRequiredItem = InventoryItemPrototypeId.HackSpike;
	public bool _editorOnlyDoorStartsOpen = false;
	private DoorTooltip _doorTooltip;
	private ItemTooltip _itemTooltip;

	protected DoorBehaviour(PropPrototypeId propPrototypeId) : base(propPrototypeId) {
	}

	public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer) {
		base.resetVisualisation(isNewlyPlacedByPlayer);
		bool isOpen = propHandle.p->data.door.doorOpen;
		doorAnimIndicator.Init(isOpen);
		doorAnimIndicator.OverrideState(isOpen);
		// The upgraded and access indicators are optional and skipped when unassigned.
		if (upgradedIndicator != null) upgradedIndicator.Init(false);
		if (doorAccessPossibleIndicator != null) {
			doorAccessPossibleIndicator.Init(PiperMain.p.game.world.data.researchData
				.getUnlocked(propHandle.p->data.door.accessLevel));
			doorAccessPossibleIndicator.OverrideState(
				PiperMain.p.game.world.data.researchData.getUnlocked(propHandle.p->data.door.accessLevel));
		}

		// The sector index is checked against the material array; an out-of-range index leaves the
		// child materials unchanged.
		if (sectorMaterials.Length > propHandle.p->data.door.sectorIndex) {
			var changers = GetComponentsInChildren<DoorSectorMaterialChanger>();
			foreach (var changer in changers) {
				changer.SetMaterial(sectorMaterials[propHandle.p->data.door.sectorIndex]);
			}
		}

		if (highlight != null) {
			highlight.SetState(false);
			highlight.HologramVisibility(false);
		}
	}

	public override unsafe void Update() {
		bool isOpen = propHandle.p->data.door.doorOpen;
		doorAnimIndicator.SetState(isOpen);
		if (upgradedIndicator != null)
			upgradedIndicator.SetState(propHandle.p->data.door.requiredItem != default && isOpen);
		if (doorAccessPossibleIndicator != null) {
			doorAccessPossibleIndicator.SetState(
				PiperMain.p.game.world.data.researchData.getUnlocked(propHandle.p->data.door.accessLevel));
		}
	}

	public unsafe void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage) {
		// Doors that need an item read "Hack", others "Open".
		text = propHandle.p->data.door.requiredItem == default ? "Open" : "Hack";
		errorMessage = ErrorMessage();
		actionEnabled = errorMessage == "";
	}

	public unsafe string ErrorMessage() {
		bool levelUnlocked = PiperMain.p.game.world.data.researchData.getUnlocked(propHandle.p->data.door.accessLevel);
		// Research is checked first, so a locked door reports access even when the item is also
		// missing.
		if (!levelUnlocked) {
			return "Insufficient access";
		} else {
			var requiredItem = propHandle.p->data.door.requiredItem;
			string itemName = "";
			if (requiredItem != default) itemName = InventoryItemPrototypes.instance[requiredItem].name;
			// The player only needs a nonzero count, and the message always asks for one.
			if (requiredItem != default && PiperMain.p.game.world.data.inventory.getCount(requiredItem) == 0) {
				return "Requires 1x " + itemName;
			}
		}

		return "";
	}

	public void Interact(InteractionMode interactionMode) {
		PiperMain.p.game.inputActionManager.add(new OpenDoorData {prop = new PropNetworkIdentifier(this)});
		// The HUD is asked to rebuild its tooltips after the open action is queued; createTooltips
		// returns an empty list for open doors.
		UnityEngine.Object.FindAnyObjectByType<GameHud>().MarkTooltipDirty();
	}

	/// <summary>
	/// Only the open flag gates interaction; the research and item checks surface through
	/// ErrorMessage and the prompt's enabled state.
	/// </summary>
	public unsafe bool IsInteractable(InteractionMode interactionMode) {
		return !propHandle.p->data.door.doorOpen;
	}

	public override unsafe List<VisualElement> createTooltips() {
		// The cached tooltips are cleared first, so updateTooltips never refreshes ones from an
		// earlier build.
		_doorTooltip = null;
		_itemTooltip = null;
		var tooltips = new List<VisualElement>();
		if (propHandle.p->data.door.doorOpen) return tooltips;
		// An access level of default or Base counts as no research requirement.
		bool requiresResearch = propHandle.p->data.door.accessLevel != default &&
		                        propHandle.p->data.door.accessLevel != ResearchId.Base;
		bool requiresItem = propHandle.p->data.door.requiredItem != default;
		if (requiresResearch || requiresItem) {
			_doorTooltip = DoorTooltip.Create(propHandle);
			tooltips.Add(_doorTooltip);
		}

		if (requiresItem) {
			_itemTooltip = ItemTooltip.Create(propHandle.p->data.door.requiredItem);
			tooltips.Add(_itemTooltip);
		}

		return tooltips;
	}

	public override void updateTooltips() {
		// Only the door tooltip is refreshed; the item tooltip stays as built.
		if (_doorTooltip != null) _doorTooltip.Update(propHandle);
	}

	public unsafe void HighlightOn() {
		if (highlight == null) return;
		bool isOpen = propHandle.p->data.door.doorOpen;
		if (isOpen) return;
		// The highlight state shows whether opening is allowed now; the hologram is shown only for
		// doors that need an item.
		highlight.SetState(ErrorMessage() == "");
		highlight.HologramVisibility(propHandle.p->data.door.requiredItem != default);
	}

	public void HighlightOff() {
		if (highlight == null) return;
		highlight.HologramVisibility(false);
	}

	public GameObject GetGameObject() {
		return gameObject;
	}
}
