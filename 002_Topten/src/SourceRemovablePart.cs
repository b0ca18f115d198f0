/*
 * Represents a removable piece of a multi-part prop, whose removal is queued as a CollectPartData
 * for partIndex. Removal rules come from Constants.multiPartCollectableMap for the owner's
 * prototype and partIndex. ErrorMessage checks research and then whether the needed item is held,
 * and that result gates the verb, IsInteractable and the hologram state. The piece's active state
 * mirrors the prop's getCollected flag. While removal is held, a tween drives progress from 0 to 1
 * over removeTime; progress feeds the particles, hides the tooltip and answers
 * IsBeingInteractedWith.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// A <see cref="MachinePart"/> of a machine that can be removed, and provides a reward.
/// </summary>
public class SourceRemovablePart : MachinePart, IInteractable, IGetHighlighted, TooltipProvider
{
    /// <summary>
    /// Indexes both the prototype's collectable part list and the prop's multiPart collected flags.
    /// </summary>
    public int partIndex = 0;
    public float removeTime = 0.25f;

    public HologramObject highlightObject;

    // Removal effects
    public ParticleSystem takenSystem;
    private bool wasCollected;
    private float progress = 0f;
    private Tween tween;
    private TooltipElement _tooltip;
    /// <summary>
    /// Emission rate reached at full progress.
    /// </summary>
    public int deconParticles = 1000;

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = "Remove";
        errorMessage = ErrorMessage();
        actionEnabled = errorMessage == "";
    }

    public string ErrorMessage()
    {
        PropPrototypeId prototypeId = owner.GetComponent<PropBehaviour>().PropPrototypeId;
        // The owner's prototype needs an entry here with a part at partIndex.
        CollectablePartData collectablePartData = Constants.multiPartCollectableMap[prototypeId][partIndex];

        // Research not unlocked
        if (!PiperMain.p.game.world.data.researchData.getUnlocked(collectablePartData.requiredResearchId))
        {
            return $"Requires research {collectablePartData.requiredResearchId}";
        }

        // Checked only after research passes, and skipped when no item is needed; holding one of
        // the item is enough.
        if (collectablePartData.neededItem != InventoryItemPrototypeId.None &&
            PiperMain.p.game.world.data.inventory.getCount(collectablePartData.neededItem) == 0)
        {
            return $"Need 1x {collectablePartData.neededItem}";
        }

        return "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        PiperMain.p.game.inputActionManager.add(new CollectPartData()
        {
            prop = new(owner.GetComponent<PropBehaviour>()),
            partIndex = partIndex
        });
    }

    public float interactionTime()
    {
        return removeTime;
    }

    public override unsafe void resetVisualization()
    {
        base.resetVisualization();

        // A collected piece is deactivated, so it neither renders nor takes interaction until its
        // flag clears.
        gameObject.SetActive(
            !owner.GetComponent<PropBehaviour>().propHandle.p->data.multiPart.getCollected(partIndex));
        wasCollected = owner.GetComponent<PropBehaviour>().propHandle.p->data.multiPart.getCollected(partIndex);
    }

    public override unsafe void updateVisualization()
    {
        base.updateVisualization();

        bool collected = owner.GetComponent<PropBehaviour>().propHandle.p->data.multiPart.getCollected(partIndex);
        wasCollected = collected;
        gameObject.SetActive(!wasCollected);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return ErrorMessage() == "";
    }

    public void HighlightOn()
    {
        if (highlightObject != null)
        {
            highlightObject.HologramVisibility(true);
            // The hologram state reflects whether removal is currently allowed.
            highlightObject.SetState(ErrorMessage() == "");
        }
    }

    public void HighlightOff()
    {
        if (highlightObject != null)
            highlightObject.HologramVisibility(false);
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    // TOOLTIP
    public List<VisualElement> createTooltips()
    {
        // Kept in a field so updateTooltips can hide it; each call replaces the previous instance.
        _tooltip = new();

        PropPrototypeId prototypeId = owner.GetComponent<PropBehaviour>().PropPrototypeId;
        CollectablePartData collectablePartData = Constants.multiPartCollectableMap[prototypeId][partIndex];


        if (collectablePartData.neededItem != InventoryItemPrototypeId.None)
        {
            var label = new Label();
            label.text = "Requires 1x " + collectablePartData.neededItem.ToString() + " to remove";
            label.AddToClassList("hudtext");

            _tooltip.Add(label);
        }

        if (collectablePartData.obtainedItem != InventoryItemPrototypeId.None)
        {
            var label = new Label();
            label.text = "Gives " + collectablePartData.obtainedAmount + "x " +
                         collectablePartData.obtainedItem.ToString() + " when removed";
            label.AddToClassList("hudtext");

            _tooltip.Add(label);
        }

        List<VisualElement> toReturn = new List<VisualElement>();
        toReturn.Add(_tooltip);
        return toReturn;
    }

    public void updateTooltips()
    {
        if (_tooltip != null)
            _tooltip.style.visibility = new StyleEnum<Visibility>(progress > 0 ? Visibility.Hidden : Visibility.Visible);
    }

    public void StartVisuals()
    {
        takenSystem.Play();
        // InQuad starts slowly: halfway through removeTime, progress is only 0.25, which gives a
        // rate of 250 with the default deconParticles.
        tween = DOTween.To(x => progress = x, 0.0f, 1.0f, interactionTime()).SetEase(Ease.InQuad);
        tween.Play();

        // Hides the hologram for the duration of the hold.
        HighlightOff();
    }

    public void EndVisuals()
    {
        takenSystem.TriggerSubEmitter(0);
        // The sub-emitter burst fires before ResetVisuals stops the system and zeroes progress.
        ResetVisuals();
    }

    public void ResetVisuals()
    {
        takenSystem.Stop();
        tween.Kill();
        progress = 0f;
        UpdateVisuals();
    }

    public void UpdateVisuals()
    {
        var emission = takenSystem.emission;
        emission.rateOverTime = progress * deconParticles;
        var main = takenSystem.main;
        Color color = Utils.HSVToRGB(progress * 120f, 1f, 1f);
        color.a = 0.5f;
        main.startColor = color;
    }

    public bool IsHighlightable(InteractionMode interactionMode)
    {
        return interactionMode is FingerInteraction;
    }

    public bool IsBeingInteractedWith()
    {
        return progress > 0;
    }

    public CrosshairStyle GetCrosshairStyle()
    {
        return CrosshairStyle.DeconstructHold;
    }
}
