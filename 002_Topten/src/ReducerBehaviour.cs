/*
 * A movable animated machine that reads its state from its first node. It counts as connected when
 * the node is satisfied, and as satisfied when any of its connection points is consuming. Its
 * tooltip adds an active status and the fluid inputs/outputs list, both refreshed from node 0.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class ReducerBehaviour : AnimatedMachineBehaviour, IAmMovable
{
    public ReducerBehaviour() : base(PropPrototypeId.Reducer)
    {
    }

    public PropHandle GetHandle()
    {
        return this.propHandle;
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }

    protected override unsafe bool IsConnected()
    {
        Node* node = propHandle.p->getNode(0).p;

        return node->satisfied;
    }

    /// <summary>
    /// Stops at the first consuming point, whatever its direction; a node with no points returns
    /// false.
    /// </summary>
    protected override unsafe bool IsSatisfied()
    {
        Node* node = propHandle.p->getNode(0).p;

        for (int i = 0; i < node->connectionPointCount; ++i)
        {
            ConnectionPoint* connectionPoint = PiperMain.p.game.world[node->getConnectionPoint(i)];

            if (connectionPoint->consuming)
                return true;
        }

        return false;
    }

    public override unsafe List<VisualElement> createTooltips()
    {
        var roots = base.createTooltips();
        PropBehaviour.addActiveStatusTooltip(_propTooltip);
        PropBehaviour.addFluidOnlyNeedTooltip(propHandle, _propTooltip);

        return roots;
    }

    /// <summary>
    /// Depends on createTooltips having run, since it queries the "satisfied" element and the
    /// _propTooltip that method created.
    /// </summary>
    public override unsafe void updateTooltips()
    {
        base.updateTooltips();
        PropBehaviour.updateFluidOnlyNeedTooltip(propHandle, _propTooltip);
        Node* node = propHandle.p->getNode(0).p;
        _propTooltip.Q<StatusElement>("satisfied").status = node->satisfied ? "Active" : "Inactive";
        _propTooltip.Q<StatusElement>("satisfied").SetCorrectness(node->satisfied);
    }
}
