/*
 * Acts as the plain placement mode: it keeps ObjectPlacerBase's default hooks, so only the cost,
 * surface and blocking-prop checks apply. It needs only the base research.
 */
using VisualElements;

public class ObjectPlacerInteraction : ObjectPlacerBase
{
    #region UpdateVariables

    private ToolbarElement prefabBar;
    private UnityEngine.UIElements.VisualElement prefabBarHolder;
    
    #endregion

    public override ResearchId requiredResearch { get; } = ResearchId.Base;

    public override string GetUIID()
    {
        return "placer-mode";
    }

    public override string GetEnglishName()
    {
        return "Object Placer mode";
    }
}
