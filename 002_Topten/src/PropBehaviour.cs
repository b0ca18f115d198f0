/*
 * Base MonoBehaviour for the visual side of a world prop. It keeps a handle into the prop data and
 * a fixed prototype id, collects child node bodies and item sockets once on first use, and
 * refreshes sockets and machine parts on every FixedUpdate. resetVisualisation sets up each node
 * body with its list index. The static helpers build a fluid inputs/outputs list from node 0's
 * connection points and later rewrite those elements in place, so both must walk the points with
 * the same order and filter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public abstract class PropBehaviour : MonoBehaviour, TooltipProvider
{
    /// <summary>
    /// Not serialized, so the value comes only from code at runtime, never from the prefab.
    /// </summary>
    [NonSerialized] public PropHandle propHandle;
    /// <summary>
    /// Set once by each subclass constructor, so every behaviour type is tied to one prototype.
    /// </summary>
    [NonSerialized] public readonly PropPrototypeId PropPrototypeId;

    /// <summary>
    /// A flag instead of a null check makes the search run exactly once per instance, on first
    /// access; children added later are not picked up.
    /// </summary>
    private bool _myNodeBodiesInitialized = false;
    private List<NodeBody> _myNodeBodies;
    public List<NodeBody> myNodeBodies
    {
        get
        {
            if (!_myNodeBodiesInitialized)
            {
                _myNodeBodiesInitialized = true;
                // Fixed order, disabled children included, so index i here is the same index
                // handed to setup in resetVisualisation.
                _myNodeBodies = Utils.getComponentsInChildrenFixedOrderIncludingDisabled<NodeBody>(this.gameObject);
            }
            return _myNodeBodies;
        }
    }

    private bool _myItemSocketsInitialized = false;
    private List<ItemSocket> _myItemSockets;
    public List<ItemSocket> myItemSockets
    {
        get
        {
            if (!_myItemSocketsInitialized)
            {
                _myItemSocketsInitialized = true;
                // Cached on first access like the node bodies, with the same fixed order and
                // inclusion of disabled children.
                _myItemSockets = Utils.getComponentsInChildrenFixedOrderIncludingDisabled<ItemSocket>(this.gameObject);
            }
            return _myItemSockets;
        }
    }

    protected PropBehaviour(PropPrototypeId propPrototypeId)
    {
        this.PropPrototypeId = propPrototypeId;
    }

    /// <summary>
    /// Iterated without a null check in both reset and update, so it must be assigned; an empty
    /// array is fine.
    /// </summary>
    public MachinePart[] parts;

    public string debugText;

    /// <summary>
    /// Rebuilds the debug text from the handle, then gives each node body its owner and its
    /// position in the fixed-order list, then resets every machine part.
    /// </summary>
    public virtual void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        debugText = "PropHandle\n  index=" + propHandle.real.v +
            "\n  playerIndex=" + propHandle.real.playerIndex +
            "\n  uid=" + propHandle.real.perPlayerGeneration;

        for (int i = 0; i < myNodeBodies.Count; i++)
            myNodeBodies[i].setup(this, i);
        foreach (MachinePart part in parts)
            part.resetVisualization();
    }

    /// <summary>
    /// Runs the visual refresh on Unity's fixed timestep rather than once per rendered frame.
    /// </summary>
    public void FixedUpdate()
    {
        updateVisualisation();
    }

    public virtual void updateVisualisation()
    {
        foreach (ItemSocket socket in myItemSockets)
            socket.UpdateVisuals();
        foreach (MachinePart part in parts)
            part.updateVisualization();
    }

    public virtual void Update()
    {
    }

    /// <summary>
    /// Subclasses override this to ask for the verbose variant of the prop tooltip.
    /// </summary>
    protected virtual bool showVerbose => false;

    protected PropTooltip _propTooltip;

    /// <summary>
    /// Keeps the created tooltip in _propTooltip so subclasses can append to it and updateTooltips
    /// can query it later. Returns a new list whose only element is that tooltip.
    /// </summary>
    public virtual List<VisualElement> createTooltips()
    {
        _propTooltip = PropTooltip.Create(propHandle, false, showVerbose);
        List<VisualElement> mainElements = new List<VisualElement>();

        mainElements.Add(_propTooltip);

        return mainElements;
    }

    public virtual void updateTooltips()
    {
    }

    /// <summary>
    /// Adds a status element named "satisfied" to the heading row, starting as Inactive and marked
    /// incorrect. Subclasses later find it by that name to update it.
    /// </summary>
    public static void addActiveStatusTooltip(TooltipElement tooltip)
    {
        StatusElement statusElement = new StatusElement()
        {
            name = "satisfied",
            status = "Inactive"
        };
        statusElement.SetCorrectness(false);

        tooltip.Q(null, "tooltip-heading-row").Add(statusElement);
    }

    /// <summary>
    /// Builds the inputs list, then an optional outputs section, from the connection points of the
    /// prop's first node. Each qualifying input gets an element tagged tooltip-input-item.
    /// </summary>
    public static unsafe void addFluidOnlyNeedTooltip(PropHandle propHandle, TooltipElement tooltip, bool includeHeader = true)
    {
        Node* node = propHandle.p->getNode(0).p;

        if (includeHeader)
        {
            Label inputsHeader = new Label
            {
                text = "Inputs:"
            };
            inputsHeader.AddToClassList("hudtext");
            inputsHeader.AddToClassList("tooltip-section-header");
            tooltip.Add(inputsHeader);
        }

        // Only inputs with a fixed fluid produce an element. updateFluidOnlyNeedTooltip applies
        // the same filter, which keeps its index-based matching aligned.
        for (int i = 0; i < node->connectionPointCount; ++i)
        {
            ConnectionPoint* connectionPoint = PiperMain.p.game.world[node->getConnectionPoint(i)];

            ConnectionPointType connType = connectionPoint->connectionType;
            if (connType != ConnectionPointType.Input)
                continue;

            FluidPrototypeId itemType = connectionPoint->staticItemType;
            if (itemType == FluidPrototypeId.None)
                continue;

            bool connected = connectionPoint->connectedTo != null;
            bool satisfied = false;
            if (connected)
            {
                satisfied = PiperMain.p.game.world[connectionPoint->connectedTo]->currentItemType == itemType;
            }
            ConnectionPointStatusElement pUI = new ConnectionPointStatusElement();
            pUI.AddToClassList("tooltip-input-item");
            // For example, a connected point that currently holds a different fluid shows Wrong
            // Fluid and is marked incorrect. An empty connected pipe also lands here, because its
            // current type differs from the expected one.
            var msg = connected ? (satisfied ? "Connected" : "Wrong Fluid") : "Not Connected";

            pUI.direction = connType.ToString();
            pUI.fluid = itemType.ToString();
            pUI.msg = msg;
            pUI.SetCorrectness(connected && satisfied);
            tooltip.Add(pUI);
        }

        // This first pass only checks whether any output has a fixed fluid, so the separator and
        // header appear only when at least one output element will follow.
        bool hasOutput = false;
        for (int i = 0; i < node->connectionPointCount; ++i)
        {
            ConnectionPoint* connectionPoint = PiperMain.p.game.world[node->getConnectionPoint(i)];

            if (connectionPoint->connectionType == ConnectionPointType.Output && connectionPoint->staticItemType != FluidPrototypeId.None)
            {
                hasOutput = true;
                break;
            }
        }

        if (hasOutput)
        {
            var sep = new VisualElement();
            sep.AddToClassList("tooltip-rule");
            tooltip.Add(sep);
            Label outputsHeader = new Label
            {
                text = "Outputs:"
            };
            outputsHeader.AddToClassList("hudtext");
            outputsHeader.AddToClassList("tooltip-section-header");
            tooltip.Add(outputsHeader);

            for (int i = 0; i < node->connectionPointCount; ++i)
            {
                ConnectionPoint* connectionPoint = PiperMain.p.game.world[node->getConnectionPoint(i)];

                if (connectionPoint->connectionType != ConnectionPointType.Output)
                    continue;

                // Evaluated before the None filter, so the result is simply dropped for outputs
                // without a fixed fluid.
                bool satisfied = PropLogic.outputPointSatisfied(PiperMain.p.game.world, connectionPoint);

                FluidPrototypeId itemType = connectionPoint->staticItemType;
                if (itemType == FluidPrototypeId.None)
                    continue;

                ConnectionPointStatusElement pUI = new ConnectionPointStatusElement();
                pUI.AddToClassList("tooltip-output-item");
                pUI.direction = connectionPoint->connectionType.ToString();
                pUI.fluid = itemType.ToString();
                pUI.msg = satisfied ? "Active" : "Inactive";
                pUI.SetCorrectness(satisfied);
                tooltip.Add(pUI);
            }
        }
    }

    /// <summary>
    /// True when every input with a fixed fluid is connected to a point that currently carries that
    /// fluid. Outputs and inputs without a fixed fluid are ignored, so a node with no such inputs
    /// yields true.
    /// </summary>
    private static unsafe bool isNodeSatisfied(Node* node)
    {
        for (int i = 0; i < node->connectionPointCount; ++i)
        {
            ConnectionPoint* connectionPoint = PiperMain.p.game.world[node->getConnectionPoint(i)];

            if (connectionPoint->connectionType != ConnectionPointType.Input)
                continue;

            if (connectionPoint->staticItemType == FluidPrototypeId.None)
                continue;

            if (connectionPoint->connectedTo == null)
                return false;

            if (PiperMain.p.game.world[connectionPoint->connectedTo]->currentItemType != connectionPoint->staticItemType)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Rewrites the elements made by addFluidOnlyNeedTooltip, matching them by class and position.
    /// The idx-th input element belongs to the idx-th qualifying input point, so a change to either
    /// method's filter or order breaks the match or runs past the list.
    /// </summary>
    public static unsafe void updateFluidOnlyNeedTooltip(PropHandle propHandle, TooltipElement tooltip)
    {
        Node* node = propHandle.p->getNode(0).p;

        var inputs = tooltip.Query<ConnectionPointStatusElement>(null, "tooltip-input-item").ToList();
        int idx = 0;
        for (int i = 0; i < node->connectionPointCount; ++i)
        {
            ConnectionPoint* connectionPoint = PiperMain.p.game.world[node->getConnectionPoint(i)];

            ConnectionPointType connType = connectionPoint->connectionType;
            if (connType != ConnectionPointType.Input)
                continue;

            FluidPrototypeId itemType = connectionPoint->staticItemType;
            if (itemType == FluidPrototypeId.None)
                continue;

            // Unlike the create path, a connected but empty pipe is reported as Pipe Empty rather
            // than Wrong Fluid.
            var msg = "Not Connected";
            bool connected = connectionPoint->connectedTo != null;
            bool satisfied = false;
            if (connected &&
                itemType != FluidPrototypeId.None)
            {
                FluidPrototypeId connectedItem = PiperMain.p.game.world[connectionPoint->connectedTo]->currentItemType;
                if (connectedItem == FluidPrototypeId.None)
                    msg = "Pipe Empty";
                else
                {
                    satisfied = connectedItem == itemType;
                    msg = satisfied ? "Connected" : "Wrong Fluid";
                }
            }

            inputs[idx].direction = connType.ToString();
            inputs[idx].fluid = itemType.ToString();
            inputs[idx].SetCorrectness(connected && satisfied);
            inputs[idx].msg = msg;
            idx++;
        }

        var outputs = tooltip.Query<ConnectionPointStatusElement>(null, "tooltip-output-item").ToList();

        // When the create path added no output elements the query is empty, and the output loop is
        // skipped.
        if (outputs.Count > 0)
        {
            idx = 0;
            for (int i = 0; i < node->connectionPointCount; ++i)
            {
                ConnectionPoint* connectionPoint = PiperMain.p.game.world[node->getConnectionPoint(i)];

                if (connectionPoint->connectionType != ConnectionPointType.Output)
                    continue;

                FluidPrototypeId itemType = connectionPoint->staticItemType;
                if (itemType == FluidPrototypeId.None)
                    continue;

                bool satisfied = PropLogic.outputPointSatisfied(PiperMain.p.game.world, connectionPoint);

                outputs[idx].msg = satisfied ? "Active" : "Inactive";
                outputs[idx].SetCorrectness(satisfied);
                idx++;
            }
        }
    }
}
