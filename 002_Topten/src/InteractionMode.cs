/*
 * Serves as the base for every player tool mode. SetupMode stores the UI root and HUD and disables
 * the component; ActivateMode and DeactivateMode switch it on and off and set or clear the HUD
 * mode text and prompts. ModeUpdate is the per-frame hook. The _highlighted field is shared with
 * subclasses, and ChangeHighlight switches it so that every HighlightOn is paired with a later
 * HighlightOff. Availability is checked against research unlocks unless a subclass overrides
 * IsUnlocked.
 */
using UnityEngine;
using UnityEngine.UIElements;

public abstract class InteractionMode : MonoBehaviour
{
    public Sprite toolbarSprite;
    protected VisualElement uiRoot;
    protected GameHud gameHud;
    public bool cameFromSuperTool;

    public bool visibleOnToolbar;

    // interaction stuff
    public float interactDistance = 5f;

    public abstract ResearchId requiredResearch { get; }

    /// <summary>
    /// The object currently highlighted, or null. It should only be changed through ChangeHighlight
    /// so that highlight callbacks stay paired.
    /// </summary>
    protected GameObject _highlighted;

    public string uiID { get { return GetUIID(); } }

    public string englishModeName { get { return GetEnglishName(); } }

    public virtual string GetUIID()
    {
        return "default-mode";
    }

    public virtual string GetEnglishName()
    {
        return "Default Interaction mode";
    }

    /// <summary>
    /// This must run before ActivateMode, which uses gameHud.
    /// </summary>
    public virtual void SetupMode(VisualElement root)
    {
        uiRoot = root;
        gameHud = FindObjectOfType<GameHud>();
        enabled = false;
    }

    public virtual void ActivateMode()
    {
        gameHud.ChangeModeText(englishModeName);
        enabled = true;
        gameHud.SetTooltipValues(false, interactDistance, TooltipVisibilityFlags.Normal);
    }

    public virtual void DeactivateMode()
    {
        gameHud.ChangeModeText("");
        gameHud.ChangeLeftClickPrompt("", true, "", false);
        gameHud.ChangeRightClickPrompt("", true, "", false);
        gameHud.ClearCrosshairProgress();
        enabled = false;
        // The super-tool flag holds only for one activation and is dropped on every deactivation.
        cameFromSuperTool = false;
    }

    public virtual void UpdateHighlight()
    {
    }
    
    /// <summary>
    /// The base returns false. Overrides return true on some frames where they issue an action,
    /// such as a placement or a pick-up.
    /// </summary>
    public virtual bool ModeUpdate()
    {
        return false;
    }

    public virtual bool ObjectOfInterestUnderCursor()
    {
        return false;
    }
    
    public virtual bool IsUnlocked()
    {
        return PiperMain.p.game.world.data.researchData.getUnlocked(requiredResearch);
    }

    /// <summary>
    /// Passing null clears the highlight. Passing the same object again runs HighlightOff, then
    /// HighlightOn. Timed interactables also get ResetVisuals when they lose the highlight, which
    /// cancels any half-finished hold visuals.
    /// </summary>
    protected void ChangeHighlight(GameObject newHighlight = null)
    {
        if (_highlighted != null)
        {
            _highlighted.GetComponent<IGetHighlighted>()?.HighlightOff();

            IInteractable comp = _highlighted.GetComponent<IInteractable>();
            if (comp != null && comp.interactionTime() > 0)
                comp.ResetVisuals();
        }

        _highlighted = newHighlight;

        if (_highlighted != null)
        {
            _highlighted.GetComponent<IGetHighlighted>()?.HighlightOn();
        }
    }
}
