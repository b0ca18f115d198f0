/*
 * Interface for objects that build and refresh tooltip elements; visibility defaults to Normal
 * unless an implementer overrides it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public interface TooltipProvider
{
    List<VisualElement> createTooltips();
    void updateTooltips();

    public TooltipVisibilityFlags getVisibilityFlags()
    {
        return TooltipVisibilityFlags.Normal;
    }
}
