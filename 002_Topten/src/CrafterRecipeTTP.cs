/*
 * Supplies a tooltip for the linked crafter's current recipe; createTooltips returns one element,
 * and updateTooltips does nothing.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System.Collections.Generic;

public class CrafterRecipeTTP : MonoBehaviour, TooltipProvider
{
	public SlotCrafterBehavior crafter;

	public List<VisualElement> createTooltips()
	{
		var recipe = SlotCrafterBehavior.GetCurrentRecipe(crafter.propHandle);
		var list = new List<VisualElement>();
		list.Add(RecipeTooltip.Create(recipe));
		return list;
	}

	public void updateTooltips()
	{
	}

}
