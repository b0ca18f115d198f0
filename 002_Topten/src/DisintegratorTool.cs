/*
 * Runs a recycle tool that becomes available once the disintegration research is unlocked. On each
 * frame, ModeUpdate first refreshes the highlight from the player's first raycast hit, then
 * decides whether to disintegrate. A left click disintegrates the highlighted object only if that
 * object's CanBeDisintegrated accepts this mode; otherwise the HUD prompt is refreshed. The
 * inherited _highlighted field holds the current target between frames and is cleared after each
 * disintegration.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class DisintegratorTool : InteractionMode
{
    public override ResearchId requiredResearch { get { return ResearchId.DisintegrationToolUnlock; } }

    public override string GetUIID()
    {
        return "disintegrator-mode";
    }

    public override string GetEnglishName()
    {
        return "Disintegrator mode";
    }

    /// <summary>
    /// This version only switches the IGetHighlighted state on the old and new objects. Unlike the
    /// base ChangeHighlight, it does not reset interaction visuals.
    /// </summary>
    protected void ChangeHighlight(GameObject newHighlight = null)
    {
        if (_highlighted != null)
        {
            _highlighted.GetComponent<IGetHighlighted>()?.HighlightOff();
        }

        _highlighted = newHighlight;

        if (_highlighted != null)
        {
            _highlighted.GetComponent<IGetHighlighted>()?.HighlightOn();
    
        }
    }

    /// <summary>
    /// Only the nearest hit counts, and only within interactDistance. If that hit has no
    /// IDisintegrate, any highlight is dropped even when a recyclable object lies behind it.
    /// </summary>
    public override void UpdateHighlight()
    {
        FirstPersonController fpc = PiperMain.p.game.playerObject;
        if (fpc.raycastHitsCount > 0 && fpc.raycastHits[0].distance <= interactDistance)
        {
            RaycastHit hit = fpc.raycastHits[0];
            IDisintegrate comp = hit.collider.GetComponent<IDisintegrate>();
            if (comp != null)
            {
                // The highlight is switched only when the target changes, so HighlightOff and
                // HighlightOn are not fired again every frame on the same object.
                if (_highlighted == null || _highlighted != comp.GetGameObject())
                {
                    ChangeHighlight(comp.GetGameObject());
                }
            }
            else if (_highlighted != null)
            {
                ChangeHighlight();
            }
        }
        else if (_highlighted != null)
        {
            ChangeHighlight(); // raycast doesn't detect anything highlightable
        }
    }
    
    public override bool ModeUpdate()
    {
        UpdateHighlight();    
        // Returns true only on the frame a disintegration is issued. On that frame the prompt
        // refresh below is skipped.
        if (InputFixed.GetKeyDown(KeyCode.Mouse0) && _highlighted && _highlighted.GetComponent<IDisintegrate>() != null)
        {
            bool canInteract = _highlighted.GetComponent<IDisintegrate>().CanBeDisintegrated(this); 
            if (canInteract)
            {
                DisintegrateHighlighted();
                return true;
            }
        }
        
        UpdateInteractionUI();
        return false;
    }

    protected void UpdateInteractionUI()
    {
        if (_highlighted != null && _highlighted.GetComponent<IDisintegrate>() != null)
        {
            IDisintegrate comp = _highlighted.GetComponent<IDisintegrate>();
            if (comp != null)
            {
                bool usable = comp.CanBeDisintegrated(this);
                // The prompt stays labelled "Recycle" but is shown disabled while
                // CanBeDisintegrated is false.
                gameHud.ChangeLeftClickPrompt("Recycle", usable, "", false);
            }
        }
        else
        {
            gameHud.ChangeLeftClickPrompt("", true, "", false);
        }
    }
    
    protected void DisintegrateHighlighted()
    {
        IDisintegrate comp = _highlighted.GetComponent<IDisintegrate>();
        comp.Disintegrate(this);
        // Clearing the highlight lets the next UpdateHighlight start fresh from whatever the ray
        // hits then.
        ChangeHighlight();
    }
}
