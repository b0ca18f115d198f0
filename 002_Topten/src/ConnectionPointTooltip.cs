/*
 * Builds a hover tooltip for one connection point on a prop. The constructor lays out a heading
 * row (name and subtitle) above a status element, and Create fills those labels by following the
 * point to its owner node and then to that node's owning prop. UpdateState sets the status message
 * and its correct or incorrect styling from live world state, and Update reruns it so the same
 * tooltip can be refreshed in place. The omni and overclocker flags chosen at creation change both
 * the heading text and which input checks apply.
 */
using UnityEngine.UIElements;

public unsafe class ConnectionPointTooltip : TooltipElement
{
    private readonly Label _nameLabel;
    private readonly Label _subtitleLabel;
    private readonly ConnectionPointStatusElement _statusElement;

    /// <summary>
    /// Set only by Create, after construction; UpdateState reads both, so a tooltip made with the
    /// bare constructor is checked as a plain typed point.
    /// </summary>
    private bool _isOmni;
    private bool _isOverclocker;

    public ConnectionPointTooltip()
    {
        var headerRow = new VisualElement();
        headerRow.AddToClassList("tooltip-heading-row");

        _nameLabel = new Label { name = "heading" };
        _nameLabel.AddToClassList("hudtext-large");
        headerRow.Add(_nameLabel);

        _subtitleLabel = new Label();
        _subtitleLabel.AddToClassList("tooltip-subtitle");
        headerRow.Add(_subtitleLabel);

        Add(headerRow);

        _statusElement = new ConnectionPointStatusElement();
        _statusElement.AddToClassList("tooltip-cp-status");
        Add(_statusElement);
    }

    /// <summary>
    /// The subtitle comes from the prop two pointer hops away: point, then owner node, then owning
    /// prop. With isOmni the fluid name becomes "Omni" and the heading "Omni Input"; otherwise the
    /// heading is the fluid's English name followed by the connection type name.
    /// </summary>
    public static ConnectionPointTooltip Create(ConnectionPointHandle handle, bool isOmni = false, bool isOverclocker = false)
    {
        var tooltip          = new ConnectionPointTooltip();
        tooltip._isOmni      = isOmni;
        tooltip._isOverclocker = isOverclocker;

        var cp   = handle.p;
        var node = cp->owner.p;
        var prop = node->owner.p;

        string fluidName = isOmni ? "Omni" : FluidPrototypes.instance[cp->staticItemType].englishName;
        string dirName   = cp->connectionType.ToString();

        tooltip._nameLabel.text     = isOmni ? "Omni Input" : $"{fluidName} {dirName}";
        tooltip._subtitleLabel.text = $"CONNECTION POINT ON {PropPrototypes.instance[prop->prototypeId].name.ToUpper()}";
        tooltip._statusElement.direction = dirName;
        tooltip._statusElement.fluid     = fluidName;

        if (isOmni) {
            var note = new Label { text = "Accepts any type of fluid as input" };
            note.AddToClassList("hudtext");
            note.AddToClassList("tooltip-omni-note");
            // Index 1 places the note after the heading row and before the status element, both
            // added by the constructor.
            tooltip.Insert(1, note);
        }

        // Running the check here means the tooltip already shows a status when it is first added,
        // before any Update call.
        tooltip.UpdateState(handle);
        return tooltip;
    }

    public void Update(ConnectionPointHandle handle) => UpdateState(handle);

    /// <summary>
    /// Outputs show Active or Inactive from PropLogic.outputPointSatisfied, and inputs are checked
    /// for a connection and a suitable fluid. Any other connection type leaves the status message
    /// and styling as they were.
    /// </summary>
    private void UpdateState(ConnectionPointHandle handle)
    {
        var world = PiperMain.p.game.world;
        var cp    = handle.p;

        if (cp->connectionType == ConnectionPointType.Output) {
            bool active = PropLogic.outputPointSatisfied(world, cp);
            _statusElement.msg = active ? "Active" : "Inactive";
            _statusElement.SetCorrectness(active);
        }
        else if (cp->connectionType == ConnectionPointType.Input) {
            bool connected   = cp->connectedTo != null;

            if (_isOmni) {
                if (!connected) {
                    _statusElement.msg = "Not Connected";
                    _statusElement.SetCorrectness(false);
                } else {
                    // The fluid currently carried by the connected item is read; None means the
                    // pipe holds nothing.
                    var connectedType = world.get(cp->connectedTo)->currentItemType;
                    if (connectedType == FluidPrototypeId.None) {
                        _statusElement.msg = "Empty Pipe";
                        _statusElement.SetCorrectness(false);
                    }
                    else if (_isOverclocker && !Constants.goalSinkNodeValues.ContainsKey(connectedType)) {
                        _statusElement.msg = "Wrong Fluid";
                        _statusElement.SetCorrectness(false);
                    }
                    else {
                        _statusElement.msg = "Connected";
                        _statusElement.SetCorrectness(true);
                    }
                }
            } else {
                // A typed input needs the connected item's current fluid to equal the point's
                // fixed fluid. The && short-circuit keeps world.get from running when nothing is
                // connected. For example, a connected pipe carrying another fluid shows "Wrong
                // Fluid" with incorrect styling.
                bool rightFluid = connected && world.get(cp->connectedTo)->currentItemType == cp->staticItemType;
                _statusElement.msg = !connected ? "Not Connected" : rightFluid ? "Connected" : "Wrong Fluid";
                _statusElement.SetCorrectness(connected && rightFluid);
            }
        }
    }
}
