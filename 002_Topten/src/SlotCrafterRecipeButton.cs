using UnityEngine;

/// <summary>
/// Part of a <see cref="Prop"/> that acts as a button for switching what recipe a slot crafter part is set to.
/// </summary>
public class SlotCrafterRecipeButton : MachinePart, IInteractable, IGetHighlighted
{
    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = "Change Recipe";
        actionEnabled = true;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        // Switches the crafter's recipe, then marks the HUD tooltip dirty so the shown recipe does
        // not go stale.
        owner.GetComponent<SlotCrafterBehavior>().NextRecipe();
        FindAnyObjectByType<GameHud>().MarkTooltipDirty();
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        // With no recipe available, cycling would do nothing, so the button is disabled.
        return owner.GetComponent<SlotCrafterBehavior>().AnyRecipeAvailable();
    }

    public void HighlightOn()
    {
        // RecipeButton Highlight is 0th child
        transform.GetChild(0).gameObject.SetActive(true);
    }

    public void HighlightOff()
    {
        // RecipeButton Highlight is 0th child
        transform.GetChild(0).gameObject.SetActive(false);
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
