/*
 * Forwards every IInteractable call to the IInteractable component on a separate target object, so
 * interaction aimed at this object reaches the target. Awake asserts that the target is set, is
 * not this object itself, and carries an IInteractable. No state is kept here: each call fetches
 * the target's component again with GetComponent, so a replaced component takes effect on the next
 * call.
 */
using UnityEngine;

public class IInteractablePassthrough : MonoBehaviour, IInteractable
{
    public GameObject target;

    private void Awake()
    {
        Debug.Assert(target != null, $"Passthrough on {gameObject} requires target", gameObject);
        Debug.Assert(target != gameObject, $"Passthrough on {gameObject} should not target itself", gameObject);
        Debug.Assert(target.GetComponent<IInteractable>() != null, $"Passthrough on {gameObject} should target an IInteractable", gameObject);
    }

    /// <summary>
    /// All three out values come straight from the target, unchanged.
    /// </summary>
    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        target.GetComponent<IInteractable>().GetPrimaryVerb(out text, out actionEnabled, out errorMessage);
    }

    public void Interact(InteractionMode interactionMode)
    {
        target.GetComponent<IInteractable>().Interact(interactionMode);
    }

    public bool IsHighlightable(InteractionMode interactionMode) {
        return target.GetComponent<IInteractable>().IsHighlightable(interactionMode);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return target.GetComponent<IInteractable>().IsInteractable(interactionMode);
    }
    /// <summary>
    /// Yields the target's own object, so code holding this passthrough ends up working with the
    /// target.
    /// </summary>
    public GameObject GetGameObject() {
        return target.GetComponent<IInteractable>().GetGameObject();
    }

    public float interactionTime()
    {
        return target.GetComponent<IInteractable>().interactionTime();
    }

    public CrosshairStyle GetCrosshairStyle()
    {
        return target.GetComponent<IInteractable>().GetCrosshairStyle();
    }

    /// <summary>
    /// The visual calls are forwarded one to one, so the target sees them in the same order the
    /// caller makes them.
    /// </summary>
    public void StartVisuals()
    {
        target.GetComponent<IInteractable>().StartVisuals();
    }

    public void UpdateVisuals()
    {
        target.GetComponent<IInteractable>().UpdateVisuals();
    }

    public void EndVisuals()
    {
        target.GetComponent<IInteractable>().EndVisuals();
    }

    public void ResetVisuals()
    {
        target.GetComponent<IInteractable>().ResetVisuals();
    }

    public bool IsBeingInteractedWith()
    {
        return target.GetComponent<IInteractable>().IsBeingInteractedWith();
    }
}
