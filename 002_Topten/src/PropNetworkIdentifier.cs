/// <summary>
/// Names a prop the same way on every machine: by its prototype and exact position.
/// </summary>
public unsafe struct PropNetworkIdentifier
{
    public PropPrototypeId propPrototypeId;
    public Vec3f position;

    public PropNetworkIdentifier(Prop* prop)
    {
        propPrototypeId = prop->prototypeId;
        position = prop->position;
    }

    public PropNetworkIdentifier(PropBehaviour behaviour) : this(behaviour.propHandle.p)
    {
    }

    /// <summary>
    /// The allocated prop with this prototype and position, or null.
    /// </summary>
    public Prop* tryGet(World world)
    {
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated) continue;
            if (prop->prototypeId == propPrototypeId && prop->position.Equals(position)) return prop;
        }
        return null;
    }
}
