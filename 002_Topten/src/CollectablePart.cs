/*
 * Describes one removable piece of a multi-part prop: whether it can be taken off now, the reason
 * if not, its interaction label and tooltip, and a particle effect during removal. Collected flags
 * live in the owner's prop data behind MultiPartCollectable's handle, indexed by partIndex, and
 * per-part data comes from Constants.multiPartCollectableMap by prototype id and partIndex. Init
 * must run before any check, since the checks walk the nested parts it gathers. Interact passes
 * the part to the owner's CollectPart, and StartVisuals, EndVisuals and ResetVisuals drive a
 * progress value read by the particles and the tooltip.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UIElements;
using Unity.VisualScripting;

public class CollectablePart : MachinePart, IInteractable, IGetHighlighted, TooltipProvider {
    /// <summary>
    /// All CollectablePart components beneath this one, not just direct children; null until Init
    /// runs.
    /// </summary>
    private CollectablePart[] childParts;
    public int partIndex;
    private GameObject highlight;


    private Tween tween;
    public ParticleSystem collectedSystem;
    
    public CollectablePart RequiredPriorPart;

    public string verb = "Disassemble";
    public float collectTime = 0.25f;

    public float interactionTime() {
        return collectTime;
    }

    /// <summary>
    /// GetComponentsInChildren includes this object's own component, so it is filtered out;
    /// otherwise CanBeCollected would call itself.
    /// </summary>
    public void Init() {
        childParts = GetComponentsInChildren<CollectablePart>()
            .Where(c => c != this)
            .ToArray();
        highlight = GameObject.Find("Highlight");
    }

    public string GetPartName() {
        var multiPartC = owner.GetComponent<MultiPartCollectable>();
        PropPrototypeId id = multiPartC.PropPrototypeId;
        var dataObj = Constants.multiPartCollectableMap[id][partIndex];
        return dataObj.name;
    }

    /// <summary>
    /// Removable only when RequiredPriorPart, if set, is collected, every nested part is collected
    /// and passes this same check, and the part's research is unlocked.
    /// </summary>
    public unsafe bool CanBeCollected() {
        var multiPartC = owner.GetComponent<MultiPartCollectable>();
        PropPrototypeId id = multiPartC.PropPrototypeId;
        
        var dataObj = Constants.multiPartCollectableMap[id][partIndex];
        Prop* prop = owner.GetComponent<MultiPartCollectable>().propHandle.p;
        if (RequiredPriorPart != null) {
            if (!prop->data.multiPart.getCollected(RequiredPriorPart.partIndex))
                return false;
        }
        foreach (var child in childParts) {
            if (!prop->data.multiPart.getCollected(child.partIndex))
                return false;
            if (!child.CanBeCollected())
                return false;
        }

        if (!PiperMain.p.game.world.data.researchData.getUnlocked(dataObj.requiredResearchId))
            return false;
        return true;
    }

    /// <summary>
    /// Returns the first blocker in order: research, then RequiredPriorPart, then the first
    /// uncollected nested part. An empty string means nothing blocks, which GetPrimaryVerb and
    /// IsInteractable read as enabled.
    /// </summary>
    public unsafe string ErrorMessage() {
        var multiPartC = owner.GetComponent<MultiPartCollectable>();
        PropPrototypeId id = multiPartC.PropPrototypeId;
        var dataObj = Constants.multiPartCollectableMap[id][partIndex];

        if (!PiperMain.p.game.world.data.researchData.getUnlocked(dataObj.requiredResearchId))
            return $"Requires research {dataObj.requiredResearchId}";

        {
            Prop* prop = owner.GetComponent<MultiPartCollectable>().propHandle.p;
            if (RequiredPriorPart != null) {
                if (!prop->data.multiPart.getCollected(RequiredPriorPart.partIndex))
                    return StringUtility.FirstCharacterToUpper(RequiredPriorPart.GetPartName()) + " must be removed first";
            }
        }

        foreach (var child in childParts) {
            string innerErrorMessage = child.ErrorMessage();
            Prop* prop = owner.GetComponent<MultiPartCollectable>().propHandle.p;
            if (!prop->data.multiPart.getCollected(child.partIndex))
                return StringUtility.FirstCharacterToUpper(child.GetPartName()) + " must be removed first";
        }

        return "";
    }
    

    /// <summary>
    /// Empty if this part is already collected; otherwise this partIndex followed by the same call
    /// on each nested part that CanBeCollected accepts. For example, uncollected part 0 with an
    /// uncollected, collectible nested part 3 gives [0, 3].
    /// </summary>
    public unsafe List<int> GetCollectedIndexes() {
        Prop* prop = owner.GetComponent<MultiPartCollectable>().propHandle.p;
        List<int> result = new();
        if (prop->data.multiPart.getCollected(this.partIndex))
            return result;
        result.Add(partIndex);
        foreach (var child in childParts) {
            if (child.CanBeCollected()) {
                List<int> childResult = child.GetCollectedIndexes();
                result = result.Concat(childResult).ToList();
            }
        }
        return result;
    }
    
    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage) {
        var multiPartC = owner.GetComponent<MultiPartCollectable>();
        PropPrototypeId id = multiPartC.PropPrototypeId;
        var dataObj = Constants.multiPartCollectableMap[id][partIndex];
        text = verb + " " + PropPrototypes.instance[id].name + " " + StringUtility.FirstCharacterToUpper(dataObj.name);
        errorMessage = ErrorMessage();
        actionEnabled = errorMessage == "";
    }

    public void Interact(InteractionMode interactionMode) {
        owner.GetComponent<MultiPartCollectable>().CollectPart(this);
    }

    public bool IsInteractable(InteractionMode interactionMode) {
        return ErrorMessage() == "";
    }

    public void HighlightOn() {
    }

    public void HighlightOff() {
    }

    public GameObject GetGameObject() {
        return gameObject;
    }

    private TooltipElement _tooltip;

    /// <summary>
    /// Builds a new tooltip on each call, adding a needed-item line and an obtained-item line only
    /// when that item is not None.
    /// </summary>
    public List<VisualElement> createTooltips() {
        _tooltip = new TooltipElement();
        var multiPartC = owner.GetComponent<MultiPartCollectable>();
        PropPrototypeId id = multiPartC.PropPrototypeId;
        var dataObj = Constants.multiPartCollectableMap[id][partIndex];
        if (dataObj.neededItem != InventoryItemPrototypeId.None) {
            Label neededItemLabel = new Label();
            neededItemLabel.text = $"Requires 1x {dataObj.neededItem} to remove";
            neededItemLabel.AddToClassList("hudtext");
            _tooltip.Add(neededItemLabel);
        }

        if (dataObj.obtainedItem != InventoryItemPrototypeId.None) {
            Label obtainedItemLabel = new Label();
            obtainedItemLabel.text = $"Gives {dataObj.obtainedAmount}x {dataObj.obtainedItem} when removed";
            obtainedItemLabel.AddToClassList("hudtext");
            _tooltip.Add(obtainedItemLabel);
        }

        List<VisualElement> list = new List<VisualElement>();
        list.Add(_tooltip);
        return list;
    }

    /// <summary>
    /// Hides the tooltip while progress is above zero; does nothing before createTooltips has run.
    /// </summary>
    public void updateTooltips() {
        if (_tooltip != null)
            _tooltip.style.visibility = new StyleEnum<Visibility>((progress > 0f) ? Visibility.Hidden : Visibility.Visible);
    }


    /// <summary>
    /// Tweens progress from 0 to 1 over interactionTime with a quadratic ease-in; with collectTime
    /// 0.25, progress is 0.25 at 0.125 s.
    /// </summary>
    public void StartVisuals() {
        if (collectedSystem != null)
            collectedSystem.Play();
        tween = DOTween.To(setProgress, 0, 1f, interactionTime()).SetEase(Ease.InQuad);
        tween.Play();
        HighlightOff();
    }

    public void EndVisuals() {
        if (collectedSystem != null)
            collectedSystem.TriggerSubEmitter(0);
        ResetVisuals();
    }

    /// <summary>
    /// Also the last step of EndVisuals; zeroing progress and then refreshing drops the emission
    /// rate to zero.
    /// </summary>
    public void ResetVisuals() {
        if (collectedSystem != null)
            collectedSystem.Stop();
        tween.Kill();
        progress = 0f;
        UpdateVisuals();
    }

    private float progress = 0f;
    public int deconParticles = 300;

    public void UpdateVisuals() {
        if (collectedSystem == null)
            return;
        var emission = collectedSystem.emission;
        // Example: progress 0.5 with deconParticles 300 emits 150 per second, and the colour below
        // uses hue 60 at half alpha.
        emission.rateOverTime = progress * deconParticles;
        var main = collectedSystem.main;
        Color progressColor = Utils.HSVToRGB(progress * 120f, 1f, 1f);
        progressColor.a = 0.5f;
        main.startColor = progressColor;
    }

    private void setProgress(float x) => progress = x;

    public bool IsHighlightable(InteractionMode interactionMode) {
        return interactionMode is FingerInteraction;
    }

    /// <summary>
    /// True from the first nonzero tween step until ResetVisuals.
    /// </summary>
    public bool IsBeingInteractedWith() {
        return progress > 0f;
    }
}
