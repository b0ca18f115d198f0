/*
 * Interactable that teleports the player to the destination transform's position, using a fixed
 * verb text and always enabled. Its hologram is hidden on Awake and toggled by HighlightOn and
 * HighlightOff.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class LadderEnd : MonoBehaviour, IInteractable, IGetHighlighted
{
    public string verbText = "Climb Down";
    public HologramObject highlight;
    public Transform destination;

    void Awake() {
        if (highlight != null) highlight.gameObject.SetActive(false);
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage) {
        text = verbText;
        actionEnabled = true;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode) {
        PiperMain.p.game.playerObject.teleport(destination.position);
    }

    public bool IsInteractable(InteractionMode interactionMode) {
        return true;
    }

    public void HighlightOn() {
        highlight.HologramVisibility(true);
    }

    public void HighlightOff() {
        highlight.HologramVisibility(false);
    }

    /// <summary>
    /// GetGameObject is implemented separately for each interface, and both return this object.
    /// </summary>
    GameObject IGetHighlighted.GetGameObject()
    {
        return gameObject;
    }

    GameObject IInteractable.GetGameObject()
    {
        return gameObject;
    }
}
