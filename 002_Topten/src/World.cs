using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The simulated world: props, nodes and connection points in native slabs, plus WorldData.
/// save() gives the bytes used for save files, replays and network snapshots; load() takes them
/// back.
/// </summary>
public unsafe class World
{
    public WorldData data;

    public PropAllocator props = new();
    public NodeAllocator nodes = new();
    public ConnectionPointAllocator connectionPoints = new();

    public List<PropHandle> goals = new();
    public Dictionary<PropHandle, PropHandle> goalSinkToGoalMap = new();
    public HashSet<ConnectionPair> directedConnections = new();
    public HashSet<PipeLine> pipeLines = new();

    public HashSet<int> scratchIntSet1 = new();
    public HashSet<int> scratchIntSet2 = new();
    public List<int> scratchIntList = new();

    /// <summary>
    /// Set before loading a world that replaces this one; the next load then drops every scene
    /// object the syncers made for the old world.
    /// </summary>
    public bool resetSyncerOnNextLoad;

    public World()
    {
        data.goalData.lifeSupportPointsRemaining = Constants.lifeSupportInitialTimeRemaining;
    }

    public Prop* get(PropHandle handle) => props.get(handle);
    public Node* get(NodeHandle handle) => nodes.get(handle);
    public ConnectionPoint* get(ConnectionPointHandle handle) => connectionPoints.get(handle);

    public ConnectionPoint* this[ConnectionPointHandle handle] => connectionPoints.get(handle);

    public Prop* tryGet(PropHandle handle) => props.tryGet(handle);
    public Node* tryGet(NodeHandle handle) => nodes.tryGet(handle);
    public ConnectionPoint* tryGet(ConnectionPointHandle handle) => connectionPoints.tryGet(handle);

    /// <summary>
    /// Null when the handle does not resolve or the prop is of another type.
    /// </summary>
    public Prop* tryGet(PropHandle handle, PropPrototypeId prototypeId)
    {
        var prop = props.tryGet(handle);
        if (prop == null || prop->prototypeId != prototypeId) return null;
        return prop;
    }

    public void free(PropHandle handle) => props.free(handle);
    public void free(NodeHandle handle) => nodes.free(handle);
    public void free(ConnectionPointHandle handle) => connectionPoints.free(handle);

    /// <summary>
    /// One tick: the fluid network is solved if it changed, the machines run, the tick advances.
    /// </summary>
    public void update()
    {
        NodeLogic.updateIfNeeded(this);
        PropLogic.update(this);
        data.currentTick++;
    }

    /// <summary>
    /// Layout: WorldData as raw bytes (currentTick at byte 8), then for props, nodes and connection
    /// points in turn an int32 byte count followed by that allocator's slabs.
    /// </summary>
    public byte[] save()
    {
        int size = sizeof(WorldData) + 4 + props.sizeInBytes + 4 + nodes.sizeInBytes + 4 + connectionPoints.sizeInBytes;
        var bytes = new byte[size];
        fixed (byte* b = bytes)
        {
            fixed (WorldData* d = &data)
                NativeFuncs.memcpy((IntPtr)b, (IntPtr)d, sizeof(WorldData));
        }
        int offset = sizeof(WorldData);
        offset = writeAllocator(bytes, offset, props);
        offset = writeAllocator(bytes, offset, nodes);
        offset = writeAllocator(bytes, offset, connectionPoints);
        SUtil.ReleaseAssert(offset == size);
        return bytes;
    }

    private static int writeAllocator<T>(byte[] bytes, int offset, SlabAllocator<T> allocator) where T : unmanaged
    {
        BitConverter.TryWriteBytes(new Span<byte>(bytes, offset, 4), allocator.sizeInBytes);
        allocator.writeToBytes(bytes, offset + 4);
        return offset + 4 + allocator.sizeInBytes;
    }

    private static int readAllocator<T>(byte[] bytes, int offset, SlabAllocator<T> allocator) where T : unmanaged
    {
        SUtil.ReleaseAssert(offset + 4 <= bytes.Length, "world data is truncated");
        int size = BitConverter.ToInt32(bytes, offset);
        SUtil.ReleaseAssert(size >= 0 && offset + 4 + size <= bytes.Length, "world data is truncated");
        allocator.loadFromBytes(bytes, offset + 4, size);
        return offset + 4 + size;
    }

    /// <summary>
    /// Replaces this world with the saved one. The network is marked dirty so the next update
    /// rebuilds everything derived from it.
    /// </summary>
    public void load(byte[] bytes)
    {
        SUtil.ReleaseAssert(bytes.Length >= sizeof(WorldData), "world data is truncated");
        WorldData loaded;
        fixed (byte* b = bytes)
            NativeFuncs.memcpy((IntPtr)(&loaded), (IntPtr)b, sizeof(WorldData));
        int offset = sizeof(WorldData);
        offset = readAllocator(bytes, offset, props);
        offset = readAllocator(bytes, offset, nodes);
        offset = readAllocator(bytes, offset, connectionPoints);
        SUtil.ReleaseAssert(offset == bytes.Length, "world data has trailing bytes");

        data = loaded;
        data.dirty = true;
        goals.Clear();
        goalSinkToGoalMap.Clear();
        directedConnections.Clear();
        pipeLines.Clear();

        if (resetSyncerOnNextLoad)
        {
            resetSyncerOnNextLoad = false;
            resetSyncer();
        }
    }

    private void resetSyncer()
    {
        var game = PiperMain.p?.game;
        if (game == null || game.syncer == null) return;
        foreach (Transform child in game.liveListObject.transform)
            UnityEngine.Object.Destroy(child.gameObject);
        game.syncer = new SystemSync(this);
    }
}
