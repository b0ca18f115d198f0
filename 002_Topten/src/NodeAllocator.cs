/// <summary>
/// Slab allocator for Nodes. Each allocation is stamped with the context's player index and its
/// next per-player id.
/// </summary>
public unsafe class NodeAllocator : SlabAllocator<Node>
{
    public NodeHandle allocate(AllocatorContext context)
    {
        return new NodeHandle { real = allocate(context.data.playerIndex, context.data.nextNodeId++) };
    }

    public Node* get(NodeHandle handle)
    {
        return get(handle.real);
    }

    public Node* tryGet(NodeHandle handle)
    {
        return tryGet(handle.real);
    }

    public void free(NodeHandle handle)
    {
        free(handle.real);
    }
}
