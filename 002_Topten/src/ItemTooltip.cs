/*
 * Builds a tooltip for an inventory item: the constructor lays out a heading with an ITEM
 * subtitle, an icon slot and a description label, and Create fills them from the item's prototype.
 */
using UnityEngine.UIElements;

public class ItemTooltip : TooltipElement
{
    private readonly Label _nameLabel;
    private readonly Label _descriptionLabel;

    public ItemTooltip()
    {
        var headingRow = new VisualElement();
        headingRow.AddToClassList("tooltip-heading-row");

        _nameLabel = new Label() { name = "heading" };
        _nameLabel.AddToClassList("hudtext-large");
        headingRow.Add(_nameLabel);

        var subtitle = new Label { text = "ITEM" };
        subtitle.AddToClassList("tooltip-subtitle");
        headingRow.Add(subtitle);

        Add(headingRow);

        var iconPlaceholder = new VisualElement();
        iconPlaceholder.AddToClassList("tooltip-item-icon");
        Add(iconPlaceholder);

        _descriptionLabel = new Label() { name = "description" };
        _descriptionLabel.AddToClassList("hudtext");
        Add(_descriptionLabel);
    }

    /// <summary>
    /// Element order is fixed by the constructor; Create only sets text and visibility.
    /// </summary>
    public static ItemTooltip Create(InventoryItemPrototypeId itemId)
    {
        var el = new ItemTooltip();
        var proto = InventoryItemPrototypes.instance[itemId];
        el._nameLabel.text = proto.name;
        el._descriptionLabel.text = proto.description;
        // A null or empty description hides the label entirely, so no blank line is left under the
        // icon.
        el._descriptionLabel.style.display =
            string.IsNullOrEmpty(proto.description) ? DisplayStyle.None : DisplayStyle.Flex;
        return el;
    }
}
