/*
 * Shows a maker's output as one continuous fill and takes all of it in one interaction. SetAmount
 * clamps the amount, drives the fill fraction and disables the collider at zero. Interact queues
 * CollectMakerOutputData, clears the HUD tooltip, bursts particles sized by the current amount,
 * and then zeroes the local amount without waiting for the queued action.
 */
using System;
using UnityEngine;

/// <summary>
/// Part of a <see cref="Prop"/> that can be interacted with to extract all its items at once.
/// </summary>
public class StackOutputSlotContinuous : MachinePart, IInteractable
{
    public BaseIndicator hasItemIndicator;
    public BaseContinuousIndicator itemAmountContinuousIndicator;
    public ParticleSystem collectedSystem;

    public int amount;
    public int maxAmount;
    public InventoryItemPrototypeId containedItem;

    public void SetAmount(int newAmount)
    {
        amount = Math.Min(newAmount, maxAmount);
        
        if (hasItemIndicator != null)
        {
            hasItemIndicator.SetState(amount > 0, false);
        }

        if (itemAmountContinuousIndicator != null)
            itemAmountContinuousIndicator.SetState((float) amount / maxAmount);

        // Disable collider if we hit 0 since it now won't do anything
        GetComponent<Collider>().enabled = (amount > 0);
    }

    public bool IsFull()
    {
        return amount == maxAmount;
    }

    public void ClearToInventory()
    {
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        InventoryItemPrototype proto = InventoryItemPrototypes.instance[containedItem];
        text = $"Take {proto.name} x{amount}";
        actionEnabled = true;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        PiperMain.p.game.inputActionManager.add(new CollectMakerOutputData()
        {
            prop = new(owner.GetComponent<PropBehaviour>()),
        });
        
        // Fix tooltip so it updates it self
        FindAnyObjectByType<GameHud>().ClearTooltip();

        if (collectedSystem != null)
        {
            // Bursts ten particles per item, so taking 7 items emits 70; this must run before
            // SetAmount(0), or the burst would be empty.
            collectedSystem.emission.SetBurst(0,
                new ParticleSystem.Burst(0f, 10 * amount));
            collectedSystem.Play();
        }

        SetAmount(0);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        // Matches the collider rule in SetAmount: there is nothing to take at zero.
        return amount > 0;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public override void resetVisualization()
    {
        base.resetVisualization();
    }
}
