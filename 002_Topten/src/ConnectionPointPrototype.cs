/// <summary>
/// Template for a connection point; position and direction are rotated by the owning prop's
/// rotation.
/// </summary>
public class ConnectionPointPrototype
{
    public PipeType pipeType;
    public ConnectionPointType connectionType;
    public FluidPrototypeId staticItemType;
    public Vec3f positionRelativeToProp;
    public Vec3f directionRelativeToProp;
}
