/*
 * Builds a tooltip for a pipe whose title and body both come from the fluid type currently carried
 * at the connection's a end. Create and Update share Refresh, so calling Update again re-reads the
 * fluid and rewrites both labels.
 */
using UnityEngine.UIElements;

public class PipeTooltip : TooltipElement
{
    private readonly Label _nameLabel;
    private readonly Label _fluidLabel;

    public PipeTooltip()
    {
        var headingRow = new VisualElement();
        headingRow.AddToClassList("tooltip-heading-row");

        _nameLabel = new Label() { name = "heading" };
        _nameLabel.AddToClassList("hudtext-large");
        headingRow.Add(_nameLabel);

        Add(headingRow);

        var iconPlaceholder = new VisualElement();
        iconPlaceholder.AddToClassList("tooltip-fluid-icon");
        Add(iconPlaceholder);

        _fluidLabel = new Label() { name = "description" };
        _fluidLabel.AddToClassList("hudtext");
        Add(_fluidLabel);
    }

    public static PipeTooltip Create(ConnectionPair connection)
    {
        var el = new PipeTooltip();
        el.Refresh(connection);
        return el;
    }

    public void Update(ConnectionPair connection)
    {
        Refresh(connection);
    }

    private unsafe void Refresh(ConnectionPair connection)
    {
        // Only endpoint a is read; the fluid's English name feeds both labels, so a name X gives
        // "X Pipe" and "Fluid: X".
        var fluidType = (*connection.a.p).currentItemType;
        var fluidName = FluidPrototypes.instance[fluidType].englishName;
        _nameLabel.text = $"{fluidName} Pipe";
        _fluidLabel.text = $"Fluid: {fluidName}";
    }
}
