/*
 * Button on a prop that queues a DisintegrateData input action for its owning prop once
 * ResearchId.FixFoamHarvestingUnlock is unlocked. The indicator mirrors that research state:
 * resetVisualization initialises it and updateVisualization updates it on each refresh.
 * IsInteractable is always true, so the enabled flag from GetPrimaryVerb gates the action, and
 * Interact checks the research again before queueing.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class ConvertLootableButton : MachinePart, IInteractable {
    ResearchId neededId = ResearchId.FixFoamHarvestingUnlock;
    public BaseIndicator convertableIndicator;
    public override void resetVisualization() {
        base.resetVisualization();
        if (convertableIndicator == null)
            return;
        bool convertable = PiperMain.p.game.world.data.researchData.getUnlocked(neededId);
        convertableIndicator.Init(convertable);
    }

    public override void updateVisualization() {
        base.updateVisualization();
        if (convertableIndicator == null)
            return;
        bool convertable = PiperMain.p.game.world.data.researchData.getUnlocked(neededId);
        convertableIndicator.SetState(convertable, false);
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage) {
        bool convertable = PiperMain.p.game.world.data.researchData.getUnlocked(neededId);
        // While the research is locked, the verb text itself names the research and no separate
        // error message is given.
        text = convertable ? "Convert" : $"Research required {neededId}";
        actionEnabled = convertable;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode) {
        if (!PiperMain.p.game.world.data.researchData.getUnlocked(neededId))
            return;
        PiperMain.p.game.inputActionManager.add(
            new DisintegrateData {
                prop = new PropNetworkIdentifier(this.owner.GetComponent<PropBehaviour>())
            }
        );
    }

    public bool IsInteractable(InteractionMode interactionMode) {
        return true;
    }

    public GameObject GetGameObject() {
        return gameObject;
    }

    public float interactionTime() {
        return 1;
    }
}
