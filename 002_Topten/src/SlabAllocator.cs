/*
 * Stores fixed-size unmanaged records in one growable array and hands out handles that name a slot
 * together with a player index and a per-player generation. Every record type starts with a
 * SlabHeader, so the allocator reads a slot's state through a header pointer cast from that slot.
 * A handle stores the slot index plus one, which keeps zero free for SlabHandle.Null. get, tryGet
 * and free accept a handle only while its slot is allocated and the slot's player/generation word
 * still matches. The whole array can be copied to and from a byte buffer as raw memory.
 */
using System;
using System.Runtime.InteropServices;




// this structure is expected to be embedded as the first field in all SlabAllocator items
// because the struct layout is marked sequential, all structures with the header as the first field are valid castable to SlabHeader
[StructLayout(LayoutKind.Sequential)]
public struct SlabHeader
{
    /// <summary>
    /// The top bit is the allocated flag; the low 31 bits hold the one-based index.
    /// </summary>
    private uint _indexAndAllocated;
    /// <summary>
    /// The top 8 bits hold the player index and the low 24 bits the generation; player 3 with
    /// generation 5 packs to 0x03000005.
    /// </summary>
    public uint _playerIndexAndGeneration;

    public bool allocated
    {
        get { return (_indexAndAllocated & 0x80000000) != 0; }
        set
        {
            var prefixless = _indexAndAllocated & 0x7FFFFFFF;
            var postfix = (uint)(value ? 0x80000000 : 0);
            _indexAndAllocated = prefixless | postfix;
        }
    }

    public int index
    {
        get { return (int)_indexAndAllocated & 0x7FFFFFFF; }
        set
        {
            SUtil.DebugAssert(value >= 0);
            var prefix = _indexAndAllocated & 0x80000000;
            var postfixless = (uint)value;
            _indexAndAllocated = prefix | postfixless;
        }
    }

    public int playerIndex
    {
        get { return (int)((_playerIndexAndGeneration & 0xff000000) >> 24); }
        set
        {
            SUtil.DebugAssert(value >= 0 && value < 256);
            _playerIndexAndGeneration = (_playerIndexAndGeneration & 0x00ffffff) | ((uint)value << 24);
        }
    }

    public uint perPlayerGeneration
    {
        get { return (_playerIndexAndGeneration & 0x00ffffff); }
        set
        {
            SUtil.DebugAssert(value <= 0x00ffffff);
            _playerIndexAndGeneration = (_playerIndexAndGeneration & 0xff000000) | value;
        }
    }

}

public struct SlabHandle : IEquatable<SlabHandle>
{
    public int v; 
    /// <summary>
    /// Copied from the header when the handle is made, so once the slot is freed or reused with
    /// another player or generation, this handle no longer matches.
    /// </summary>
    public uint _playerIndexAndGeneration;

    public int playerIndex{
        get { return (int)((_playerIndexAndGeneration & 0xff000000) >> 24); }
    }
    public uint perPlayerGeneration
    {
        get { return (_playerIndexAndGeneration & 0x00ffffff); }
    }
    /// <summary>
    /// A v of 0 maps to slot -1, so tryGet returns null for it and get fails its assertion.
    /// </summary>
    public static SlabHandle Null
    {
        get { return new SlabHandle() { v = 0, _playerIndexAndGeneration = 0 }; }
    }

    public bool Equals(SlabHandle other)
    {
        return v == other.v && _playerIndexAndGeneration == other._playerIndexAndGeneration;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(v, _playerIndexAndGeneration);
    }
}



public abstract class SlabAllocator
{
}

public abstract class SlabAllocator<T> : SlabAllocator where T : unmanaged
{
    public UnManagedArray<T> slabs;
    
    /// <summary>
    /// Reflection checks that T's first field is a SlabHeader at offset zero, which is what makes
    /// the casts between T* and SlabHeader* below valid. Zeroing the memory marks every slot as
    /// free.
    /// </summary>
    protected SlabAllocator(int initialSize = 256)
    {
        // enforce that all T structs start with a SlabHeader
        var fields = typeof(T).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        SUtil.DebugAssert(fields[0].FieldType == typeof(SlabHeader));


        // enforce that the SlabHeader is at offset zero
        var offset = System.Runtime.InteropServices.Marshal.OffsetOf(typeof(T), fields[0].Name);
        SUtil.DebugAssert(offset == System.IntPtr.Zero);

        slabs = new UnManagedArray<T>(initialSize);
        slabs.zeroMemory();
    }

