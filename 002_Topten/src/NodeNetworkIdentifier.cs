/// <summary>
/// Identifies a node over the network by its owning prop's identifier and its index within that
/// prop.
/// </summary>
public unsafe struct NodeNetworkIdentifier
{
    public PropNetworkIdentifier propNetworkIdentifier;
    public int nodeIndex;

    public NodeNetworkIdentifier(Node* node)
    {
        propNetworkIdentifier = new PropNetworkIdentifier(node->owner.p);
        nodeIndex = node->indexInOwner;
    }
}
