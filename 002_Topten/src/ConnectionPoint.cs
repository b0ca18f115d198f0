using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// One end a pipe can attach to. distanceFromProducer counts points from the producing output
/// (0) and is -1 when nothing reaches it.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct ConnectionPoint
{
    public SlabHeader slabHeader;
    public NodeHandle owner;
    public int indexInOwner;
    public ConnectionPointHandle connectedTo;
    public PipeType pipeType;
    public ConnectionPointType connectionType;
    public FluidPrototypeId staticItemType;
    public FluidPrototypeId currentItemType;
    public bool satisfied;
    public bool consuming;
    public short distanceFromProducer;

    /// <summary>
    /// Changing the static type changes what the network carries, so it marks the world dirty.
    /// </summary>
    public void setStaticItemType(World world, FluidPrototypeId type)
    {
        staticItemType = type;
        world.data.dirty = true;
    }

    public ConnectionPointHandle getHandleToSelf()
    {
        return new ConnectionPointHandle { real = ConnectionPointAllocator.fabricateHandleFromHeader(slabHeader) };
    }

    private ConnectionPointPrototype getPrototype(World world, out Prop* prop)
    {
        var node = world.get(owner);
        prop = world.get(node->owner);
        return PropPrototypes.instance[prop->prototypeId].nodes[node->indexInOwner].connections[indexInOwner];
    }

    public Vector3 getPosition(World world)
    {
        var prototype = getPrototype(world, out var prop);
        return (Vector3)prop->position + Quaternion.Euler(prop->eulerRotation) * (Vector3)prototype.positionRelativeToProp;
    }

    public Vector3 getForwardsDirection(World world)
    {
        var prototype = getPrototype(world, out var prop);
        return Quaternion.Euler(prop->eulerRotation) * (Vector3)prototype.directionRelativeToProp;
    }

    /// <summary>
    /// The scene body of this point, or null while its prop has no live object.
    /// </summary>
    public ConnectionPointBody body()
    {
        var world = PiperMain.p.game.world;
        var node = world.get(owner);
        var behaviour = PiperMain.p.game.syncer.propSyncer.tryGet(node->owner);
        if (behaviour == null) return null;
        return behaviour.myNodeBodies[node->indexInOwner].myConnectionPointBodies[indexInOwner];
    }
}