    protected unsafe T* get(SlabHandle handle)
    {
        int index = handle.v - 1;
        SUtil.ReleaseAssert(index >= 0 && index < slabs.size);

        var slab = (SlabHeader*)slabs.@get(index);
        SUtil.ReleaseAssert(slab->allocated);

        SUtil.ReleaseAssert(slab->_playerIndexAndGeneration == handle._playerIndexAndGeneration);

        return (T*)slab;
    }

    protected unsafe T* tryGet(SlabHandle handle)
    {
        int index = handle.v - 1;
        if (index < 0 || index >= slabs.size)
            return null;

        var slab = (SlabHeader*)slabs.@get(index);
        if (!slab->allocated)
            return null;
        if (slab->_playerIndexAndGeneration != handle._playerIndexAndGeneration)
            return null;

        return (T*)slab;
    }

    /// <summary>
    /// Takes the lowest free slot. When none is free, the array doubles (growing to at least 1) and
    /// the first new slot is used; e.g. 256 full slots grow to 512, and slot 256 gets a handle with
    /// v 257.
    /// </summary>
    protected unsafe SlabHandle allocate(int playerIndex, uint perPlayerId)
    {

        int newSlabIndex = -1;

        for (int i = 0; i < slabs.size; i++)
        {
            var slab = (SlabHeader*)slabs.@get(i);
            if (!slab->allocated)
            {
                newSlabIndex = i;
                break;
            }
        }

        // Debug check that no live record already has this player index and generation, since two
        // records sharing them would make their handles ambiguous.
        for (int i = 0; i < slabs.size; i++)
        {
            var slab = (SlabHeader*)slabs.@get(i);
            if (slab->allocated)
                SUtil.DebugAssert(slab->playerIndex != playerIndex || slab->perPlayerGeneration != perPlayerId);
        }

        if (newSlabIndex == -1)
        {
            var oldCount = slabs.size;
            slabs.realloc(Math.Max(1, oldCount * 2), true);
            newSlabIndex = oldCount;
        }
        var newSlab = (SlabHeader*)slabs.@get(newSlabIndex);
        newSlab->allocated = true;
        newSlab->index = newSlabIndex + 1;
        newSlab->playerIndex = playerIndex;
        newSlab->perPlayerGeneration = perPlayerId;
        return fabricateHandleFromPointer((T*)newSlab);
    }
    public static SlabHandle fabricateHandleFromHeader(SlabHeader header)
    {
        return new SlabHandle { v = header.index, _playerIndexAndGeneration = header._playerIndexAndGeneration };
    }
    protected static unsafe SlabHandle fabricateHandleFromPointer(T* item)
    {
        var header = *((SlabHeader*)item);
        return fabricateHandleFromHeader(header);
    }

    protected unsafe void free(SlabHandle handle)
    {
        var slab = (SlabHeader*)get(handle);
        SUtil.ReleaseAssert(slab->allocated);

        // Zeroing the whole record clears the allocated flag and the header, so the slot is free
        // for reuse and stale handles are rejected until it is allocated again.
        NativeFuncs.memset((System.IntPtr)slab, 0, (System.UIntPtr)(ulong)sizeof(T));
    }


    /// <summary>
    /// Replaces the array contents with size raw bytes from the buffer, which must hold the same
    /// record layout that writeToBytes produces.
    /// </summary>
    public unsafe void loadFromBytes(byte[] bytes, int offset, int size)
    {
        slabs.reallocInBytes(size, false);
        Marshal.Copy(bytes, offset, (System.IntPtr)(slabs.bytes), size);
    }

    public unsafe void writeToBytes(byte[] bytes, int offset)
    {
        // Copies sizeInBytes bytes, so the destination needs that many bytes of room past offset.
        Marshal.Copy((System.IntPtr)slabs.bytes, bytes, offset, slabs.sizeInBytes);
    }

    public int sizeInBytes { get { return slabs.sizeInBytes; } }
}
