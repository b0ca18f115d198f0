/*
 * Provides the always-available interaction mode for clicking objects that implement
 * IInteractable. Each frame, the highlight follows the nearest raycast hit within
 * interactDistance, as long as it is interactable and highlightable in this mode. An
 * interactionTime of zero fires on a single left click. A positive interactionTime starts a hold,
 * tracked in _holdTarget and time: holding the left button adds frame time and fills the crosshair
 * progress, and the interaction fires once the hold passes that time. Moving to another object,
 * releasing the button, or the target becoming non-interactable cancels the hold and resets its
 * visuals.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Splines;
using UnityEngine.UIElements;

public class FingerInteraction : InteractionMode
{
    // ray settings
    public LayerMask interactionLayerMask; // only check objects on the interaction layer
    public LayerMask blockingLayerMask; // ignore objects if someone is between the player and the object

    /// <summary>
    /// Seconds the left button has been held on _holdTarget; it is put back to zero whenever a hold
    /// ends.
    /// </summary>
    private float time = 0f;
    /// <summary>
    /// The component currently being hold-interacted, or null when no hold is running.
    /// </summary>
    private IInteractable _holdTarget = null;

    public override ResearchId requiredResearch { get; } = ResearchId.Base;

    public override string GetUIID()
    {
        return "finger-mode";
    }

    public override string GetEnglishName()
    {
        return "Interaction mode";
    }

    protected void InteractWithHighlighted()
    {
        IInteractable comp = _highlighted.GetComponent<IInteractable>();
        // Interactability is checked again here, so a target that changed state since highlighting
        // is skipped without clearing the highlight.
        if (!comp.IsInteractable(this))
            return;
        comp.Interact(this);
        ChangeHighlight();
    }

    protected void UpdateInteractionUI()
    {
        // Nothing is prompted while the object reports that it is already being interacted with.
        if (_highlighted != null && _highlighted.GetComponent<IInteractable>() != null && !_highlighted.GetComponent<IInteractable>().IsBeingInteractedWith())
        {
            IInteractable comp = _highlighted.GetComponent<IInteractable>();
            if (comp != null && comp.IsHighlightable(this))
            {
                comp.GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage);
                bool isDelayed = comp.interactionTime() > 0;
                gameHud.ChangeLeftClickPrompt(text, actionEnabled, errorMessage, isDelayed);
                gameHud.SetCrosshairStyle(comp.GetCrosshairStyle());
                return;
            }
        }
        // Both click prompts are cleared only on this path; the crosshair style is left as it was.
        gameHud.ChangeLeftClickPrompt("", true, "", false);
        gameHud.ChangeRightClickPrompt("", true, "", false);
    }

    public override void ActivateMode()
    {
        base.ActivateMode();
        UpdateInteractionUI();
        // UpdateInteractionUI leaves the right prompt alone when it finds a target, so it is
        // cleared here explicitly.
        gameHud.ChangeRightClickPrompt("", true, "", false);
    }

    public override void DeactivateMode()
    {
        // The hold is reset before base.DeactivateMode, and ChangeHighlight runs last, which also
        // resets visuals for a timed interactable.
        if (_holdTarget != null)
        {
            _holdTarget.ResetVisuals();
            _holdTarget = null;
        }
        time = 0f;
        gameHud.ClearCrosshairProgress();
        base.DeactivateMode();
        ChangeHighlight(); // remove highlight
    }

    public override bool ModeUpdate()
    {
        bool buttonGotReset = false; // don't allow several interactions from one hold
        UpdateHighlight();
        if (_holdTarget != null)
        {
            // A hold ends when the highlight is lost, moves to another object, stops being
            // interactable, or the left button is released.
            if (_highlighted == null || _highlighted.GetComponent<IInteractable>() != _holdTarget || !_holdTarget.IsInteractable(this) || !InputFixed.GetMouseButton(0))
            {
                _holdTarget.ResetVisuals();
                gameHud.ClearCrosshairProgress();
                _holdTarget = null;
                time = 0f;
                buttonGotReset = true;
            }
        }
        if (_highlighted != null)
        {
            IInteractable comp = _highlighted.GetComponent<IInteractable>();
            if (comp != null)
            {
                if (comp.interactionTime() == 0) // instant interaction
                {
                    if (comp.IsInteractable(this) && InputFixed.GetMouseButtonDown(0))
                    {
                        // EndVisuals runs before the interaction itself, matching the order used
                        // when a timed hold completes.
                        comp.EndVisuals();
                        InteractWithHighlighted();
                        ChangeHighlight();
                        return false; // refresh highlight & ui in the next frame
                    }
                }
                else
                {
                    // A hold starts only on a fresh press, so sweeping onto a new object with the
                    // button already held does nothing. buttonGotReset also blocks a restart in
                    // the same frame that cancelled a hold.
                    if (_holdTarget == null && !buttonGotReset && InputFixed.GetMouseButtonDown(0) && comp.IsInteractable(this))
                    {
                        _holdTarget = comp;
                        time = 0f;
                        comp.StartVisuals();
                    }
                    if (_holdTarget == comp)
                    {
                        time += Time.deltaTime;
                        // Progress is a fraction of the required time; for example, after 0.5 s on
                        // a 2 s interaction it shows 0.25.
                        gameHud.SetCrosshairProgress(time / _holdTarget.interactionTime());
                        comp.UpdateVisuals();
                        // The comparison is strict, so with interactionTime 1 and 0.3 s frames,
                        // time reads 0.3, 0.6, 0.9, 1.2 and the interaction fires on the fourth
                        // frame.
                        if (time > comp.interactionTime())
                        {
                            comp.EndVisuals();
                            gameHud.ClearCrosshairProgress();
                            InteractWithHighlighted();
                            ChangeHighlight();
                            _holdTarget = null;
                            time = 0f;
                            return false; // refresh highlight & ui in the next frame
                        }
                    }
                }
            }
        }
        
        UpdateInteractionUI();
        return false;
    }
    
    /// <summary>
    /// Same ray rule as the highlight in the other modes, with the added condition that
    /// IsHighlightable must accept this mode.
    /// </summary>
    public override void UpdateHighlight()
    {
        FirstPersonController fpc = PiperMain.p.game.playerObject;
        if (fpc.raycastHitsCount > 0 && fpc.raycastHits[0].distance <= interactDistance)
        {
            RaycastHit hit = fpc.raycastHits[0];
            IInteractable comp = hit.collider.GetComponent<IInteractable>();
            if (comp != null && comp.IsHighlightable(this))
            {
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
    
    // different version than interact highlight
    public override bool ObjectOfInterestUnderCursor()
    {
        // Only checks that the nearest hit within range carries an IInteractable, without asking
        // whether it is highlightable or interactable.
        FirstPersonController fpc = PiperMain.p.game.playerObject;
        return fpc.raycastHitsCount > 0 && fpc.raycastHits[0].distance <= interactDistance && fpc.raycastHits[0].collider.GetComponent<IInteractable>() != null; 
    }
    
    /// <summary>
    /// Overrides the research lookup, so this mode is available from the start.
    /// </summary>
    public override bool IsUnlocked()
    {
        return true;
    }
}
