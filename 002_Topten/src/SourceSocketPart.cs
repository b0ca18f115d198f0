/*
 * Lets the player fit a Socket into one upgrade slot of a prop by queuing SetPropUpgradeSlotData
 * with upgraded set to true for outputIndex. Interaction needs at least one Socket in the
 * inventory and a slot that is not yet upgraded. The hold visuals follow the same progress pattern
 * as the other parts over a fixed one second. Every visual method returns early when addSystem is
 * unset.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A <see cref="MachinePart"/> of a machine that gets modified, and is necessary for continued use of <see cref="Prop"/>
/// that uses this part.
/// </summary>
public class SourceSocketPart : MachinePart, IInteractable, IGetHighlighted
{
    // Designer Params
    public int outputIndex = 0;

    /// <summary>
    /// Shown on highlight; HighlightOff uses it without a null check, so it must be assigned.
    /// </summary>
    public HologramObject highlight;

    // Visuals
    private Tween tween;
    private float progress = 0;
    public ParticleSystem addSystem;

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = "Add Socket";
        errorMessage = ErrorMessage();
        actionEnabled = errorMessage == "";
    }

    public string ErrorMessage()
    {
        // Don't have item
        if (PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.Socket) == 0)
        {
            return $"Need 1x {InventoryItemPrototypeId.Socket}";
        }

        return "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        PiperMain.p.game.inputActionManager.add(new SetPropUpgradeSlotData()
        {
            prop = new(owner.GetComponent<PropBehaviour>()),
            index = outputIndex,
            upgraded = true
        });
    }

    public float interactionTime()
    {
        // Fixed hold duration, which also sets the tween length in StartVisuals.
        return 1.0f;
    }

    public unsafe bool IsInteractable(InteractionMode interactionMode)
    {
        // Once upgraded, the slot can no longer be interacted with, whatever the inventory holds.
        return
            !owner.GetComponent<PropBehaviour>().propHandle.p->getUpgraded(outputIndex) &&
            ErrorMessage() == "";
    }

    public unsafe void HighlightOn()
    {
        // An upgraded slot shows no hologram; otherwise the hologram state reflects whether a
        // Socket is held.
        if (!owner.GetComponent<PropBehaviour>().propHandle.p->getUpgraded(outputIndex))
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
        if (addSystem == null)
            return;

        addSystem.Play();
        tween = DOTween.To(x => progress = x, 0.0f, 1.0f, interactionTime()).SetEase(Ease.OutQuad);
        tween.Play();
    }

    public void EndVisuals()
    {
        if (addSystem == null)
            return;

        addSystem.TriggerSubEmitter(0);
        ResetVisuals();
    }

    public void ResetVisuals()
    {
        if (addSystem == null)
            return;

        addSystem.Stop();
        tween.Kill();
        progress = 0f;
        UpdateVisuals();
    }

    public unsafe void UpdateVisuals()
    {
        if (addSystem == null)
            return;

        var emission = addSystem.emission;
        // Full progress gives a rate of 1000; halfway through the OutQuad tween, progress is
        // already 0.75, which gives 750.
        emission.rateOverTime = progress * 1000;
        var main = addSystem.main;
        Color color = Utils.HSVToRGB(progress * 120f, 1f, 1f);
        color.a = 0.5f;
        main.startColor = color;
        
        // Need to make sure this is after addSystem assignment
        GetComponentInChildren<UpgradeTTP>()?.gameObject.SetActive(!owner.GetComponent<PropBehaviour>().propHandle.p->getUpgraded(outputIndex));
    }

    public CrosshairStyle GetCrosshairStyle()
    {
        return CrosshairStyle.AddPart;
    }
}
