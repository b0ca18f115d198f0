/*
 * Two tooltip providers, each of which builds one tooltip element in createTooltips, keeps it and
 * refreshes it in updateTooltips. Because of the null-conditional call, updating before creating
 * does nothing. The upgrade variant reads the prop handle from its owner's PropBehaviour on both
 * calls, while the workshop variant works only from its serialized ids.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class UpgradeTTP : MachinePart, TooltipProvider
{
    private UpgradeTooltip _tooltip;

    public int upgradeIndex = 0;

    public List<VisualElement> createTooltips()
    {
        var ph = owner.GetComponent<PropBehaviour>();
        _tooltip = UpgradeTooltip.Create(ph.propHandle, upgradeIndex);
        var r = new List<VisualElement>();
        r.Add(_tooltip);
        return r;
    }

    public void updateTooltips()
    {
        var ph = owner.GetComponent<PropBehaviour>();
        _tooltip?.Update(ph.propHandle, upgradeIndex);
    }
}

public class WorkshopRecipeTTP : MonoBehaviour, TooltipProvider
{
    private WorkshopTooltip _tooltip;

    public PropPrototypeId craftedId = PropPrototypeId.Refinery;
    public ResearchId enablingResearch = ResearchId.Base;

    public List<VisualElement> createTooltips()
    {
        _tooltip = WorkshopTooltip.Create(craftedId);
        var r = new List<VisualElement>();
        r.Add(_tooltip);
        return r;
    }

    public void updateTooltips()
    {
        _tooltip?.Update(craftedId, enablingResearch);
    }
}
