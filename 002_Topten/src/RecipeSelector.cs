/*
 * Shows one buyable item on a prop and queues its purchase. GetPrimaryVerb builds the prompt from
 * recipeToSet, checking research first and then comparing the Obtainium count against the cost.
 * Interact queues a BuyItemData only for vending machines and does nothing while state is Locked.
 * Update refreshes three child objects every sixth tick, staggered per instance, and
 * setOwnerRecipe stores a recipe and refreshes at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Part of a <see cref="Prop"/> for giving players a list of items they can buy/craft.
/// </summary>
public class RecipeSelector : MachinePart, IInteractable, TooltipProvider
{
    // Designer Parameters
    public RecipeState state = RecipeState.Unlocked;

    // Internal Parameters
    [NonSerialized] private InventoryItemPrototypeId
        ownerRecipe = InventoryItemPrototypeId.None; // Used to let the machine let the user know their chosen recipe.

    /// <summary>
    /// The item this selector offers; the verb, the visual update and the tooltip all look it up in
    /// InventoryItemPrototypes.
    /// </summary>
    public InventoryItemPrototypeId recipeToSet = InventoryItemPrototypeId.None;

    // External
    public GameObject lockedObject;
    public GameObject unlockedObject;
    public GameObject selectedObject;

    public unsafe void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        ItemRecipePrototype itemRecipe = InventoryItemPrototypes.instance[recipeToSet].recipe;
        string recipeName = InventoryItemPrototypes.instance[recipeToSet].name;

        // Research not unlocked
        if (!PiperMain.p.game.world.data.researchData.getUnlocked(itemRecipe.requiredResearch))
        {
            // Research is checked before cost, so an unresearched recipe shows this text even when
            // the player could afford it.
            text = $"Recipe not researched {itemRecipe.requiredResearch}";
            actionEnabled = false;
            errorMessage = "";
            return;
        }

        Prop* prop = owner.gameObject.GetComponent<PropBehaviour>().propHandle.p;

        // Example: a cost of 10 with 7 Obtainium disables the action, while exactly 10 allows the
        // craft because the test is strictly greater.
        if (InventoryItemPrototypes.instance[recipeToSet].recipe.cost >
            PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium))
        {
            text = $"Not enough Obtainium";
            actionEnabled = false;
            errorMessage = "";
            return;
        }

        text = "Craft " + recipeName;
        actionEnabled = true;
        errorMessage = "";
    }

    public unsafe void Interact(InteractionMode interactionMode)
    {
        // Only Locked blocks buying; Unlocked and Selected behave the same here.
        if (state == RecipeState.Locked)
            return;

        Prop* prop = owner.GetComponent<PropBehaviour>().propHandle.p;
        if (prop->prototypeId == PropPrototypeId.VendingMachine)
        {
            PiperMain.p.game.inputActionManager.add(new BuyItemData()
            {
                itemToBuy = recipeToSet
            });
        }
        else
        {
            SUtil.ReleaseAssert(false, "Shit");
        }
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return true;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    void Update()
    {
        // Only do the visual update every few ticks
        ulong everyXTicks = 6;

        // Staggers refreshes across instances: an object whose instance ID leaves remainder 2 mod
        // 6 refreshes on ticks 2, 8, 14 and so on, on every frame during such a tick. A negative
        // ID wraps when cast to ulong but still gives a fixed remainder.
        if ((ulong) gameObject.GetInstanceID() % everyXTicks != PiperMain.p.game.world.data.currentTick % everyXTicks)
            return;

        doVisualUpdate();
    }

    private void doVisualUpdate()
    {
        InventoryItemPrototype itemRecipe = InventoryItemPrototypes.instance[recipeToSet];

        bool isResearched = PiperMain.p.game.world.data.researchData.getUnlocked(itemRecipe.recipe.requiredResearch);
        bool doesHaveEnoughMats = itemRecipe.recipe.cost >
                                  PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium);

        // The locked visual shows exactly when the recipe's research is not unlocked.
        lockedObject.SetActive(!isResearched);
        unlockedObject.SetActive(isResearched & doesHaveEnoughMats);
        selectedObject.SetActive(isResearched && !doesHaveEnoughMats);
    }

    public void setOwnerRecipe(InventoryItemPrototypeId newRecipe)
    {
        ownerRecipe = newRecipe;
        // Refreshes immediately rather than waiting for the next matching tick.
        doVisualUpdate();
    }

    public List<VisualElement> createTooltips()
    {
        // A new tooltip is built on each call, which is why updateTooltips has nothing to keep in
        // sync.
        TooltipElement tooltipElement = new TooltipElement();
        InventoryItemPrototypes.instance.addItemTooltip(tooltipElement, recipeToSet, true, true, true);
        List<VisualElement> toReturn = new List<VisualElement>();
        toReturn.Add(tooltipElement);
        return toReturn;
    }

    public void updateTooltips()
    {
        // Don't need to update anything
    }

    // Indicate States
    public enum RecipeState : int
    {
        Locked = 0,
        Unlocked = 1,
        Selected = 2
    }
}
