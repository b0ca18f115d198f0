/*
 * Always-enabled button that queues a CycleGoalSinkInputData action naming its owning prop as the
 * goal sink; nothing is changed locally.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class CycleRecipeButton : MachinePart, IInteractable {
    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage) {
        actionEnabled = true;
        text = "Cycle input type";
        errorMessage = "";
    }


    public void Interact(InteractionMode interactionMode) {
        PiperMain.p.game.inputActionManager.add(
            new CycleGoalSinkInputData {
                goalSink = new PropNetworkIdentifier(this.owner.GetComponent<PropBehaviour>())
            }
        );
    }

    public bool IsInteractable(InteractionMode interactionMode) {
        return true;
    }

    public GameObject GetGameObject() {
        return gameObject;
    }
}
