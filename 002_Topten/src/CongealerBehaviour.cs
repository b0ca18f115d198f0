/*
 * An animated machine read from its first node. It counts as connected when that node is
 * satisfied, and as satisfied when any of its connection points is consuming, whatever the fluid.
 * It exposes its handle and GameObject for moving. Its tooltip shows fluid needs plus an
 * Active/Inactive status with a matching correctness flag.
 */
using System.Collections.Generic;
using UnityEngine.Rendering;
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class CongealerBehaviour : AnimatedMachineBehaviour, IAmMovable {
	public CongealerBehaviour() : base(PropPrototypeId.Congealer) { }

	public PropHandle GetHandle() {
		return propHandle;
	}
	
	public GameObject GetGameObject() {
		return gameObject;
	}

	protected override unsafe bool IsConnected() {
		return propHandle.p->getNode(0).p->satisfied;
	}

	protected override unsafe bool IsSatisfied() {
		Node* node = propHandle.p->getNode(0).p;
		// A node with no connection points counts as unsatisfied.
		for (int i = 0; i < node->connectionPointCount; i++) {
			ConnectionPoint* cp = PiperMain.p.game.world.get(node->getConnectionPoint(i));
			if (cp->consuming) return true;
		}
		return false;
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
