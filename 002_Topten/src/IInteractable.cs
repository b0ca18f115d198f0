/*
 * Defines what FingerInteraction needs from a clickable object. The default methods make
 * interactions instant and highlightable only in FingerInteraction, and supply empty hold-visual
 * hooks.
 */
using UnityEngine;

public interface IInteractable
{
    void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage);
    void Interact(InteractionMode interactionMode);
    bool IsInteractable(InteractionMode interactionMode);
    GameObject GetGameObject();

    public bool IsHighlightable(InteractionMode interactionMode)
    {
        return interactionMode is FingerInteraction;
    }

    /// <summary>
    /// A value above zero makes FingerInteraction treat this as a hold interaction lasting that
    /// many seconds of summed frame time. It then calls StartVisuals, UpdateVisuals, and EndVisuals
    /// or ResetVisuals.
    /// </summary>
    public float interactionTime()
    {
        return 0;
    }

    public CrosshairStyle GetCrosshairStyle()
    {
        return CrosshairStyle.Interact;
    }

    public void StartVisuals()
    {
    }

    public void UpdateVisuals()
    {
    }

    public void EndVisuals()
    {
    }

    public void ResetVisuals()
    {
    }

    public bool IsBeingInteractedWith()
    {
        return false;
    }
}
