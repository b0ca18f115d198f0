/*
 * Builds and refreshes a tooltip showing whether a door can be passed: an overall ACCESS GRANTED
 * or DENIED line plus one row per requirement, a research level and a required inventory item.
 * Create builds only the rows this door needs and keeps their status labels in fields; UpdateState
 * then reads the world's research and inventory data and restyles the status labels and the root
 * element. A null status label doubles as the marker that the door has no such requirement, so
 * rows cannot be added after creation.
 */
using UnityEngine.UIElements;

public class DoorTooltip : TooltipElement
{
    Label _statusLabel;
    Label _researchStatusLabel;
    Label _itemStatusLabel;

    /// <summary>
    /// Private so instances come only from Create, which builds the rows before the first
    /// UpdateState.
    /// </summary>
    DoorTooltip() { }

    public static unsafe DoorTooltip Create(PropHandle propHandle)
    {
        var el = new DoorTooltip();
        el.AddToClassList("door-info");

        el._statusLabel = new Label();
        el.Add(el._statusLabel);

        var door = (*propHandle.p).data.door;
        // Both None and Base count as no research requirement, so no research row is built for
        // either.
        var hasResearch = door.accessLevel != ResearchId.None && door.accessLevel != ResearchId.Base;
        var hasItem = door.requiredItem != InventoryItemPrototypeId.None;

        if (hasResearch)
        {
            Constants.researchDescriptions.TryGetValue(door.accessLevel, out var resInfo);
            var resName = resInfo?.name ?? door.accessLevel.ToString();
            var row = new VisualElement(); row.AddToClassList("door-req-row");
            var resLabel = new Label(resName); resLabel.AddToClassList("door-req-label");        
            el._researchStatusLabel = new Label(); el._researchStatusLabel.AddToClassList("door-req-status");
            row.Add(resLabel); row.Add(el._researchStatusLabel);
            el.Add(row);
        }

        if (hasItem)
        {
            var itemName = InventoryItemPrototypes.instance[door.requiredItem].name;
            var row = new VisualElement(); row.AddToClassList("door-req-row");
            var itemLabel = new Label("1x " + itemName); itemLabel.AddToClassList("door-req-label");          
            el._itemStatusLabel = new Label(); el._itemStatusLabel.AddToClassList("door-req-status");
            row.Add(itemLabel); row.Add(el._itemStatusLabel);
            el.Add(row);
        }

        // Run once here so the tooltip shows the current state before the caller's first Update.
        el.UpdateState(propHandle);

        return el;
    }

    public void Update(PropHandle propHandle)
    {
        UpdateState(propHandle);
    }

    // ---- Private ----

    unsafe void UpdateState(PropHandle propHandle)
    {
        var door = (*propHandle.p).data.door;
        // A missing row counts as met; for example a door needing only an item has no research
        // label, so hasResearch is true and access depends solely on holding at least one of that
        // item.
        bool hasResearch = _researchStatusLabel == null ||
            PiperMain.p.game.world.data.researchData.getUnlocked(door.accessLevel);
        bool hasItem = _itemStatusLabel == null ||
            PiperMain.p.game.world.data.inventory.getCount(door.requiredItem) > 0;

        bool granted = hasResearch && hasItem;

        EnableInClassList("door-granted", granted);

        _statusLabel.EnableInClassList("door-locked-label", !granted);
        _statusLabel.EnableInClassList("door-granted-label", granted);
        _statusLabel.text = granted ? "ACCESS GRANTED" : "ACCESS DENIED";

        if (_researchStatusLabel != null)
        {
            _researchStatusLabel.EnableInClassList("correct", hasResearch);
            _researchStatusLabel.EnableInClassList("incorrect", !hasResearch);
            _researchStatusLabel.text = hasResearch ? "UNLOCKED" : "LOCKED";
        }
        if (_itemStatusLabel != null)
        {
            _itemStatusLabel.EnableInClassList("correct", hasItem);
            _itemStatusLabel.EnableInClassList("incorrect", !hasItem);
            _itemStatusLabel.text = hasItem ? "OK" : "MISSING";
        }
    }
}
