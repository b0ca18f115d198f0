/*
 * Presents one input/output slot of a slot crafter prop, indexed by _editorOnlySlotIndex. The
 * label and the child visuals are read from the prop's slotCrafter data. Interaction forwards to
 * the owning SlotCrafterBehavior, either for this slot or, while LeftControl is held, for its
 * superfill action.
 */
using UnityEngine;

/// <summary>
/// Part of a <see cref="Prop"/> for giving players a slot that can be inserted/extracted from.
/// </summary>
public class SlotCrafterSlot : MachinePart, IInteractable
{
    public unsafe void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        Prop* prop = owner.GetComponent<SlotCrafterBehavior>().propHandle.p;
        bool slotFull = prop->data.slotCrafter.getInput(_editorOnlySlotIndex);
        bool outputFull = prop->data.slotCrafter.getOutput(_editorOnlySlotIndex);

        // Display recipe name
        SlotCrafterRecipe recipe = Constants.fabricatorRecipes[prop->data.slotCrafter.recipe];
        // Precedence: holding LeftControl overrides everything, a full output overrides the input
        // text, and only then does the input state choose between Take and Put.
        text = slotFull
            ? $"Take {recipe.inputAmount}x {recipe.inputId}"
            : $"Put {recipe.inputAmount}x {recipe.inputId}";

        if (outputFull)
            text = $"Take {recipe.outputAmount}x {recipe.outputId}";
        
        // Uses the same key check as Interact, so the label matches what a click will do.
        if (Input.GetKey(KeyCode.LeftControl))
            text = "Superfill";

        actionEnabled = true;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        if (Input.GetKey(KeyCode.LeftControl))
        {
            owner.GetComponent<SlotCrafterBehavior>().SuperInteraction();
        }
        else
            owner.GetComponent<SlotCrafterBehavior>().InteractWithSlot(_editorOnlySlotIndex);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return true;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    /// <summary>
    /// Changes the appearance of the slot based on whether it is full.
    /// </summary>
    public override unsafe void updateVisualization()
    {
        base.updateVisualization();

        Prop* prop = owner.GetComponent<SlotCrafterBehavior>().propHandle.p;

        bool slotFull = prop->data.slotCrafter.getInput(_editorOnlySlotIndex);
        bool outputFull = prop->data.slotCrafter.getOutput(_editorOnlySlotIndex);

        // Requires children named Output and Input; Find returns null for a missing name and this
        // call then throws.
        transform.Find("Output").gameObject.SetActive(outputFull);
        transform.Find("Input").gameObject.SetActive(slotFull);
    }

    // Editor
    public int _editorOnlySlotIndex = 0;
}
