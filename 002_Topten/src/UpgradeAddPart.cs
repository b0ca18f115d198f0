using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class UpgradeAddPart : MachinePart, IInteractable, IGetHighlighted
{
    public int upgradeIndex = 0;
    public HologramObject highlight;

    //Data
    private bool allowedVisable = false;
    public float upgradeTime = 1f;

    //Visual elements
    private Tween tween;
    private float progress;
    public ParticleSystem addSystem;


    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = "Upgrade";
        errorMessage = ErrorMessage();
        // The action is enabled only when ErrorMessage returns the empty string.
        actionEnabled = errorMessage == "";
    }
    /// <summary>
    /// Research is checked before items, so a locked slot reports the research even when items are
    /// also missing.
    /// </summary>
    public string ErrorMessage()
    {
        // Reads the slot rules from the owner prop's prototype. upgradeIndex must be a valid index
        // into that prototype's upgradeSlots.
        UpgradeSlotPrototype prot = PropPrototypes.instance[owner.GetComponent<PropBehaviour>().PropPrototypeId].upgradeSlots[upgradeIndex];
        if (prot.researchId != ResearchId.None)
        {
            if (!PiperMain.p.game.world.data.researchData.getUnlocked(prot.researchId))
            {
                Constants.researchDescriptions.TryGetValue(prot.researchId, out var data);
                // Falls back to the enum name when the research has no description entry.
                return "Requires research: " + (data?.name ?? prot.researchId.ToString());
            }
        }
        if (prot.itemType == InventoryItemPrototypeId.None)
            return "";
        string itemName = InventoryItemPrototypes.instance[prot.itemType].name;
        // Needs at least itemQuantity of the item in inventory. The items are not removed here.
        if (PiperMain.p.game.world.data.inventory.getCount(prot.itemType) < prot.itemQuantity)
            return string.Format("Need {0}x {1}", prot.itemQuantity, itemName);
        return "";

    }
    public void Interact(InteractionMode interactionMode)
    {
        // Queues the upgrade as an input action rather than applying it directly.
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
        // Already-upgraded slots are never interactable, whatever ErrorMessage says.
        return !owner.GetComponent<PropBehaviour>().propHandle.p->getUpgraded(upgradeIndex) && ErrorMessage() == "";
    }

    public unsafe void HighlightOn()
    {
        if (!owner.GetComponent<PropBehaviour>().propHandle.p->getUpgraded(upgradeIndex))
        {
            highlight.HologramVisibility(true);
            // The hologram state is true only when the upgrade can be done now.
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
        // Drives progress linearly from 0 to 1 over upgradeTime seconds.
        tween = DOTween.To(fv, 0, 1, interactionTime()).SetEase(Ease.Linear);
        tween.Play();
    }
    public void EndVisuals()
    {
        if (addSystem == null) return;
        addSystem.TriggerSubEmitter(0);
        ResetVisuals();
    }
    public void ResetVisuals()
    {
        if (addSystem == null) return;
        addSystem.Stop();
        // Stops the tween so it can no longer write progress after the reset.
        tween.Kill();
        progress = 0f;
        UpdateVisuals();
    }
    public unsafe void UpdateVisuals()
    {
        // Hides the part once its slot is upgraded, even while visibility is allowed.
        gameObject.SetActive(allowedVisable && !owner.GetComponent<PropBehaviour>().propHandle.p->getUpgraded((int)upgradeIndex));
        if (addSystem == null) return;
        var emission = addSystem.emission;
        // Emission rises from 0 to 1000 per second over the interaction.
        emission.rateOverTime = progress * 1000f;
        var inittialColor = addSystem.main;
        // Hue goes from 0 to 120 as progress goes from 0 to 1; at halfway it is hue 60.
        var newcol = Utils.HSVToRGB(progress * 120, 1, 1);
        newcol.a = 0.5f;
        inittialColor.startColor = newcol;

    }
    private void fv(float x) => progress = x;

    void OnDisable()
    {
        if (addSystem == null) return;
        addSystem.Clear();
        addSystem.Stop();
    }

    public void SetAllowVisibility(bool state)
    {
        allowedVisable = state;
        UpdateVisuals();
    }

    public CrosshairStyle GetCrosshairStyle()
    {
        return CrosshairStyle.AddPart;
    }
}
