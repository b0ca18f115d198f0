/*
 * Removes props by holding the left button on them: aim at a prop of an allowed type within 20
 * units, hold for 1.5 seconds, and a RemovePropWithCraftCostRefundData action is queued. A
 * hologram copy of the targeted prop, scaled to 1.1, is laid over it while it is targeted.
 * _holdTarget and _holdTimer carry the hold across frames and are cleared whenever the aim, the
 * type check or the button breaks it. When entered from the super tool, a right click returns to
 * mode 0.
 */
using System.Collections.Generic;
using UnityEngine;

public class RemovePropInteraction : InteractionMode
{
    public GameObject hologramInstance;
    /// <summary>
    /// Only props of these five types can be removed here.
    /// </summary>
    private List<PropPrototypeId> allowedPropIds;

    // Hold-to-confirm state
    private const float holdTime = 1.5f;
    private float _holdTimer;
    private PropBehaviour _holdTarget;

    private const float maxRemovalDistance = 20f;

    // hologram state
    private PropPrototypeId _lastHologramId;

    public RemovePropInteraction()
    {
        allowedPropIds = new (){
            PropPrototypeId.PROP_CHAIR,
            PropPrototypeId.PROP_POT,
            PropPrototypeId.PROP_TREE,
            PropPrototypeId.PROP_ROCK,
            PropPrototypeId.PROP_ROCK_STAIRS,
        };
        _holdTimer = 0f;
        _holdTarget = null;
        _lastHologramId = PropPrototypeId.None;
    }

    //--------------------- INTERACTION ---------------------//

    public override ResearchId requiredResearch { get => ResearchId.Base; }
    public override string GetUIID() => "remove-prop-mode";
    public override string GetEnglishName() => "Remove Mode";

    public override void ActivateMode()
    {
        base.ActivateMode();
        hologramInstance.SetActive(false);
    }

    public override void DeactivateMode()
    {
        _holdTarget = null;
        _holdTimer = 0f;
        gameHud.ClearCrosshairProgress();
        // Destroying the hologram and resetting its type makes the next target spawn a fresh one.
        hologramInstance.GetComponentInChildren<HologramProp>().DestroyHologram();
        hologramInstance.SetActive(false);
        _lastHologramId = PropPrototypeId.None;
        base.DeactivateMode();
    }

    public override bool ModeUpdate()
    {
        base.ModeUpdate();
        gameHud.ChangeRightClickPrompt("", true);
        if (cameFromSuperTool) gameHud.ChangeRightClickPrompt("Cancel", true);
        PropBehaviour propBehaviour = Utils.CheckPropUnderCursor(maxRemovalDistance);

        bool isAllowed = propBehaviour != null && allowedPropIds.Contains(propBehaviour.PropPrototypeId);
        // Set when a hold is cancelled this frame, so a new hold cannot start in that same frame.
        bool resetSinceLastIdling = false;

        // Reset hold if target changed or button released
        if (_holdTarget != null)
        {
            // Moving onto another prop, aiming at a disallowed one or releasing the button each
            // cancel the hold and its progress.
            if (!isAllowed || propBehaviour != _holdTarget || !InputFixed.GetMouseButton(0))
            {
                _holdTarget = null;
                _holdTimer = 0f;
                gameHud.ClearCrosshairProgress();
                resetSinceLastIdling = true;
            }
        }

        // Show hologram over the targeted prop
        if (isAllowed)
        {
            HologramProp hologramProp = hologramInstance.GetComponentInChildren<HologramProp>();
            if (_lastHologramId != propBehaviour.PropPrototypeId)
            {
                hologramProp.DestroyHologram();
                hologramProp.SpawnHologram(propBehaviour.PropPrototypeId);
                _lastHologramId = propBehaviour.PropPrototypeId;
            }
            hologramInstance.SetActive(true);
            hologramProp.SetState(false);
            hologramInstance.transform.position = propBehaviour.transform.position;
            hologramInstance.transform.rotation = propBehaviour.transform.rotation;
            hologramInstance.transform.localScale = Vector3.one * 1.1f;

            // Update UI
            string propName = PropPrototypes.instance[propBehaviour.PropPrototypeId].name;
            gameHud.ChangeLeftClickPrompt($"Remove {propName}", true, "", true);
            gameHud.SetCrosshairStyle(CrosshairStyle.PropRemove);

            // A hold starts only on the frame the button goes down; keeping it down while sweeping
            // onto a prop does nothing.
            if (_holdTarget == null && !resetSinceLastIdling && InputFixed.GetMouseButtonDown(0))
            {
                _holdTarget = propBehaviour;
                _holdTimer = 0f;
            }

            if (_holdTarget == propBehaviour)
            {
                _holdTimer += Time.deltaTime;
                // Progress runs from 0 to 1; e.g. 0.75 seconds held shows 0.5.
                gameHud.SetCrosshairProgress(_holdTimer / holdTime);

                if (_holdTimer >= holdTime)
                {
                    PiperMain.p.game.inputActionManager.add(new RemovePropWithCraftCostRefundData
                    {
                        prop = new PropNetworkIdentifier(_holdTarget),
                    });
                    // After queuing the hold ends, and since the button is still down, removing
                    // another prop needs a new press.
                    _holdTarget = null;
                    _holdTimer = 0f;
                    gameHud.ClearCrosshairProgress();
                }
            }
        }
        else
        {
            // Hide hologram
            hologramInstance.SetActive(false);
            _lastHologramId = PropPrototypeId.None;
            gameHud.ChangeLeftClickPrompt("", true);
        }
        
        if (cameFromSuperTool && InputFixed.GetMouseButtonDown(1))
        {
            FindObjectOfType<InteractionModeSelector>().SkipToMode(0);
        }
        return false;
    }
}
