/*
 * Builds a tooltip describing one crafter recipe in a single Create call with no later refresh: a
 * heading with output item and amount, the output's description if any, a divider, then label and
 * value rows for cost, optional fluid and craft time. AddStatRow appends each row at the end of
 * the tooltip, so rows appear in the order they are added.
 */
using UnityEngine.UIElements;

public class RecipeTooltip : TooltipElement
{
    public static RecipeTooltip Create(SlotCrafterRecipe recipe)
    {
        var el = new RecipeTooltip();
        el.AddToClassList("crafter-recipe-panel");

        var outputProto = InventoryItemPrototypes.instance[recipe.outputId];
        var costProto   = InventoryItemPrototypes.instance[recipe.inputId];

        // ── Heading row ──────────────────────────────────────────────────────
        var headingRow = new VisualElement();
        headingRow.AddToClassList("crafter-recipe-heading-row");

        var heading = new Label() { name = "heading" };
        // For example, an output named Plate with outputAmount 2 reads "Plate x2".
        heading.text = $"{outputProto.name} x{recipe.outputAmount}";
        heading.AddToClassList("hudtext-large");
        headingRow.Add(heading);

        var subtitle = new Label { text = "RECIPE" };
        subtitle.AddToClassList("tooltip-subtitle");
        headingRow.Add(subtitle);

        el.Add(headingRow);

        // ── Output description ───────────────────────────────────────────────
        if (!string.IsNullOrEmpty(outputProto.description))
        {
            var desc = new Label() { name = "description" };
            desc.text = outputProto.description;
            desc.AddToClassList("hudtext");
            el.Add(desc);
        }

        // ── Divider ──────────────────────────────────────────────────────────
        var rule = new VisualElement();
        rule.AddToClassList("tooltip-rule");
        el.Add(rule);

        // ── Stat rows ────────────────────────────────────────────────────────
        el.AddStatRow("Cost:", $"{costProto.name} x{recipe.inputAmount}");
        if (recipe.requiredFluid != FluidPrototypeId.None)
            el.AddStatRow("Fluid:", recipe.requiredFluid.ToString());
        // craftTime is in ticks; the float division keeps the fraction until F0 rounds it, so at
        // 60 ticks per second 200 ticks gives 3.33 and shows as 3s.
        var craftSeconds = recipe.craftTime / (float)Constants.TICKS_PER_SECOND;
        el.AddStatRow("Craft time:", $"{craftSeconds:F0}s");

        return el;
    }

    private void AddStatRow(string label, string value)
    {
        var row = new VisualElement();
        row.AddToClassList("crafter-recipe-stat");

        var statLabel = new Label { name = "stat-label" };
        statLabel.text = label;
        row.Add(statLabel);

        var statValue = new Label { name = "stat-value" };
        statValue.text = value;
        row.Add(statValue);

        Add(row);
    }
}
