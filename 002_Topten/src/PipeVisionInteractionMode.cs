/*
 * Interaction mode that shows the pipe overlay. Activation enables the PipeVision component,
 * switches the HUD to pipe style and puts the player in noclip at a remembered position;
 * deactivation reverses each step. createOrUpdateTooltip turns the picks published by the render
 * pass into a tooltip.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;

public class PipeVisionInteractionMode : InteractionMode {

    PipeVision pipeVision;
    TooltipElement currentTooltip;

    PipeTooltip _pipeTooltip;
    ConnectionPointTooltip _cpTooltip;

    ConnectionPair previousLookingAtPipe;
    PropHandle previousLookingAtProp;
    ConnectionPointHandle previousLookingAtConnectionPoint;

    public override ResearchId requiredResearch { get => ResearchId.Base; }

    public override string GetUIID() {
        return "pipevision-mode";
    }

    public override string GetEnglishName() {
        return "Pipe-Vision mode";
    }

    public override void ActivateMode() {
        base.ActivateMode();

        // Found including inactive objects, since DeactivateMode leaves the component disabled.
        pipeVision = FindFirstObjectByType<PipeVision>(FindObjectsInactive.Include);
        pipeVision.enabled = true;
        gameHud.SetPipeGUIStyle(true);
        gameHud.SetTooltipValues(true, interactDistance, TooltipVisibilityFlags.PipeView);

        FirstPersonController fpsc = GetComponent<FirstPersonController>();
        fpsc.fakePosition = transform.position; //so we return to the last interactionmode state
        fpsc.noclip = true;
    }

    /// <summary>
    /// Rebuilds the tooltip only when any of the three picks has changed since the last call;
    /// otherwise it returns the cached one. The priority is a pipe with both ends set, then a prop,
    /// then a connection point, and with none of them set it returns null. Pipe and
    /// connection-point tooltips are refreshed on every call.
    /// </summary>
    public TooltipElement createOrUpdateTooltip() {
        if (previousLookingAtPipe != pipeVision.renderPass.lookingAtPipe ||
            previousLookingAtProp != pipeVision.renderPass.lookingAtProp ||
            previousLookingAtConnectionPoint != pipeVision.renderPass.lookingAtConnectionPoint) {
            previousLookingAtPipe = pipeVision.renderPass.lookingAtPipe;
            previousLookingAtProp = pipeVision.renderPass.lookingAtProp;
            previousLookingAtConnectionPoint = pipeVision.renderPass.lookingAtConnectionPoint;
            currentTooltip = null;
            _pipeTooltip = null;
            _cpTooltip = null;

            if (previousLookingAtPipe.a != null && previousLookingAtPipe.b != null) {
                _pipeTooltip = PipeTooltip.Create(previousLookingAtPipe);
                currentTooltip = _pipeTooltip;
            } else if (previousLookingAtProp != null) {
                currentTooltip = PropTooltip.Create(previousLookingAtProp, false, true);
            } else if (previousLookingAtConnectionPoint != null) {
                _cpTooltip = ConnectionPointTooltip.Create(previousLookingAtConnectionPoint, false, false);
                currentTooltip = _cpTooltip;
            }
        }

        _pipeTooltip?.Update(previousLookingAtPipe);
        _cpTooltip?.Update(previousLookingAtConnectionPoint);

        return currentTooltip;
    }

    public override void DeactivateMode() {
        base.DeactivateMode();

        // Disabling PipeVision unsubscribes its render pass, so the overlay stops.
        pipeVision.enabled = false;
        gameHud.SetPipeGUIStyle(false);

        FirstPersonController fpsc = GetComponent<FirstPersonController>();
        fpsc.returnToFakePosition();
        GetComponent<FirstPersonController>().noclip = false;
    }
}
