using UnityEngine.UIElements;

public class MenuViewPanel : VisualElement
{
    public MenuViewPanel()
    {
        AddToClassList("menu-view-panel");
        // Hidden panels must not intercept input
        pickingMode = PickingMode.Ignore;
        // Make panel itself capable of receiving focus (fallback when no children exist)
        focusable = true;
        // A negative tabIndex keeps the panel out of tab order and out of the FocusFirst search.
        tabIndex = -1;
    }

    public virtual void Show()
    {
        // Input is received only while the panel is visible; Hide switches it back to Ignore.
        pickingMode = PickingMode.Position;
        AddToClassList("visible");
    }

    public virtual void Hide()
    {
        RemoveFromClassList("visible");
        pickingMode = PickingMode.Ignore;
    }

    // Focus the first focusable descendant (or self as fallback)
    public void FocusFirst()
    {
        // Only elements that are enabled, focusable and have a non-negative tabIndex count; when
        // none match, the panel focuses itself.
        var target = this.Query<VisualElement>()
            .Where(e => e.focusable && e.tabIndex >= 0 && e.enabledInHierarchy)
            .First();

        if (target != null)
            target.Focus();
        else
            Focus();
    }
}
