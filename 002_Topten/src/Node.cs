using System.Runtime.InteropServices;

/// <summary>
/// A group of connection points on a prop (or standing alone). Lives in the node allocator's
/// slabs.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct Node
{
    public SlabHeader slabHeader;
    public PropHandle owner;
    public int indexInOwner;
    public bool satisfied;
    public int connectionPointCount;
    public fixed ulong connectionPoints[6];

    public ConnectionPointHandle getConnectionPoint(int index)
    {
        SUtil.ReleaseAssert(index >= 0 && index < connectionPointCount);
        fixed (ulong* c = connectionPoints)
            return ((ConnectionPointHandle*)c)[index];
    }

    public void addConnectionPoint(ConnectionPointHandle connectionPoint)
    {
        SUtil.ReleaseAssert(connectionPointCount < NodeLogic.BUCKET_MAX, "too many connection points on node");
        fixed (ulong* c = connectionPoints)
            ((ConnectionPointHandle*)c)[connectionPointCount] = connectionPoint;
        connectionPointCount++;
    }

    /// <summary>
    /// A node's points are either all intermediate or none are, so the first one decides.
    /// </summary>
    public bool isIntermediateNode(World world)
    {
        return connectionPointCount > 0 && world.get(getConnectionPoint(0))->connectionType == ConnectionPointType.IntermediateConnection;
    }

    public NodeHandle getHandleToSelf()
    {
        return new NodeHandle { real = NodeAllocator.fabricateHandleFromHeader(slabHeader) };
    }
}
