/*
 * Shows a research tooltip for the node behind propBehaviour, reading its research id through the
 * prop handle's raw pointer. updateTooltips is skipped until createTooltips has run; afterwards it
 * re-reads the id and refreshes the same tooltip.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class ResearchNodeTTP : MonoBehaviour, TooltipProvider
{
    public PropBehaviour propBehaviour;

    private ResearchTooltip _tooltip = null;

    public unsafe List<VisualElement> createTooltips()
    {
        var researchId = (*propBehaviour.propHandle.p).data.researchNode.researchId;
        _tooltip = ResearchTooltip.Create(researchId, propBehaviour.propHandle);
        var list = new List<VisualElement> { _tooltip };
        return list;
    }

    public unsafe void updateTooltips()
    {
        if (_tooltip == null) return;
        
        var researchId = (*propBehaviour.propHandle.p).data.researchNode.researchId;
        _tooltip.Update(researchId, propBehaviour.propHandle);
    }
}
