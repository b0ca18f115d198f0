/*
 * Shows the output stacks of a refreshable prop and queues taking one of them. The prop's
 * refreshable data holds one getCollected flag per stack, up to maxAmount. GetPrimaryVerb counts
 * the set flags, and Interact queues CollectPartData for the lowest set index. On the indicator
 * side, resetVisualization maps child names to step indicators, SetSlotMaxSize picks one, and
 * SetAmount feeds it the clamped amount, which also decides IsInteractable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Part of a <see cref="Prop"/> that can be interacted with to extract a stack of items.
/// </summary>
public class StackOutputSlot : MachinePart, IInteractable
{
    public BaseIndicator hasItemIndicator;
    public BaseStepIndicator itemAmountIndicator;

    private Dictionary<int, BaseStepIndicator> stackIndicators;

    public int amount;
    public int maxAmount;

    public override void resetVisualization()
    {
        base.resetVisualization();

        stackIndicators = new Dictionary<int, BaseStepIndicator>();
        // NOTE: The child names of the step indicators MUST contain the quantity the indicator represents.
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform childTransform = transform.GetChild(i);
            int quantity = int.Parse(childTransform.gameObject.name);
            // A repeated child name makes Add throw.
            stackIndicators.Add(quantity, childTransform.GetComponent<BaseStepIndicator>());
        }
    }

    public void SetAmount(int newAmount)
    {
        // Example: maxAmount 20 with newAmount 25 stores 20, which makes IsFull true.
        amount = Math.Min(newAmount, maxAmount);
        
        if (hasItemIndicator != null)
        {
            hasItemIndicator.SetState(amount > 0, false);
        }
        // Null-checked, so SetAmount may run before SetSlotMaxSize has chosen an indicator.
        if (itemAmountIndicator != null)
            itemAmountIndicator.SetState(amount);
    }

    public bool IsFull()
    {
        return amount == maxAmount;
    }

    public void ClearToInventory()
    {
    }

    public unsafe void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        Prop* prop = owner.GetComponent<PropBehaviour>().propHandle.p;

        string itemNameAll = InventoryItemPrototypes.instance[prop->data.refreshable.givenItem].name;

        // Find how many are available
        int totalAvailable = 0;
        for (int i = 0; i < prop->data.refreshable.maxAmount; i++)
        {
            if (prop->data.refreshable.getCollected(i))
                totalAvailable++;
        }

        if (totalAvailable > 0)
        {
            // The label shows amountPerPull, not the number of available stacks; the count only
            // chooses between the enabled and disabled texts.
            text = $"Take {itemNameAll} x{prop->data.refreshable.amountPerPull}";
            actionEnabled = true;
            errorMessage = "";
        }
        else
        {
            text = "Take " + itemNameAll + " x0";
            actionEnabled = false;
            errorMessage = "";
        }
    }

    public unsafe void Interact(InteractionMode interactionMode)
    {
        Prop* prop = owner.GetComponent<PropBehaviour>().propHandle.p;

        int collectedStackIndex = -1;
        // Determines which stack to collect from
        for (int i = 0; i < prop->data.refreshable.maxAmount; i++)
        {
            // Example: with maxAmount 3 and flags false, true, true, the loop stops at 1, so
            // stacks are taken lowest index first.
            if (prop->data.refreshable.getCollected(i))
            {
                collectedStackIndex = i;
                break;
            }
        }

        Debug.Log($"Collecting {collectedStackIndex}");
        // When no flag is set the index stays at -1, and nothing is queued.
        if (collectedStackIndex == -1)
            return;

        PiperMain.p.game.inputActionManager.add(new CollectPartData()
        {
            prop = new(owner.GetComponent<PropBehaviour>()),
            partIndex = collectedStackIndex
        });
    }

    public void SetSlotMaxSize(int newMax)
    {
        maxAmount = newMax;

        // Turn off all indicators
        foreach (var stackIndicatorPair in stackIndicators)
        {
            stackIndicatorPair.Value.gameObject.SetActive(false);
        }

        // Find the index containing the number and display that instead
        BaseStepIndicator toTurnOn = null;
        // Keeps the indicator with the largest key not above newMax; without one it falls back to
        // the last entry.
        for (int i = newMax; i > 0; i--)
        {
            if (stackIndicators.ContainsKey(i))
            {
                if (toTurnOn != null)
                    continue;
                toTurnOn = stackIndicators[i];
            }
        }

        // Example with children named 5, 10 and 20: newMax 25 picks 20 and skips smaller keys
        // through continue, while newMax 4 finds none and falls back here.
        if (toTurnOn == null)
            toTurnOn = stackIndicators.Last().Value;

        itemAmountIndicator = toTurnOn;
        itemAmountIndicator.gameObject.SetActive(true);
        itemAmountIndicator.SetState(amount);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        // Based on the locally stored amount, not on the prop flags that GetPrimaryVerb reads.
        return amount > 0;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
