/*
 * Prop with several fluid sources. Each source's connection point shows only when the matching
 * upgrade group is applied, and the tooltips list fluid needs and node 0's satisfied status.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class MultiSourceBehaviour : PropBehaviour
{
    public bool editorOnly_firstSourceActive = false;

    public bool editorOnly_secondSourceActive = false;

    public MultiSourceBehaviour(PropPrototypeId id) : base(id)
    {

    }
    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();

        List<ConnectionPointBody> connectionPointBodies = myNodeBodies[0].myConnectionPointBodies;
        // Connection point i of node 0 is shown, through its transform's parent, exactly when
        // upgrade group i is applied; e.g. with only group 1 upgraded, only the second point
        // appears.
        for (int i = 0; i < connectionPointBodies.Count; i++)
        {
            bool selectedSource = propHandle.p->getUpgraded(i);
            connectionPointBodies[i].transform.parent.gameObject.SetActive(selectedSource);
        }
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

        // The satisfied element is the one added by addActiveStatusTooltip in createTooltips.
        _propTooltip.Q<StatusElement>("satisfied").status = node->satisfied ? "Active" : "Inactive";
        _propTooltip.Q<StatusElement>("satisfied").SetCorrectness(node->satisfied);
    }
}
