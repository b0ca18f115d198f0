/*
 * An animated machine whose state is read from its first node. It counts as connected when that
 * node is satisfied, and as satisfied when any of the node's connection points is consuming
 * Sludge. It exposes its handle and GameObject for moving. Its tooltip adds an active-status line
 * and a fluid-need line, both refreshed from the node.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class BioVatBehaviour : AnimatedMachineBehaviour, IAmMovable {
	public BioVatBehaviour() : base(PropPrototypeId.BioVat) {
	}

	protected override unsafe bool IsConnected() {
		return propHandle.p->getNode(0).p->satisfied;
	}

	protected override unsafe bool IsSatisfied() {
		Node* node = propHandle.p->getNode(0).p;
		// The loop returns on the first match, so a node with no connection points yields false.
		for (int i = 0; i < node->connectionPointCount; i++) {
			ConnectionPoint* cp = PiperMain.p.game.world.get(node->getConnectionPoint(i));
			if (cp->consuming && cp->staticItemType == FluidPrototypeId.Sludge) {
				return true;
			}
		}
		return false;
	}

	public PropHandle GetHandle() {
		return propHandle;
	}

	public GameObject GetGameObject() {
		return gameObject;
	}

	public override List<VisualElement> createTooltips() {
		List<VisualElement> tooltips = base.createTooltips();
		addActiveStatusTooltip(_propTooltip);
		addFluidOnlyNeedTooltip(propHandle, _propTooltip, true);
		return tooltips;
	}

	public override unsafe void updateTooltips() {
		base.updateTooltips();
		updateFluidOnlyNeedTooltip(propHandle, _propTooltip);
		Node* nodePtr = propHandle.p->getNode(0).p;
		_propTooltip.Q<StatusElement>("satisfied").status = (nodePtr->satisfied ? "Active" : "Inactive");
		_propTooltip.Q<StatusElement>("satisfied").SetCorrectness(nodePtr->satisfied);
	}
}
