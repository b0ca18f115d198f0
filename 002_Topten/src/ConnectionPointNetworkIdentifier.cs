public unsafe struct ConnectionPointNetworkIdentifier
{
    public NodeNetworkIdentifier nodeNetworkIdentifier;
    public int connectionIndex;

    public ConnectionPointNetworkIdentifier(ConnectionPoint* point)
    {
        nodeNetworkIdentifier = new NodeNetworkIdentifier(point->owner.p);
        connectionIndex = point->indexInOwner;
    }
}
