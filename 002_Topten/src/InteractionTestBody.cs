/*
 * Minimal IInteractable: it reports an enabled verb "Action one" with an empty error message,
 * accepts every interaction mode, and Interact does nothing.
 */
using HeathenEngineering.SteamworksIntegration.UI;
using UnityEngine;

public class InteractionTestBody : MonoBehaviour, IInteractable
{
    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage){
        text = "Action one";
        actionEnabled = true;
        errorMessage = "";
    }
    public void Interact(InteractionMode interactionMode){
    }
    public bool IsInteractable(InteractionMode interactionMode){
        return true;
    }
    
    public GameObject GetGameObject(){
        return this.gameObject;
    }
}
