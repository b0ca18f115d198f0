/*
 * An upgrade slot on a machine part that the player can interact with to install upgrade
 * upgradeIndex on the prop that owns it. ErrorMessage checks the slot's research and item
 * requirements and returns "" only when all of them are met. That result drives the verb's enabled
 * flag, IsInteractable and the hologram state. Interact queues a SetPropUpgradeSlotData action
 * instead of changing the prop directly. The visual methods drive a particle effect whose emission
 * rate and colour follow a linear 0–1 progress tween, and UpdateVisuals hides the object once the
 * slot is upgraded.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class UpgradeAddPart : MachinePart, IInteractable, IGetHighlighted
{
    public int upgradeIndex = 0;
    public HologramObject highlight;

    //Data
    private bool allowedVisible = false;
    public float upgradeTime = 1f;

    //Visual elements
    private Tween tween;
    private float progress;
    public ParticleSystem addSystem;


    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = "Upgrade";
        errorMessage = ErrorMessage();
        actionEnabled = errorMessage == "";
    }
    public string ErrorMessage()
    {
        // Reads the slot definition from the owner's prop prototype. upgradeIndex must be a valid
        // index into that prototype's upgradeSlots.
        UpgradeSlotPrototype slot = PropPrototypes.instance[owner.GetComponent<PropBehaviour>().PropPrototypeId].upgradeSlots[upgradeIndex];
        // Research is checked before items, so locked research is reported even when items are
        // also missing.
        if (slot.researchId != ResearchId.None)
        {
            if (!PiperMain.p.game.world.data.researchData.getUnlocked(slot.researchId))
            {
                Constants.researchDescriptions.TryGetValue(slot.researchId, out var data);
                // Falls back to the enum name when no description is found.
                return "Requires research: " + (data?.name ?? slot.researchId.ToString());
            }
        }
        // A slot with no item type needs nothing beyond its research.
        if (slot.itemType == InventoryItemPrototypeId.None)
            return "";
        string itemName = InventoryItemPrototypes.instance[slot.itemType].name;
        // For example, with itemQuantity 3 and 2 in the inventory, this returns "Need 3x "
        // followed by the item name.
        if (PiperMain.p.game.world.data.inventory.getCount(slot.itemType) < slot.itemQuantity)
            return string.Format("Need {0}x {1}", slot.itemQuantity, itemName);
        return "";

    }
    public void Interact(InteractionMode interactionMode)
    {
        PiperMain.p.game.inputActionManager.add(new SetPropUpgradeSlotData()
        {
            prop = new PropNetworkIdentifier(owner.GetComponent<PropBehaviour>()),
            index = upgradeIndex,
            upgraded = true
        });

    }
    public float interactionTime()
    {
        return upgradeTime;
    }
    public unsafe bool IsInteractable(InteractionMode interactionMode)
    {
        // False once this slot is upgraded or while any requirement is unmet.
        return !owner.GetComponent<PropBehaviour>().propHandle.p->getUpgraded(upgradeIndex) && ErrorMessage() == "";
    }

    public unsafe void HighlightOn()
    {
        // An already upgraded slot shows no hologram. The state passed to SetState is true when
        // the requirements are met.
        if (!owner.GetComponent<PropBehaviour>().propHandle.p->getUpgraded(upgradeIndex))
        {
            highlight.HologramVisibility(true);
            highlight.SetState(ErrorMessage() == "");
        }
    }
    public void HighlightOff()
    {
        highlight.HologramVisibility(false);
    }
    public GameObject GetGameObject()
    {
        return gameObject;
    }
    public void StartVisuals()
    {
        if (addSystem == null) return;
        addSystem.Play();
        // Tweens progress from 0 to 1 linearly over upgradeTime seconds. UpdateVisuals reads the
        // value.
        tween = DOTween.To(setProgress, 0, 1, interactionTime()).SetEase(Ease.Linear);
        tween.Play();
    }
    public void EndVisuals()
    {
        if (addSystem == null) return;
        // Fires sub-emitter 0 as the completion burst, then resets.
        addSystem.TriggerSubEmitter(0);
        ResetVisuals();
    }
    public void ResetVisuals()
    {
        if (addSystem == null) return;
        addSystem.Stop();
        // Kills the tween so it stops writing progress after the reset to 0.
        tween.Kill();
        progress = 0f;
        UpdateVisuals();
    }
    public unsafe void UpdateVisuals()
    {
        // Runs before the null check, so visibility is updated even without a particle system.
        gameObject.SetActive(allowedVisible && !owner.GetComponent<PropBehaviour>().propHandle.p->getUpgraded(upgradeIndex));
        if (addSystem == null) return;
        var emission = addSystem.emission;
        // At progress 0.5 the rate is 500 and the hue argument is 60. The hue argument runs from 0
        // to 120 as progress goes from 0 to 1.
        emission.rateOverTime = progress * 1000f;
        var main = addSystem.main;
        var color = Utils.HSVToRGB(progress * 120, 1, 1);
        color.a = 0.5f;
        main.startColor = color;

    }
    private void setProgress(float x) => progress = x;

    /// <summary>
    /// Clears leftover particles when the object is deactivated, for example by UpdateVisuals.
    /// </summary>
    void OnDisable()
    {
        if (addSystem == null) return;
        addSystem.Clear();
        addSystem.Stop();
    }

    public void SetAllowVisibility(bool state)
    {
        allowedVisible = state;
        UpdateVisuals();
    }

    public CrosshairStyle GetCrosshairStyle()
    {
        return CrosshairStyle.AddPart;
    }
}
