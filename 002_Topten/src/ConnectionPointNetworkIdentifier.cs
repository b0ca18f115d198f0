/// <summary>
/// Names a connection point in a form that can be sent over the network: the identifier of its node
/// plus its index within that node, instead of a local slab handle. The constructor reads these
/// from a live point's owner. tryGet resolves the prop, then checks the node index and the
/// connection index against their counts, and returns null on any miss.
/// </summary>
public unsafe struct ConnectionPointNetworkIdentifier
{
    public NodeNetworkIdentifier nodeNetworkIdentifier;
    public int connectionIndex;

    public ConnectionPointNetworkIdentifier(ConnectionPoint* point)
    {
        nodeNetworkIdentifier = new NodeNetworkIdentifier(point->owner.p);
        connectionIndex = point->indexInOwner;
    }

    /// <summary>
    /// The point at this node and connection index of the identified prop, or null.
    /// </summary>
    public ConnectionPoint* tryGet(World world)
    {
        var prop = nodeNetworkIdentifier.propNetworkIdentifier.tryGet(world);
        if (prop == null || nodeNetworkIdentifier.nodeIndex < 0 || nodeNetworkIdentifier.nodeIndex >= prop->nodeCount) return null;
        var node = world.get(prop->getNode(nodeNetworkIdentifier.nodeIndex));
        if (connectionIndex < 0 || connectionIndex >= node->connectionPointCount) return null;
        return world.get(node->getConnectionPoint(connectionIndex));
    }
}
