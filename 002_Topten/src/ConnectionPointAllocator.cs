/// <summary>
/// Slab allocator for ConnectionPoints. Each allocation is stamped with the context's player index and its
/// next per-player id.
/// </summary>
public unsafe class ConnectionPointAllocator : SlabAllocator<ConnectionPoint>
{
    public ConnectionPointHandle allocate(AllocatorContext context)
    {
        return new ConnectionPointHandle { real = allocate(context.data.playerIndex, context.data.nextConnectionPointId++) };
    }

    public ConnectionPoint* get(ConnectionPointHandle handle)
    {
        return get(handle.real);
    }

    public ConnectionPoint* tryGet(ConnectionPointHandle handle)
    {
        return tryGet(handle.real);
    }

    public void free(ConnectionPointHandle handle)
    {
        free(handle.real);
    }
}
