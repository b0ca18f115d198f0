/*
 * Builds a tooltip naming a fluid and listing every prop prototype that can output it. Create
 * scans all prop prototypes and walks each one's nodes and their connections, looking for an
 * output connection whose static item type is this fluid. The first match adds the prototype's
 * name and moves on to the next prototype. The Produced by section is added only when at least one
 * producer was found.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class FluidTooltip : TooltipElement
{
    private readonly Label _nameLabel;

    public FluidTooltip()
    {
        var headingRow = new VisualElement();
        headingRow.AddToClassList("tooltip-heading-row");

        _nameLabel = new Label() { name = "heading" };
        _nameLabel.AddToClassList("hudtext-large");
        headingRow.Add(_nameLabel);

        var subtitle = new Label { text = "FLUID" };
        subtitle.AddToClassList("tooltip-subtitle");
        headingRow.Add(subtitle);

        Add(headingRow);

        var iconPlaceholder = new VisualElement();
        iconPlaceholder.AddToClassList("tooltip-fluid-icon");
        Add(iconPlaceholder);

    }

    public static FluidTooltip Create(FluidPrototypeId fluidId)
    {
        var el = new FluidTooltip();
        el._nameLabel.text = FluidPrototypes.instance[fluidId].englishName;

        // Collect unique prop names that can produce this fluid
        var seenProps = new HashSet<PropPrototypeId>();
        var producers = new List<string>();
        foreach (var proto in PropPrototypes.instance.prototypes)
        {
            if (proto == null) continue;
            // Skips placeholder entries: a None id, an empty name or the literal name None.
            if (proto.id == PropPrototypeId.None || string.IsNullOrEmpty(proto.name) || proto.name == "None") continue;
            // Guards against a prototype id appearing twice in the list, so each producer is named
            // once.
            if (seenProps.Contains(proto.id)) continue;

            foreach (var node in proto.nodes)
            {
                bool producesFluid = false;
                foreach (var conn in node.connections)
                {
                    if (conn.connectionType == ConnectionPointType.Output &&
                        conn.staticItemType == fluidId)
                    {
                        producesFluid = true;
                        break;
                    }
                }
                if (producesFluid)
                {
                    producers.Add(proto.name);
                    seenProps.Add(proto.id);
                    // One producing node is enough, so the rest of this prototype's nodes are not
                    // scanned.
                    break;
                }
            }
        }

        // Producers appear in prototype-list order; with none, the tooltip holds only the heading
        // and icon.
        if (producers.Count > 0)
        {

            var producedByLabel = new Label { text = "Produced by:" };
            producedByLabel.AddToClassList("hudtext");
            producedByLabel.AddToClassList("tooltip-section-header");
            el.Add(producedByLabel);

            var list = new VisualElement();
            list.AddToClassList("tooltip-producers-list");
            foreach (var name in producers)
            {
                var pill = new Label { text = name };
                pill.AddToClassList("tooltip-producer-pill");
                list.Add(pill);
            }
            el.Add(list);
        }

        return el;
    }
}
