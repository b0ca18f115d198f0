/// <summary>
/// Slab allocator for Props. Each allocation is stamped with the context's player index and its
/// next per-player id.
/// </summary>
public unsafe class PropAllocator : SlabAllocator<Prop>
{
    public PropHandle allocate(AllocatorContext context)
    {
        return new PropHandle { real = allocate(context.data.playerIndex, context.data.nextPropId++) };
    }

    public Prop* get(PropHandle handle)
    {
        return get(handle.real);
    }

    public Prop* tryGet(PropHandle handle)
    {
        return tryGet(handle.real);
    }

    public void free(PropHandle handle)
    {
        free(handle.real);
    }
}
