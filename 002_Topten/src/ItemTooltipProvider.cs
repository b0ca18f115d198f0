/*
 * Builds a single item tooltip for itemToShow, which defaults to None; updateTooltips leaves the
 * created tooltip unchanged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class ItemTooltipProvider : MonoBehaviour, TooltipProvider
{

    public InventoryItemPrototypeId itemToShow = InventoryItemPrototypeId.None; 

    public List<VisualElement> createTooltips()
    {
        var list = new List<VisualElement>();
        list.Add(ItemTooltip.Create(itemToShow));
        
        return list;
    }

    public void updateTooltips()
    {
    }
}
