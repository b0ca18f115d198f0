/*
 * Presents a slot-crafter prop. It reads the recipe and timing from the prop's data through
 * propHandle and shows only the child under "Recipes" whose name matches the current recipe. It
 * also drives the progress indicator and fills the tooltips. Player actions are queued through
 * inputActionManager as input actions, so the prop's data changes only when those actions are
 * processed. The recipe list is filled only for the Fabricator prototype, from the keys of
 * Constants.fabricatorRecipes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class SlotCrafterBehavior : AnimatedMachineBehaviour {
    /// <summary>
    /// Filled only by UpdateRecipeSetup, and only for a Fabricator; for other prototypes it is
    /// never assigned here.
    /// </summary>
    protected List<InventoryItemPrototypeId> recipes; 
    protected int recipeIndex = 0;
    public BaseContinuousIndicator progressIndicator;
    protected SlotCrafterBehavior(PropPrototypeId propPrototypeId) : base(propPrototypeId) {}

    public override void resetVisualisation(bool isNewlyPlacedByPlayer) {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        UpdateRecipeSetup();
    }



    unsafe void UpdateRecipeSetup() {
        if (PropPrototypeId == PropPrototypeId.Fabricator) { 
            recipes = Constants.fabricatorRecipes.Keys.ToList(); 
            // The index is derived again from the prop's stored recipe on every refresh. A local
            // NextRecipe change is therefore replaced by the prop's value until the queued action
            // is applied.
            recipeIndex = recipes.IndexOf((*propHandle.p).data.slotCrafter.recipe);
        } 
        
        for (int i = 0; i < transform.Find("Recipes").transform.childCount; i++) {
            GameObject child = transform.Find("Recipes").transform.GetChild(i).gameObject;
            // Only the child whose name equals the recipe id's enum name stays active, and every
            // other child is hidden.
            child.SetActive(child.name == recipes[recipeIndex].ToString());
        }
    }

    public void InteractWithSlot(int slotIndex) {
        // The prop is identified by PropNetworkIdentifier, and only the slot index is sent; the
        // prop's data is not changed here.
        PiperMain.p.game.inputActionManager.add(new SlotCrafterSlotInteractionData { prop = new PropNetworkIdentifier(this), slotIndex = slotIndex });
    }

    public void SuperInteraction() {
        PiperMain.p.game.inputActionManager.add(new SlotCrafterSuperSlotInteractionData { prop = new PropNetworkIdentifier(this) });
    }

    public void NextRecipe() {
        // Wraps around: with three recipes, index 2 steps to 0.
        recipeIndex = (recipeIndex + 1) % recipes.Count;
        PiperMain.p.game.inputActionManager.add(new SlotCrafterChangeRecipeData { prop = new PropNetworkIdentifier(this), recipe = recipes[recipeIndex] });
    }

    public override unsafe void updateVisualisation() { 
        base.updateVisualisation();
        UpdateRecipeSetup();

        if (progressIndicator == null) return;
        float progress = 0;

        // A nextMakeTick of UInt64.MaxValue means nothing is scheduled, and progress stays 0.
        if ((*propHandle.p).data.slotCrafter.nextMakeTick < UInt64.MaxValue) {
            int craftTime = Constants.fabricatorRecipes[(*propHandle.p).data.slotCrafter.recipe].craftTime;
            ulong ticksRemaining = (*propHandle.p).data.slotCrafter.nextMakeTick - PiperMain.p.game.world.data.currentTick;
            // Remaining ticks over craft time, so the value falls toward 0 as the make tick nears.
            // With a craft time of 100 and 25 ticks left, it is 0.25.
            progress = (float)ticksRemaining / craftTime;
        }
        
        progressIndicator.SetState(progress);
    }

    protected override unsafe bool IsConnected() {
        // Counts as connected when node 0 of the prop is satisfied.
        return (*(*propHandle.p).getNode(0).p).satisfied;
    }

    protected override unsafe bool IsSatisfied() {
        bool hasItems = false;
        // Needs at least one slot that has input but no output, as well as a connection.
        for (int i = 0; i < (int)(*propHandle.p).data.slotCrafter.slotCount; i++) {
            if ((*propHandle.p).data.slotCrafter.getInput(i) && !(*propHandle.p).data.slotCrafter.getOutput(i)) hasItems = true;
        }
        return IsConnected() && hasItems;
    }

    public bool AnyRecipeAvailable() {
        return true;
    }

    
    /// <summary>
    /// Gives null for any prototype other than Fabricator.
    /// </summary>
    public static unsafe SlotCrafterRecipe GetCurrentRecipe(PropHandle propHandle) {
        if ((*propHandle.p).prototypeId == PropPrototypeId.Fabricator) {
            return Constants.fabricatorRecipes[(*propHandle.p).data.slotCrafter.recipe];
        }
        return null;
        
    }

    #region ToolTips
    
    public override List<VisualElement> createTooltips() {
        List<VisualElement> roots = base.createTooltips();
        PropBehaviour.addActiveStatusTooltip(_propTooltip);
        
        {
            VisualElement rule = new VisualElement();
            rule.AddToClassList("tooltip-rule");
            _propTooltip.extraContent.Add(rule);
        }
        {
            Label label = new Label { text = $"Currently crafting:" };
            label.AddToClassList("hudtext");
            label.AddToClassList("tooltip-section-header");
            _propTooltip.extraContent.Add(label);
        }
        {
            // This name, like "crafting-timer" below, is how updateTooltips finds the label again.
            Label label = new Label { name = "crafting-item"};
            label.AddToClassList("hudtext");
            _propTooltip.extraContent.Add(label);
        }
        {
            Label label = new Label{ name = "crafting-timer"};
            label.AddToClassList("hudtext");
            _propTooltip.extraContent.Add(label);
        }
        PropBehaviour.addFluidOnlyNeedTooltip(propHandle, _propTooltip, true);
        
        var recipeTooltip = RecipeTooltip.Create(GetCurrentRecipe(propHandle));
        // The recipe tooltip is added only when Create returns something.
        if (recipeTooltip != null) roots.Add(recipeTooltip);
        
        return roots;
    }

    public override unsafe void updateTooltips() {
        base.updateTooltips();
        // The Active or Inactive status reflects node 0 alone, not the item check in IsSatisfied.
        bool hasPower = (*(*propHandle.p).getNode(0).p).satisfied;
        // --> UI boilerplate start <--
        StatusElement status = _propTooltip?.Q<StatusElement>("satisfied");
        if (status != null) {
            status.status = hasPower ? "Active" : "Inactive";
            status.SetCorrectness(hasPower);
        }
        
        Label recipe = _propTooltip?.extraContent.Q<Label>("crafting-item");
        if (recipe != null) {
            SlotCrafterRecipe details = GetCurrentRecipe(propHandle);
            InventoryItemPrototype item = InventoryItemPrototypes.instance[details.outputId];
            // Shows the output item's name and amount, for example "Name x2".
            recipe.text = $"{item.name} x{details.outputAmount}";
        }
        
        Label timer = _propTooltip?.extraContent.Q<Label>("crafting-timer");
        if (timer != null) {
            timer.text = FormatTimeRemaining(propHandle);
        }
        
        // --> UI boilerplate end <--
        PropBehaviour.updateFluidOnlyNeedTooltip(propHandle, _propTooltip);
    }
    
    private static unsafe string FormatTimeRemaining(PropHandle propHandle) {
        if ((*propHandle.p).data.slotCrafter.nextMakeTick >= UInt64.MaxValue) return "Idle";
        
        ulong ticksRemaining = (*propHandle.p).data.slotCrafter.nextMakeTick - PiperMain.p.game.world.data.currentTick;
        // Remaining ticks converted to seconds and shown with one decimal place.
        float seconds = (float)ticksRemaining / Constants.TICKS_PER_SECOND;
        return $"Ready in {seconds:F1}s";
    }
    #endregion
}
