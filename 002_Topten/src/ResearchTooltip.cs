/*
 * Builds and refreshes the tooltip for a research node prop. Create lays out a heading, a left
 * column with description and unlock requirements, and a right column listing what the research
 * unlocks, keeping the substrate status and one status element per fluid input in fields.
 * UpdateState re-reads the world's research state, the prop's upgrade slot 0 and its first node's
 * input connections to restyle those elements; it runs at the end of Create and on each Update.
 * Both must filter connection points identically, because fluid inputs are matched to status
 * elements by position.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class ResearchTooltip : TooltipElement
{
    StatusElement _substrateStatus;
    /// <summary>
    /// Filled by Create in connection-point order; UpdateState indexes it by the count of matching
    /// inputs seen so far.
    /// </summary>
    readonly List<ConnectionPointStatusElement> _fluidInputs = new();

    /// <summary>
    /// Every class UpdateState clears before adding the current one, so exactly one of them is
    /// present at a time.
    /// </summary>
    static readonly string[] StateClasses = {
        "research-node-locked",
        "research-node-unlocked",
    };

    public static unsafe ResearchTooltip Create(ResearchId techId, PropHandle propHandle)
    {
        var el = new ResearchTooltip();

        el.AddToClassList("research-node-info");

        var proto = PropPrototypes.instance[(*propHandle.p).prototypeId];
        Constants.researchDescriptions.TryGetValue(techId, out var info);

        var headingRow = new VisualElement();
        headingRow.AddToClassList("research-heading-row");
        var heading = new Label() { name = "heading" };
        // Falls back to the enum name when researchDescriptions has no entry for this id.
        heading.text = info?.name ?? techId.ToString();
        heading.AddToClassList("hudtext-large");
        heading.AddToClassList("research-sub-name");
        headingRow.Add(heading);
        var subtitle = new Label { text = "RESEARCH" };
        subtitle.AddToClassList("tooltip-subtitle");
        headingRow.Add(subtitle);
        el.Add(headingRow);

        // ── Two-column body ───────────────────────────────────────────────────
        var body = new VisualElement();
        body.AddToClassList("research-body");

        // Left column: description + requirements
        var left = new VisualElement();
        left.AddToClassList("research-left");

        if (!string.IsNullOrEmpty(info?.description))
        {
            var desc = new Label() { name = "description" };
            desc.text = info.description;
            left.Add(desc);
        }

        var leftRule = new VisualElement();
        leftRule.AddToClassList("tooltip-rule");
        left.Add(leftRule);

        // Requirements section
        var reqSection = new VisualElement();
        reqSection.AddToClassList("research-needs-section");

        var reqHeader = new Label { text = "Needed to Unlock" };
        reqHeader.AddToClassList("hudtext");
        reqHeader.AddToClassList("tooltip-section-header");
        reqSection.Add(reqHeader);

        // The substrate is the item type of upgrade slot 0; UpdateState checks the same slot with
        // getUpgraded(0).
        var substrateId = proto.upgradeSlots[0].itemType;
        // A None item has no prototype to look up, so its enum name is shown instead.
        var substrateName = substrateId != InventoryItemPrototypeId.None
            ? InventoryItemPrototypes.instance[substrateId].name
            : substrateId.ToString();

        el._substrateStatus = new StatusElement { name = "substrateNeed" };
        el._substrateStatus.title = substrateName;
        // Placeholder values; UpdateState, run at the end of Create, sets the real status.
        el._substrateStatus.status = "Missing";
        el._substrateStatus.SetCorrectness(false);
        reqSection.Add(el._substrateStatus);
        var node = (*propHandle.p).getNode(0).p;
        // Only inputs with a fixed fluid type get a status row; other connection points of node 0
        // are skipped, and UpdateState applies the same two filters in the same order.
        for (int i = 0; i < node->connectionPointCount; i++)
        {
            var cp = PiperMain.p.game.world.get(node->getConnectionPoint(i));
            if (cp->connectionType != ConnectionPointType.Input) continue;
            if (cp->staticItemType == FluidPrototypeId.None) continue;
            var fluidStatus = new ConnectionPointStatusElement();
            fluidStatus.AddToClassList("tooltip-input-item");
            // Given the filter above, direction always reads the enum name of Input.
            fluidStatus.direction = cp->connectionType.ToString();
            fluidStatus.fluid = cp->staticItemType.ToString();
            fluidStatus.msg = "Not Connected";
            fluidStatus.SetCorrectness(false);
            reqSection.Add(fluidStatus);
            el._fluidInputs.Add(fluidStatus);
        }

        left.Add(reqSection);

        var unlockedDisplay = new Label { text = "UNLOCKED" };
        unlockedDisplay.AddToClassList("research-unlocked-display");
        left.Add(unlockedDisplay);

        body.Add(left);

        // Right column: unlocked props / access levels
        var right = new VisualElement();
        right.AddToClassList("research-right");

        var unlockHeader = new Label { text = "This technology unlocks" };
        unlockHeader.AddToClassList("research-unlock-header");
        right.Add(unlockHeader);

        // Set by any pill from either list; with no description entry or both lists empty, a dash
        // is shown instead.
        bool hasUnlocks = false;
        if (info != null)
        {
            foreach (var propId in info.unlockedProps)
            {
                var pill = new Label { text = PropPrototypes.instance[propId].name };
                pill.AddToClassList("research-unlock-pill");
                right.Add(pill);
                hasUnlocks = true;
            }
            foreach (var level in info.accessLevels)
            {
                var pill = new Label { text = level };
                pill.AddToClassList("research-unlock-pill");
                pill.AddToClassList("research-unlock-pill--access");
                right.Add(pill);
                hasUnlocks = true;
            }
        }
        if (!hasUnlocks)
        {
            var none = new Label { text = "—" };
            none.AddToClassList("research-unlock-empty");
            right.Add(none);
        }

        body.Add(right);

        el.Add(body);

        el.UpdateState(techId, propHandle);

        return el;
    }

    public void Update(ResearchId techId, PropHandle propHandle)
    {
        UpdateState(techId, propHandle);
    }

    private unsafe void UpdateState(ResearchId techId, PropHandle propHandle)
    {
        bool unlocked = PiperMain.p.game.world.data.researchData.getUnlocked(techId);
        // Substrate reads Present only when upgrade slot 0 is filled.
        bool substrateOk = (*propHandle.p).getUpgraded(0);

        foreach (var state in StateClasses) RemoveFromClassList(state);
        AddToClassList(unlocked ? "research-node-unlocked" : "research-node-locked");

        _substrateStatus.SetCorrectness(substrateOk);
        _substrateStatus.status = substrateOk ? "Present" : "Missing";

        var node = (*propHandle.p).getNode(0).p;
        int fluidIndex = 0;
        for (int i = 0; i < node->connectionPointCount; i++)
        {
            var cp = PiperMain.p.game.world.get(node->getConnectionPoint(i));
            if (cp->connectionType != ConnectionPointType.Input) continue;
            if (cp->staticItemType == FluidPrototypeId.None) continue;
            // For example, an input expecting fluid F shows Not Connected with no link, Wrong
            // Fluid when the linked point currently carries another type, and Connected only when
            // it carries F, the only case marked correct.
            bool connected = cp->connectedTo != null;
            bool fluidMatch = connected && PiperMain.p.game.world.get(cp->connectedTo)->currentItemType == cp->staticItemType;
            _fluidInputs[fluidIndex].msg = connected ? (fluidMatch ? "Connected" : "Wrong Fluid") : "Not Connected";
            _fluidInputs[fluidIndex].SetCorrectness(connected && fluidMatch);
            fluidIndex++;
        }
    }
}
