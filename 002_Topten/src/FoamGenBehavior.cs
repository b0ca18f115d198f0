/*
 * Runs the foam generator's tooltip and animation. The tooltip lists its fluid needs and shows
 * node 0's satisfied flag as Active or Inactive. The animation speeds up with the number of inputs
 * currently consuming.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class FoamGenBehavior : AnimatedMachineBehaviour
{
    public FoamGenBehavior() : base(PropPrototypeId.FoamGen)
    {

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
        base.updateTooltips();
        updateFluidOnlyNeedTooltip(propHandle, _propTooltip);

        Node* node = propHandle.p->getNode(0).p;

        _propTooltip.Q<StatusElement>("satisfied").status = node->satisfied ? "Active" : "Inactive";
        _propTooltip.Q<StatusElement>("satisfied").SetCorrectness(node->satisfied);
    }
    /// <summary>
    /// Reports node 0's satisfied flag, the same value the tooltip shows as its status.
    /// </summary>
    protected override unsafe bool IsConnected()
    {
        Node* node = propHandle.p->getNode(0).p;
        return node->satisfied;
    }

    /// <summary>
    /// True as soon as any connection point on node 0 is consuming, whatever its type; with none
    /// consuming the result is false.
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
    public override unsafe void Update()
    {
        base.Update();

        Node* node = propHandle.p->getNode(0).p;
        int workingNodes = 0;
        for (int i = 0; i < node->connectionPointCount; i++)
        {
            ConnectionPoint* connectionPoint = PiperMain.p.game.world.get(node->getConnectionPoint(i));
            if (connectionPoint->connectionType == ConnectionPointType.Input && connectionPoint->consuming)
            {
                workingNodes++;
            }
        }
        
        // Speed is 0.9 plus 0.25 per consuming input, e.g. two consuming inputs give 0.9 + 0.5 =
        // 1.4; consuming points that are not inputs do not count.
        GetComponent<Animator>().SetFloat("workspeed", 0.9f + workingNodes * 0.25f);
    }
}
