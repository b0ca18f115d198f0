/*
 * Movable animated machine behaviour for the loom that exposes its handle and GameObject. Node 0's
 * satisfied flag counts as connected and shows as the tooltip's Active or Inactive status. The
 * loom counts as satisfied while any of its connection points is consuming.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;


public class LoomBehaviour : AnimatedMachineBehaviour, IAmMovable
{
    public LoomBehaviour() : base(PropPrototypeId.Loom)
    {

    }

    public PropHandle GetHandle()
    {
        return propHandle;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    protected override unsafe bool IsConnected()
    {
        Node* node = propHandle.p->getNode(0).p;
        return node->satisfied;
    }

    /// <summary>
    /// Any consuming connection point on node 0, whatever its type, is enough; with none consuming
    /// the result is false.
    /// </summary>
    protected override unsafe bool IsSatisfied()
    {
        Node* node = propHandle.p->getNode(0).p;

        for (int i = 0; i < node->connectionPointCount; i++)
        {
            ConnectionPoint* connectionPoint = PiperMain.p.game.world.get(node->getConnectionPoint(i));
            if (connectionPoint->consuming)
            {
                return true;
            }
        }

        return false;
    }

    public override List<VisualElement> createTooltips()
    {
        List<VisualElement> tooltips = base.createTooltips();
        addActiveStatusTooltip(_propTooltip);
        addFluidOnlyNeedTooltip(propHandle, _propTooltip, true);
        return tooltips;
    }

    public override unsafe void updateTooltips()
    {
        // The base update runs first, then the fluid needs and the satisfied element added in
        // createTooltips are refreshed.
        base.updateTooltips();
        updateFluidOnlyNeedTooltip(propHandle, _propTooltip);
        Node* node = propHandle.p->getNode(0).p;
        _propTooltip.Q<StatusElement>("satisfied").status = node->satisfied ? "Active" : "Inactive";
        _propTooltip.Q<StatusElement>("satisfied").SetCorrectness(node->satisfied);
    }
}
