/*
 * Defines the unmanaged prop record kept in allocator slabs: its header, prototype, transform,
 * upgrade bitmask, up to six node handles held as raw ulongs, and the per-type extra data.
 * getHandleToSelf rebuilds a handle from the header.
 */
using System.Runtime.InteropServices;

/// <summary>
/// A placed prop in the world. Lives in the prop allocator's slabs.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct Prop
{
    public SlabHeader slabHeader;
    public PropPrototypeId prototypeId;
    public byte upgradedBits;
    public int nodeCount;
    public Vec3f position;
    public Vec3f eulerRotation;
    /// <summary>
    /// Read and written as NodeHandle*, which relies on NodeHandle being the size of a ulong.
    /// </summary>
    public fixed ulong nodes[6];
    public PropExtraData data;

    public NodeHandle getNode(int index)
    {
        // Bounded by nodeCount rather than the capacity of 6, so unfilled entries can't be read.
        SUtil.ReleaseAssert(index >= 0 && index < nodeCount);
        fixed (ulong* n = nodes)
            return ((NodeHandle*)n)[index];
    }

    public void addNode(NodeHandle node)
    {
        // The check comes before the write, so a seventh node fails instead of writing past the
        // array.
        SUtil.ReleaseAssert(nodeCount < 6, "too many nodes on prop");
        fixed (ulong* n = nodes)
            ((NodeHandle*)n)[nodeCount] = node;
        nodeCount++;
    }

    public bool getUpgraded(int index)
    {
        return Bit.get(upgradedBits, index);
    }

    public void setUpgraded(int index, bool value)
    {
        Bit.set(ref upgradedBits, index, value);
    }

    public PropHandle getHandleToSelf()
    {
        return new PropHandle { real = PropAllocator.fabricateHandleFromHeader(slabHeader) };
    }
}
