/*
 * A research station prop whose indicator follows whether its research id is unlocked in the
 * world's research data. On reset it hides connection point holders without a fixed fluid and
 * starts the indicator as on. Update refreshes visuals on only one tick in twelve, staggered per
 * instance. Its tooltip shows the active status, the fluid needs, whether the first upgrade slot's
 * item is present, and the research name and description.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;
using System.Collections.Generic;

public class ResearchNodeBehaviour : PropBehaviour
{
    [FormerlySerializedAs("startingResearchId")] [SerializeField]
    public ResearchId editorOnly_startingResearchId;

    public BaseIndicator activeIndicator;

    public ResearchNodeBehaviour() : base(PropPrototypeId.ResearchNode)
    {
    }

    private unsafe void UpdateActiveIndicator()
    {
        bool active = PiperMain.p.game.world.data.researchData.getUnlocked(propHandle.p->data.researchNode.researchId);
        activeIndicator.SetState(active);
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        var bodies = GetComponentsInChildren<ConnectionPointBody>(true);
        foreach (var body in bodies)
        {
            // Hides the parent object of every connection point body whose point has no fixed
            // fluid, including bodies under inactive children, because the search includes them.
            bool bShow = body.getConnectionPoint()->staticItemType != FluidPrototypeId.None;
            body.transform.parent.gameObject.SetActive(bShow);
        }

        activeIndicator.Init(true);
    }

    public unsafe override void Update()
    {
        // Each instance runs only when its instance id and the current tick match modulo 12; for
        // example, id 25 runs on ticks where tick % 12 is 1. Negative ids wrap when cast through
        // long to ulong but still give a fixed residue.
        ulong tickMod = 12;
        if ((ulong)((long)gameObject.GetInstanceID()) % tickMod != (PiperMain.p.game.world.data.currentTick % tickMod))
            return;

        updateVisualisation();
        // The indicator refresh is skipped when no indicator is assigned.
        if (activeIndicator != null)
        {
            UpdateActiveIndicator();
        }
    }

    public override unsafe List<VisualElement> createTooltips()
    {
        var roots = base.createTooltips();
        PropBehaviour.addActiveStatusTooltip(_propTooltip);
        PropBehaviour.addFluidOnlyNeedTooltip(propHandle, _propTooltip);

        Prop* prop = propHandle.p;
        // Reads the prototype's first upgrade slot, so the prototype must define at least one
        // slot.
        var propUpgradable = PropPrototypes.instance[prop->prototypeId];
        InventoryItemPrototypeId itemNeeded = propUpgradable.upgradeSlots[0].itemType;

        StatusElement itemNeedStatus = new StatusElement()
        {
            name = "itemNeed"
        };
        itemNeedStatus.AddToClassList("tooltip_list_item");
        itemNeedStatus.title = $"Item {itemNeeded}";
        itemNeedStatus.status = "Missing"; // starts as missing
        itemNeedStatus.SetCorrectness(false);
        _propTooltip.extraContent.Add(itemNeedStatus);

        Label researchNameElement = new Label()
        {
            text = propHandle.p->data.researchNode.researchId.ToString()
        };
        researchNameElement.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(researchNameElement);

        // Research ids with no description entry get an empty description label.
        string descriptionText = "";
        if (Constants.researchDescriptions.TryGetValue(propHandle.p->data.researchNode.researchId, out var info))
        {
            descriptionText = info.description;
        }

        Label descriptionElement = new Label()
        {
            text = descriptionText
        };
        descriptionElement.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(descriptionElement);

        return roots;
    }

    public override unsafe void updateTooltips()
    {
        base.updateTooltips();
        PropBehaviour.updateFluidOnlyNeedTooltip(propHandle, _propTooltip);
        Prop* prop = propHandle.p;

        var isUnlocked = PiperMain.p.game.world.data.researchData.getUnlocked(prop->data.researchNode.researchId);
        // The upgraded flag of slot 0 decides whether the needed item shows as Present or Missing.
        var needItem = prop->getUpgraded(0);

        _propTooltip.Q<StatusElement>("itemNeed").SetCorrectness(needItem);
        _propTooltip.Q<StatusElement>("itemNeed").status = needItem ? "Present" : "Missing";

        // Here the "satisfied" status reflects the unlock state, not a node's satisfied flag as it
        // does in the machine props.
        _propTooltip.Q<StatusElement>("satisfied").status = isUnlocked ? "Active" : "Inactive";
        _propTooltip.Q<StatusElement>("satisfied").SetCorrectness(isUnlocked);
    }
}
