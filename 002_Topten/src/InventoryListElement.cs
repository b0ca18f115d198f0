/*
 * Holds a header label and InventoryItemElement children, and passes reset, update and name-toggle
 * calls on to every item found below it. The header stays hidden until UpdateElement finds at
 * least one item.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class InventoryListElement : VisualElement
{

    Label header;

    private bool namesDisplayed = true;
    public InventoryListElement(){
        header = new Label { text = "INVENTORY"};
        header.AddToClassList("inventory-header");
        header.style.display = DisplayStyle.None;
        this.Add(header);
    }

    public void ResetElement()
    {
        var inventoryItems = Query<InventoryItemElement>().Build();
        foreach (InventoryItemElement item in inventoryItems)
        {
            // Only item elements are removed; the header stays in place.
            Remove(item);
        }
    }

    public void UpdateElement()
    {
        var inventoryItems = Query<InventoryItemElement>().Build();

        bool stateVisible = false;
        foreach (InventoryItemElement item in inventoryItems)
        {
            item.UpdateItem();
            stateVisible = true;
        }

        header.style.display = stateVisible ? DisplayStyle.Flex : DisplayStyle.None;
    }

    public void ToggleNames()
    {
        // The flag flips, and the new state is applied only to the items present at this call.
        namesDisplayed = !namesDisplayed;

        var inventoryItems = Query<InventoryItemElement>().Build();
        foreach (InventoryItemElement item in inventoryItems)
        {
            item.SetNameVisibility(namesDisplayed);
        }
    }

    public new class UxmlFactory : UxmlFactory<InventoryListElement> { }


}
