/*
 * Clicking it finds the scene's RemovePropInteraction and InteractionModeSelector, marks the
 * remove mode as entered from the super tool, and makes the selector skip straight to it. If that
 * mode is missing from the selector's list, it logs an error and changes nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Interaction component that switches the player into RemovePropInteraction
/// when clicked.
/// </summary>
public class RemoveModeTrigger : MonoBehaviour, IInteractable, TooltipProvider {
    public string primaryVerb = "Remove";

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage) {
        text          = primaryVerb;
        actionEnabled = true;
        // The action is always enabled, so no error text is ever needed.
        errorMessage  = "";
    }

    public void Interact(InteractionMode interactionMode) {
        // Both lookups search the scene again on every click and use whichever instance is found
        // first.
        RemovePropInteraction removeMode = Object.FindObjectOfType<RemovePropInteraction>();
        InteractionModeSelector selector = Object.FindObjectOfType<InteractionModeSelector>();
        if (!selector.allModes.Contains(removeMode)) {
            Debug.LogError("RemoveModeTrigger: RemovePropInteraction is not registered in InteractionModeSelector.allModes.");
            return;
        }
        removeMode.cameFromSuperTool = true;
        selector.SkipToMode(removeMode);
    }

    public bool       IsInteractable(InteractionMode interactionMode) => true;
    public GameObject GetGameObject()                                  => gameObject;

    /// <summary>
    /// Supplies no tooltip content of its own, so the update hook has nothing to refresh.
    /// </summary>
    public List<VisualElement> createTooltips() => new();
    public void updateTooltips() { }
}
