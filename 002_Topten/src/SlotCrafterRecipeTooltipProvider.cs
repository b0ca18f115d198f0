/*
 * Builds one recipe tooltip from the crafter's current recipe and keeps it in _tooltip;
 * updateTooltips changes nothing, so the shown recipe stays as first read.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System.Collections.Generic;

public class SlotCrafterRecipeTooltipProvider : MonoBehaviour, TooltipProvider
{
	public SlotCrafterBehavior crafter;

	private RecipeTooltip _tooltip = null;

	public List<VisualElement> createTooltips()
	{
		var recipe = SlotCrafterBehavior.GetCurrentRecipe(crafter.propHandle);
		_tooltip = RecipeTooltip.Create(recipe);
		var list = new List<VisualElement>();
		list.Add(_tooltip);
		return list;
	}

	public void updateTooltips()
	{
	}

}
