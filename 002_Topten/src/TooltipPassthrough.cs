/*
 * Forwards every tooltip request to the TooltipProvider on another GameObject, so one object can
 * show another's tooltips. Awake finds that provider and checks it exists and is not this
 * component, since forwarding to itself would recurse without end.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class TooltipPassthrough : MonoBehaviour, TooltipProvider
{
    public GameObject target;
    private TooltipProvider targetReal;

    public void Awake()
    {
        SUtil.ReleaseAssert(target != null, "");
        targetReal = target.GetComponent<TooltipProvider>();
        Debug.Assert(targetReal != null, "TooltipPassthrough targets gameObject without a TooltipProvider", target);
        SUtil.ReleaseAssert(targetReal != null, "");
        SUtil.ReleaseAssert(targetReal != this, "");
        // If the checks do not stop execution, the component removes itself rather than forward to
        // a missing provider.
        if (target == null || targetReal == null) Destroy(this);
    }

    public List<VisualElement> createTooltips() => targetReal.createTooltips();
    public void updateTooltips() => targetReal.updateTooltips();
    public TooltipVisibilityFlags getVisibilityFlags() => targetReal.getVisibilityFlags();
}
