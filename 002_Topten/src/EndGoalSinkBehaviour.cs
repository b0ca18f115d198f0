/*
 * Drives the visuals and tooltips of the end goal sink, whose node 0 has one omni input that takes
 * any fluid keyed in Constants.goalSinkNodeValues. The particle indicator comes on when the node
 * is satisfied and the world has no available substrates. Its bursts are scaled by the input's
 * effort, which doubles for each applied upgrade group 0 and 1. createTooltips must run before
 * updateTooltips: it builds the labels, the separate fluid list and the upgrade rows.
 * updateTooltips later finds these by name, class or position and refreshes them from the live
 * prop, node and connection point.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class EndGoalSinkBehaviour : AnimatedMachineBehaviour, IAmMovable
{

    protected override bool showVerbose => true;
    public EndGoalSinkBehaviour() : base(PropPrototypeId.EndGoalSink)
    {

    }

    /// <summary>
    /// Value set in the inspector; FormerlySerializedAs lets data saved under the name
    /// startingInput load into this field.
    /// </summary>
    [FormerlySerializedAs ("startingInput")]
    public FluidPrototypeId editorOnly_startingInput = FluidPrototypeId.Matter;

    public PropHandle GetHandle()
    {
        return propHandle;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    /// <summary>
    /// Like IsSatisfied, this reports node 0's satisfied flag, so the sink counts as connected
    /// exactly when it is satisfied.
    /// </summary>
    protected override unsafe bool IsConnected()
    {
        Node* node = (*propHandle.p).getNode(0).p;
        return node->satisfied;
    }

    /// <summary>
    /// Node 0's satisfied flag also sets the indicator and the tooltip's Active or Inactive status.
    /// </summary>
    protected override unsafe bool IsSatisfied()
    {
        Node* node = (*propHandle.p).getNode(0).p;
        return node->satisfied;
    }

    /// <summary>
    /// Particle indicator that is on only while the sink is satisfied and the world has no
    /// available substrates.
    /// </summary>
    public ParticleSystemIndicator satisfiedSystem;

    /// <summary>
    /// Init runs first, then OverrideState sets the indicator straight to its current condition,
    /// which updateVisualisation reaches through SetState.
    /// </summary>
    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        satisfiedSystem.Init();
        satisfiedSystem.OverrideState(
            IsSatisfied() && PropLogic.getAvailableSubstrates(PiperMain.p.game.world) == 0);
    }

    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();

        // The state is first set from satisfaction alone, then set again below when satisfied, so
        // a satisfied sink with substrates still available ends up off.
        satisfiedSystem.SetState(IsSatisfied());
        if (IsSatisfied())
        {
            bool hasSubstrates = PropLogic.getAvailableSubstrates(PiperMain.p.game.world) > 0;
            satisfiedSystem.SetState(!hasSubstrates);

            // While substrates remain the indicator is off, so burst size and emission rate are
            // left unchanged.
            if (hasSubstrates)
            {
                return;
            }

            Prop* propBody = propHandle.p;
            Node* node = (*propBody).getNode(0).p;
            ConnectionPoint* connectionPoint = (*node).getConnectionPoint(0).p;
            // Base effort per second is looked up by the connection point's static item type,
            // which has to be a key of goalSinkNodeValues.
            float effortPerSecond = Constants.goalSinkNodeValues[connectionPoint->staticItemType];
            // Upgrade groups 0 and 1 each double the effort: one applied gives x2, both give x4.
            if ((*propBody).getUpgraded(0))
            {
                effortPerSecond *= 2;
            }

            if ((*propBody).getUpgraded(1))
            {
                effortPerSecond *= 2;
            }

            float desiredVisiblePerSecond = 50;
            // 100 effort per second maps to 50 visible particles; e.g. a base of 10 with both
            // upgrades is 40, giving 40 / 100 * 50 = 20.
            float finalEffect = effortPerSecond / 100 * desiredVisiblePerSecond;
            // Continuing the example, the burst is CeilToInt(20) = 20 and the emission rate 20 / 5
            // = 4; a fractional effect rounds the burst up.
            satisfiedSystem.SetBurstAmount(Mathf.CeilToInt(finalEffect));
            satisfiedSystem.SetEmissionRate(finalEffect / 5);
        }
    }

    /// <summary>
    /// Separate tooltip listing accepted fluids, built in createTooltips and highlighted in
    /// updateTooltips.
    /// </summary>
    private TooltipElement _fluidListTooltip;

    /// <summary>
    /// Upgrade rows in the order of the prototype's non-None upgrade slots; updateTooltips indexes
    /// into it by that same order.
    /// </summary>
    private List<UpgradeStatusElement> _upgradeElements = new List<UpgradeStatusElement>();

    public override List<VisualElement> createTooltips()
    {
        List<VisualElement> tooltips = base.createTooltips();
        // Adds the status element named satisfied that updateTooltips queries.
        addActiveStatusTooltip(_propTooltip);

        // Input indicator
        {
            var title = new Label()
            {
                text = "Inputs:"
            };
            title.AddToClassList("hudtext");
            title.AddToClassList("tooltip-section-header");
            _propTooltip.Add(title);
        }

        {
            // The omni input row starts as Not Connected; updateTooltips finds it by the
            // tooltip-omni-input-item class and rewrites its message.
            var conElement = new ConnectionPointStatusElement();
            conElement.AddToClassList("tooltip-input-item");
            conElement.AddToClassList("tooltip-omni-input-item");
            conElement.direction = "Input";
            conElement.fluid = "Omni Input";
            conElement.msg = "Not Connected";
            conElement.SetCorrectness(false);
            _propTooltip.Add(conElement);
        }
        {
            Label note = new Label();
            note.text = "Accepts all listed fluid types";
            note.AddToClassList("hudtext");
            note.AddToClassList("tooltip-omni-note");
            _propTooltip.Add(note);
        }

        {
            var title = new Label()
            {
                text = "Produces:"
            };
            title.AddToClassList("hudtext");
            title.AddToClassList("tooltipsection");
            _propTooltip.extraContent.Add(title);
        }

        {
            // The label named outputcount starts empty; updateTooltips fills in its effort text.
            var briefElement = new Label() { name = "outputcount" };
            briefElement.AddToClassList("hudtext");
            briefElement.style.marginLeft = 5;
            _propTooltip.extraContent.Add(briefElement);
        }
        
        // The fluid list goes into the returned list as its own tooltip, not inside _propTooltip.
        _fluidListTooltip = BuildFluidListTooltip();
        tooltips.Add(_fluidListTooltip);

        {
            var rule = new VisualElement();
            rule.AddToClassList("tooltip-rule");
            _propTooltip.extraContent.Add(rule);
        }
        {
            var title = new Label()
            {
                text = "Upgrades:"
            };
            title.AddToClassList("hudtext");
            title.AddToClassList("tooltip-section-header");
            _propTooltip.extraContent.Add(title);
        }

        // Clearing stops repeated createTooltips calls from leaving stale rows ahead of the new
        // ones, which would shift updateTooltips' indexing.
        _upgradeElements.Clear();
        // Slots whose item type is None get no row; updateTooltips skips them the same way, so the
        // indexes line up.
        foreach (UpgradeSlotPrototype slotPrototype in PropPrototypes.instance[PropPrototypeId.EndGoalSink].upgradeSlots)
        {
            if (slotPrototype.itemType == InventoryItemPrototypeId.None)
            {
                continue;
            }

            UpgradeStatusElement element = new UpgradeStatusElement();
            element.upgradeName = slotPrototype.upgradeName;
            element.upgradeDesc = slotPrototype.desc;
            element.itemName = slotPrototype.itemType.ToString();
            element.SetActive(false);
            _upgradeElements.Add(element);
            _propTooltip.extraContent.Add(element);
        }

        return tooltips;
    }

    public override unsafe void updateTooltips()
    {
        base.updateTooltips();

        Prop* propBody = propHandle.p;
        Node* node = (*propBody).getNode(0).p;
        ConnectionPoint* connectionPoint = (*node).getConnectionPoint(0).p;

        // A null connectedTo means no pipe is attached, so the world lookup below runs only when
        // one is.
        bool pipeAttached = connectionPoint->connectedTo != null;

        var conElement = _propTooltip.Q<ConnectionPointStatusElement>(null, "tooltip-omni-input-item");
        if (pipeAttached == false)
        {
            conElement.msg = "Not Connected";
            conElement.SetCorrectness(false);
        }
        else
        {
            // The pipe's current fluid picks the message: None gives Empty Pipe, a fluid absent
            // from goalSinkNodeValues gives Wrong Fluid, and any other fluid gives Connected.
            FluidPrototypeId flow = PiperMain.p.game.world.get(connectionPoint->connectedTo)->currentItemType;
            if (flow == FluidPrototypeId.None)
            {
                conElement.msg = "Empty Pipe";
                conElement.SetCorrectness(false);
            }
            else if (!Constants.goalSinkNodeValues.ContainsKey(flow))
            {
                conElement.msg = "Wrong Fluid";
                conElement.SetCorrectness(false);
            }
            else
            {
                conElement.msg = "Connected";
                conElement.SetCorrectness(true);
            }
        }

        {
            // The satisfied element is the one added by addActiveStatusTooltip in createTooltips.
            _propTooltip.Q<StatusElement>("satisfied").status = node->satisfied ? "Active" : "Inactive";
            _propTooltip.Q<StatusElement>("satisfied").SetCorrectness(node->satisfied);
        }


        // Same effort formula as updateVisualisation: the static item type's value, doubled for
        // each applied upgrade group 0 and 1.
        float effortPerSecond = Constants.goalSinkNodeValues[connectionPoint->staticItemType];
        if (propBody->getUpgraded(0))
        {
            effortPerSecond *= 2;
        }

        if (propBody->getUpgraded(1))
        {
            effortPerSecond *= 2;
        }
        
        // e.g. a base of 10 with one upgrade shows Contributing 20 effort when satisfied and Would
        // contribute 20 effort otherwise.
        _propTooltip.Q<Label>("outputcount").text = node->satisfied ? $"Contributing {effortPerSecond} effort" : $"Would contribute {effortPerSecond} effort"; 

        UpdateFluidListTooltip(_fluidListTooltip, connectionPoint);

        var upgradeSlots = PropPrototypes.instance[PropPrototypeId.EndGoalSink].upgradeSlots;
        // index counts only non-None slots, matching how _upgradeElements was filled; each row
        // lights when its slot's group is upgraded.
        int index = 0;
        foreach (var slot in upgradeSlots)
        {
            if (slot.itemType == InventoryItemPrototypeId.None)
            {
                continue;
            }
            
            _upgradeElements[index].SetActive(propBody->getUpgraded(slot.group));
            index++;
        }
    }

    /// <summary>
    /// Builds a standalone tooltip with a title, a Fluid/Effort header and one neutral row for each
    /// entry of goalSinkNodeFluidTypes, in that order. Each row shows its effort from
    /// goalSinkNodeValues, so every listed type needs a value there.
    /// </summary>
    public static TooltipElement BuildFluidListTooltip()
    {
        TooltipElement parent = new TooltipElement();
        {
            var title = new Label()
            {
                text = "Accepted Fluids:"
            };
            title.AddToClassList("hudtext");
            title.AddToClassList("tooltip-section-header");
            parent.Add(title);
        }

        {
            var header = new VisualElement();
            header.AddToClassList("fluid-list-header");
            var name = new Label()
            {
                text = "Fluid"
            };
            name.AddToClassList("header-fluid");
            var effort = new Label()
            {
                text = "Effort"
            };
            effort.AddToClassList("header-effort");
            header.Add(name);
            header.Add(effort);
            parent.Add(header);
        }

        
        foreach (FluidPrototypeId fluid in Constants.goalSinkNodeFluidTypes)
        {
            int effort = Constants.goalSinkNodeValues[fluid];

            var conElement = new ConnectionPointStatusElement();
            conElement.AddToClassList("tooltip-fluid-item");
            conElement.direction = "";
            conElement.fluid = fluid.ToString();
            conElement.msg = $"{effort}";
            conElement.SetNeutral();
            parent.Add(conElement);
        }

        return parent;
    }
    /// <summary>
    /// Highlights the row for the fluid the attached pipe currently carries; with no pipe, flow
    /// stays None.
    /// </summary>
    public static unsafe void UpdateFluidListTooltip(TooltipElement tooltip, ConnectionPoint* connectionPoint)
    {
        bool pipeAttached = connectionPoint->connectedTo != null;
        FluidPrototypeId flow = FluidPrototypeId.None;
        if(pipeAttached)
        {
            flow = PiperMain.p.game.world.get(connectionPoint->connectedTo)->currentItemType;
        }

  
        // Rows are fetched by class in tree order, which matches goalSinkNodeFluidTypes because
        // BuildFluidListTooltip added them that way, so the tooltip must come from that method.
        List<ConnectionPointStatusElement> elements =
            tooltip.Query<ConnectionPointStatusElement>(null, "tooltip-fluid-item").ToList();
       
        for (int i = 0; i < Constants.goalSinkNodeFluidTypes.Length; i++)
        {
            bool selected = Constants.goalSinkNodeFluidTypes[i] == flow;
            // Every row is reset to neutral first, so only the row matching flow stays
            // highlighted.
            elements[i].SetNeutral();
            elements[i].SetHighlighted(selected);
        }
    }
}
