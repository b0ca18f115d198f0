/*
 * Builds UI Toolkit tooltips for a prop's upgrade slot and for a craftable workshop prop, plus a
 * reusable row element for upgrade status. Each tooltip builds its element tree once at creation;
 * its Update method later refreshes only the state style classes and status texts from the world's
 * research and inventory data. Each refresh removes every state class of its set before adding
 * one, so exactly one state class applies at a time. UpgradeTooltip.Create ends by running its own
 * refresh, so it is current when first shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

/// <summary>
/// Tooltip content for an upgrade slot of a prop: name, description, required item and required research.
/// </summary>
public class UpgradeTooltip : TooltipElement
{
    /// <summary>
    /// UpdateState clears both classes and then adds one, so the stylesheet can switch layouts on
    /// upgraded versus locked.
    /// </summary>
    private static readonly string[] StateClasses = { "upgrade-locked", "upgrade-unlocked" };

    /// <summary>
    /// Both fields stay null when the slot has no item or research requirement, and UpdateState
    /// skips them in that case.
    /// </summary>
    private StatusElement _itemNeedStatus;
    private Label _researchPill;

    /// <summary>
    /// Marked unsafe because the prop's data is read through the handle's pointer; upgradeIndex
    /// must be a valid index into the prototype's upgradeSlots.
    /// </summary>
    public static unsafe UpgradeTooltip Create(PropHandle propHandle, int upgradeIndex)
    {
        var t = new UpgradeTooltip();
        t.AddToClassList("upgrade-info");
        var proto = PropPrototypes.instance[propHandle.p->prototypeId];
        var slot = proto.upgradeSlots[upgradeIndex];

        var headingRow = new VisualElement();
        headingRow.AddToClassList("upgrade-heading-row");
        // A null or empty upgrade name falls back to the generic heading "Upgrade".
        var heading = new Label { name = "heading", text = !string.IsNullOrEmpty(slot.upgradeName) ? slot.upgradeName : "Upgrade" };
        heading.AddToClassList("hudtext-large");
        heading.AddToClassList("upgrade-main-name");
        headingRow.Add(heading);
        var subtitle = new Label { text = "UPGRADE FOR " + proto.name.ToUpper() };
        subtitle.AddToClassList("tooltip-subtitle");
        headingRow.Add(subtitle);
        t.Add(headingRow);

        if (!string.IsNullOrEmpty(slot.desc))
        {
            var description = new Label { name = "description", text = slot.desc };
            t.Add(description);
        }

        var rule = new VisualElement();
        rule.AddToClassList("tooltip-rule");
        t.Add(rule);

        var itemNeedSection = new VisualElement();
        itemNeedSection.AddToClassList("upgrade-needs-section");
        // The section container is always added, but it stays empty when the slot needs no item.
        if (slot.itemType != InventoryItemPrototypeId.None)
        {
            var needsHeader = new Label { text = "Required" };
            needsHeader.AddToClassList("hudtext");
            needsHeader.AddToClassList("tooltip-section-header");
            itemNeedSection.Add(needsHeader);

            var itemBaseName = InventoryItemPrototypes.instance[slot.itemType].name;
            // For example, a quantity of 3 gives "3x " followed by the item name, while a quantity
            // of 1 or less shows the bare name.
            var itemNeedName = (slot.itemQuantity > 1)
                ? string.Format("{0}x {1}", slot.itemQuantity, itemBaseName)
                : itemBaseName;
            t._itemNeedStatus = new StatusElement { name = "upgradeNeed" };
            t._itemNeedStatus.title = itemNeedName;
            // These values are a placeholder "missing" state that the UpdateState call at the end
            // of Create overwrites at once.
            t._itemNeedStatus.status = "Missing";
            t._itemNeedStatus.SetCorrectness(false);
            itemNeedSection.Add(t._itemNeedStatus);
        }
        t.Add(itemNeedSection);

        var unlockedDisplay = new Label { text = "UPGRADED" };
        unlockedDisplay.AddToClassList("upgrade-unlocked-display");
        t.Add(unlockedDisplay);

        if (slot.researchId != ResearchId.None)
        {
            // Uses the research description's name when an entry exists and its name is non-null;
            // otherwise it falls back to the enum name of the research id.
            var researchDescription = (Constants.researchDescriptions.TryGetValue(slot.researchId, out var researchInfo)
                ? researchInfo?.name
                : null) ?? slot.researchId.ToString();
            t._researchPill = new Label { name = "upgradeResearchPill", text = "Requires research: " + researchDescription };
            t._researchPill.AddToClassList("upgrade-research-locked-pill");
            t.Add(t._researchPill);
        }

        // Sets the state class and status texts before the tooltip is first displayed.
        t.UpdateState(propHandle, upgradeIndex);
        return t;
    }

    /// <summary>
    /// Called to refresh an existing tooltip; the handle and index should match the ones given to
    /// Create, since the child elements were built for that slot.
    /// </summary>
    public void Update(PropHandle propHandle, int upgradeIndex)
    {
        UpdateState(propHandle, upgradeIndex);
    }

    private unsafe void UpdateState(PropHandle propHandle, int upgradeIndex)
    {
        bool slotUpgraded = propHandle.p->getUpgraded(upgradeIndex);
        var slot = PropPrototypes.instance[propHandle.p->prototypeId].upgradeSlots[upgradeIndex];

        foreach (string cls in StateClasses) RemoveFromClassList(cls);
        AddToClassList(slotUpgraded ? "upgrade-unlocked" : "upgrade-locked");

        if (_researchPill != null)
        {
            if (slot.researchId != ResearchId.None)
            {
                bool isResearchUnlocked = PiperMain.p.game.world.data.researchData.getUnlocked(slot.researchId);
                // The research pill is hidden once the slot is upgraded or its research is
                // unlocked.
                _researchPill.style.display = (slotUpgraded || isResearchUnlocked) ? DisplayStyle.None : DisplayStyle.Flex;
            }
        }

        if (_itemNeedStatus != null)
        {
            if (slot.itemType != InventoryItemPrototypeId.None)
            {
                int itemCount = PiperMain.p.game.world.data.inventory.getCount(slot.itemType);
                // For example, with itemQuantity 3: a count of 2 gives "2/3" marked incorrect, and
                // a count of 5 gives "Have 5" marked correct.
                bool itemMet = itemCount >= slot.itemQuantity;
                _itemNeedStatus.SetCorrectness(slotUpgraded || itemMet);
                // An upgraded slot counts as satisfied and shows "Present" whatever the current
                // inventory count is.
                if (slotUpgraded) _itemNeedStatus.status = "Present";
                else if (itemMet) _itemNeedStatus.status = $"Have {itemCount}";
                else _itemNeedStatus.status = $"{itemCount}/{slot.itemQuantity}";
            }
        }
    }
}

public class WorkshopTooltip : TooltipElement
{
    /// <summary>
    /// Update removes all three classes and adds exactly one, matching the research, cost or
    /// affordable outcome.
    /// </summary>
    private static readonly string[] StateClasses = { "workshop-locked", "workshop-affordable", "workshop-unaffordable" };

    private readonly Label _errorLabel;

    /// <summary>
    /// The constructor is private, so Create is the only way to build one; the state is left unset
    /// until the first Update.
    /// </summary>
    private WorkshopTooltip(PropPrototypeId craftedId)
    {
        var proto = PropPrototypes.instance[craftedId];

        var headingRow = new VisualElement();
        headingRow.AddToClassList("workshop-heading-row");
        var heading = new Label { name = "heading", text = proto.name };
        heading.AddToClassList("hudtext-large");
        headingRow.Add(heading);
        // The cost pill is shown only for props with a positive craft cost.
        if (proto.craftCost > 0)
        {
            var costLabel = new Label { text = string.Format("{0} Obtainium", proto.craftCost) };
            costLabel.AddToClassList("workshop-cost-pill");
            headingRow.Add(costLabel);
        }
        Add(headingRow);

        // This label starts empty and is filled by Update with the reason crafting is blocked.
        _errorLabel = new Label { name = "workshop-error" };
        _errorLabel.AddToClassList("workshop-error-box");
        _errorLabel.AddToClassList("hudtext");
        Add(_errorLabel);

        if (proto.description != null)
        {
            var description = new Label { name = "description", text = proto.description };
            Add(description);
        }

        AddFluidSection(proto);
    }

    public static WorkshopTooltip Create(PropPrototypeId craftedId)
    {
        return new WorkshopTooltip(craftedId);
    }

    /// <summary>
    /// Checks research before cost, so a prop that is not yet researched shows the research message
    /// even when the player lacks Obtainium. For example, with craftCost 10 and 4 Obtainium after
    /// research, it shows "Need 10 Obtainium (have 4)".
    /// </summary>
    public void Update(PropPrototypeId craftedId, ResearchId enablingResearch)
    {
        World world = PiperMain.p.game.world;
        bool researched = world.data.researchData.getUnlocked(enablingResearch);
        int craftObtainium = world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium);
        var proto = PropPrototypes.instance[craftedId];
        bool hasCost = craftObtainium >= proto.craftCost;

        foreach (string cls in StateClasses) RemoveFromClassList(cls);
        if (!researched)
        {
            AddToClassList("workshop-locked");
            // Shows the research enum name, unlike UpgradeTooltip, which looks up a description
            // name.
            _errorLabel.text = $"Requires research: {enablingResearch}";
        }
        else if (!hasCost)
        {
            AddToClassList("workshop-unaffordable");
            _errorLabel.text = $"Need {proto.craftCost} Obtainium (have {craftObtainium})";
        }
        else
        {
            AddToClassList("workshop-affordable");
            _errorLabel.text = "";
        }
    }

    private void AddFluidSection(PropPrototype proto)
    {
        // Props without nodes get no fluid section.
        if (proto.nodes.Count == 0) return;

        // Aggregate the fluid connection points of node 0
        var groups = new Dictionary<(FluidPrototypeId, ConnectionPointType), int>();
        // Keeps keys in first-seen order, so labels follow the connection order instead of the
        // dictionary's enumeration order.
        var groupOrder = new List<(FluidPrototypeId, ConnectionPointType)>();
        foreach (var conn in proto.nodes[0].connections)
        {
            // Connections without a static fluid, or with types other than Input or Output, are
            // not listed.
            if (conn.staticItemType == FluidPrototypeId.None) continue;
            if (conn.connectionType != ConnectionPointType.Input && conn.connectionType != ConnectionPointType.Output) continue;
            var key = (conn.staticItemType, conn.connectionType);
            if (!groups.ContainsKey(key)) { groups[key] = 0; groupOrder.Add((conn.staticItemType, conn.connectionType)); }
            groups[key]++;
        }
        // With no matching connections, even the separator rule is left out.
        if (groupOrder.Count == 0) return;

        var rule = new VisualElement();
        rule.AddToClassList("tooltip-rule");
        Add(rule);

        foreach (var key in groupOrder)
        {
            int count = groups[key];
            string typeLabel = key.Item2 == ConnectionPointType.Input ? "Input" : "Output";
            // Each fluid and direction pair becomes one label; two Input connections of the same
            // fluid read as "2x <fluid id> (Input)", and a single one drops the count.
            string text = count > 1
                ? string.Format("{0}x {1} ({2})", count, key.Item1, typeLabel)
                : string.Format("{0} ({1})", key.Item1, typeLabel);
            var label = new Label { text = text };
            label.AddToClassList("hudtext");
            label.AddToClassList("workshop-fluid-item");
            Add(label);
        }
    }
}

/// <summary>
/// Custom <see cref="VisualElement"/> which contains three labels: the upgrade name and the item name in one row,
/// and the upgrade description below them.
/// </summary>
public class UpgradeStatusElement : VisualElement
{
    /// <summary>
    /// Each property looks up its child label by name on every access, so the names must match the
    /// ones set in the constructor.
    /// </summary>
    public string upgradeName
    {
        get => this.Q<Label>("upgrade-name").text;
        set => this.Q<Label>("upgrade-name").text = value;
    }

    public string itemName
    {
        get => this.Q<Label>("upgrade-item").text;
        set => this.Q<Label>("upgrade-item").text = value;
    }

    public string upgradeDesc
    {
        get => this.Q<Label>("upgrade-desc").text;
        set => this.Q<Label>("upgrade-desc").text = value;
    }

    private bool _active;
    /// <summary>
    /// Makes the first SetActive call apply a class even when active is false, which matches the
    /// default value of _active.
    /// </summary>
    private bool _initialized;

    public UpgradeStatusElement()
    {
        var mainRow = new VisualElement();
        mainRow.AddToClassList("upgrade-main-row");
        Add(mainRow);

        var upgradeNameElt = new Label { name = "upgrade-name" };
        mainRow.Add(upgradeNameElt);

        var itemNameElt = new Label { name = "upgrade-item" };
        mainRow.Add(itemNameElt);

        var upgradeDescElt = new Label { name = "upgrade-desc" };
        Add(upgradeDescElt);
    }

    public void SetActive(bool active)
    {
        // Skips repeated calls with an unchanged state, so the class list is not touched when
        // nothing changed.
        if (active == _active && _initialized)
            return;
        RemoveFromClassList("upgrade-active");
        RemoveFromClassList("upgrade-inactive");
        AddToClassList(active ? "upgrade-active" : "upgrade-inactive");
        _active = active;
        _initialized = true;
    }

    /// <summary>
    /// Lets UXML documents create this element by its type name.
    /// </summary>
    public new class UxmlFactory : UxmlFactory<UpgradeStatusElement> {}
}
