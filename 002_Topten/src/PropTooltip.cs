/*
 * Builds a tooltip for a placed prop from its prototype: the name, the upper-cased descriptive
 * type as subtitle, an optional cost line and an optional description. The constructor fixes the
 * element order, Create fills in the text and hides the optional lines, and extraContent is an
 * empty public container at the bottom that callers can append their own elements to.
 */
using UnityEngine.UIElements;

public class PropTooltip : TooltipElement
{
    private readonly Label      _nameLabel;
    private readonly Label      _subtitleLabel;
    private readonly Label      _costLabel;
    private readonly Label      _descriptionLabel;
    public  readonly VisualElement extraContent;

    public PropTooltip()
    {
        var headingRow = new VisualElement();
        headingRow.AddToClassList("tooltip-heading-row");

        _nameLabel = new Label() { name = "heading" };
        _nameLabel.AddToClassList("hudtext-large");
        headingRow.Add(_nameLabel);

        _subtitleLabel = new Label();
        _subtitleLabel.AddToClassList("tooltip-subtitle");
        headingRow.Add(_subtitleLabel);

        Add(headingRow);

        _costLabel = new Label();
        _costLabel.AddToClassList("hudtext");
        _costLabel.AddToClassList("tooltip-prop-cost");
        Add(_costLabel);

        _descriptionLabel = new Label() { name = "description" };
        _descriptionLabel.AddToClassList("hudtext");
        Add(_descriptionLabel);

        extraContent = new VisualElement();
        extraContent.AddToClassList("tooltip-prop-extra");
        Add(extraContent);
    }

    public static unsafe PropTooltip Create(PropHandle propHandle, bool showCost = false, bool showDescription = false)
    {
        var el = new PropTooltip();
        var prototype = PropPrototypes.instance[(*propHandle.p).prototypeId];

        el._nameLabel.text = prototype.name;
        el._subtitleLabel.text = prototype.descriptiveType.ToUpper();
        el._costLabel.text = $"{prototype.craftCost} Obtainium";
        // Cost shows only when requested and positive; with showCost true but a craftCost of 0 the
        // line stays hidden.
        el._costLabel.style.display = (showCost && prototype.craftCost > 0) ? DisplayStyle.Flex : DisplayStyle.None;
        // Text is set even when hidden, with null turned into an empty string; visibility needs
        // both the flag and a non-empty description.
        el._descriptionLabel.text = prototype.description ?? "";
        el._descriptionLabel.style.display = (showDescription && !string.IsNullOrEmpty(prototype.description)) ? DisplayStyle.Flex : DisplayStyle.None;

        return el;
    }
}
