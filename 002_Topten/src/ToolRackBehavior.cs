/// <summary>
/// Binds RefreshableLootBehavior to the ToolRack prototype without adding anything.
/// </summary>
public class ToolRackBehavior : RefreshableLootBehavior {
    public ToolRackBehavior() : base(PropPrototypeId.ToolRack) {
    }
}
