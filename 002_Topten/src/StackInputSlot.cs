/*
 * Shows and feeds the input stack of a vending machine prop. resetVisualization must run before
 * SetSlotMaxSize, because it builds the map from child quantity to step indicator that
 * SetSlotMaxSize searches. SetSlotMaxSize then shows one indicator, and SetAmount writes the
 * clamped amount to it. The prompt reads the prop's itemMaker input limit and count directly,
 * while Interact only queues InsertMakerInputData with no amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Part of a <see cref="Prop"/> that can be interacted with to dump items from the player into the prop.
/// </summary>
public class StackInputSlot : MachinePart, IInteractable
{
    // External Parameters
    public BaseIndicator hasItemIndicator;
    public BaseStepIndicator itemAmountIndicator;

    // Internal Parameters
    private Dictionary<int, BaseStepIndicator> stackIndicators;

    /// <summary>
    /// Capped at maxAmount by SetAmount; there is no lower bound.
    /// </summary>
    public int amount;
    public int maxAmount;

    public override void resetVisualization()
    {
        base.resetVisualization();

        stackIndicators = new Dictionary<int, BaseStepIndicator>();
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform childTransform = transform.GetChild(i);
            // Every child must be named with a distinct integer: a non-numeric name makes
            // int.Parse throw, and a repeated one makes Add throw.
            int quantity = int.Parse(childTransform.gameObject.name);
            stackIndicators.Add(quantity, childTransform.GetComponent<BaseStepIndicator>());
        }
    }

    public void SetAmount(int newAmount)
    {
        amount = Math.Min(newAmount, maxAmount);

        if (hasItemIndicator != null)
        {
            hasItemIndicator.SetState(amount > 0, false);
        }
        // Requires itemAmountIndicator to be set, either in the inspector or by SetSlotMaxSize.
        itemAmountIndicator.SetState(amount);
    }

    public unsafe void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        Prop* prop = owner.GetComponent<PropBehaviour>().propHandle.p;

        int maxAllowed = 0;
        int currentlyContains = 0;

        if (prop->prototypeId == PropPrototypeId.VendingMachine)
        {
            maxAllowed = prop->data.itemMaker.maxInput;
            currentlyContains = prop->data.itemMaker.inputCount;
        }
        else
        {
            SUtil.ReleaseAssert(false, "");
        }

        // Determine how much can actually be added
        int playerHas = PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium);
        // Example: a limit of 50 with 45 inside and 20 held by the player gives 5; a full stack or
        // an empty inventory gives 0 and disables the action.
        int canAbsorb = Math.Min(maxAllowed - currentlyContains, playerHas);
        if (canAbsorb == 0)
        {
            text = $"Insert {InventoryItemPrototypes.instance[InventoryItemPrototypeId.Obtainium].name}";
            actionEnabled = false;
            errorMessage = "";
            return;
        }

        text =
            $"Insert {InventoryItemPrototypes.instance[InventoryItemPrototypeId.Obtainium].name} x{canAbsorb}";
        actionEnabled = true;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        Debug.Log("Interacted with StackInput");
        PiperMain.p.game.inputActionManager.add(new InsertMakerInputData()
        {
            prop = new(owner.GetComponent<PropBehaviour>()),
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
        // The loop picks the indicator with the largest key not above newMax.
        for (int i = newMax; i > 0; i--)
        {
            if (stackIndicators.ContainsKey(i))
            {
                if (toTurnOn != null)
                    continue;
                toTurnOn = stackIndicators[i];
            }
        }

        // Example with children named 5, 10 and 20: newMax 12 picks 10, while newMax 3 or 0 finds
        // none and takes the dictionary's Last entry, which throws if there are no children.
        if (toTurnOn == null)
            toTurnOn = stackIndicators.Last().Value;

        itemAmountIndicator = toTurnOn;
        itemAmountIndicator.gameObject.SetActive(true);
        // Re-applies the current amount to the newly shown indicator.
        itemAmountIndicator.SetState(amount);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return true;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
