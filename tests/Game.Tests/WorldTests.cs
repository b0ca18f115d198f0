/*
 * Exercises GameWorld's slab storage and its save and load: handles must stop resolving once freed
 * and must survive slab growth, and a saved world must load into a fresh one and keep running
 * identically. GameWorld.fresh gives each test its own world.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

public unsafe class WorldTests
{
    [Fact]
    public void aFreedSlotIsReusedAndItsOldHandleNoLongerResolves()
    {
        var world = GameWorld.fresh();
        var first = world.props.allocate(GameWorld.allocator);
        var second = world.props.allocate(GameWorld.allocator);
        world.free(first);

        var reused = world.props.allocate(GameWorld.allocator);

        // The freed slot of first is handed out again, so reused shares its slot number; the old
        // handle must then fail in tryGet, get and free while second still resolves.
        Assert.Equal(first.real.v, reused.real.v);
        Assert.True(world.tryGet(first) == null);
        Assert.True(world.tryGet(reused) != null);
        Assert.ThrowsAny<Exception>(() => { world.get(first); });
        Assert.ThrowsAny<Exception>(() => world.free(first));
        Assert.True(world.tryGet(second) != null);
    }

    [Fact]
    public void handlesStayValidWhenTheSlabsGrow()
    {
        var world = GameWorld.fresh();
        // 600 props are allocated, each tagged with its index in position.x, so later reads show
        // whether growth moved or mixed up the data.
        var handles = Enumerable.Range(0, 600).Select(i =>
        {
            var handle = world.props.allocate(GameWorld.allocator);
            world.get(handle)->position = new Vec3f(i, 0, 0);
            return handle;
        }).ToList();

        for (int i = 0; i < handles.Count; i++)
            Assert.Equal(i, (int)world.get(handles[i])->position.x);
    }

    [Fact]
    public void aSavedWorldLoadsBackTheSame()
    {
        var world = GameWorld.fresh();
        var prop = world.props.allocate(GameWorld.allocator);
        world.get(prop)->prototypeId = PropPrototypeId.SourceSpark;
        world.get(prop)->position = new Vec3f(1, 2, 3);
        var source = GameWorld.node(world, (ConnectionPointType.Output, FluidPrototypeId.Spark));
        world.get(source)->owner = prop;
        world.get(prop)->addNode(source);
        var sphere = GameWorld.sphere(world);
        var consumer = GameWorld.node(world, (ConnectionPointType.Input, FluidPrototypeId.Spark));
        NodeLogic.connect(world, world.get(source)->getConnectionPoint(0), world.get(sphere)->getConnectionPoint(0));
        NodeLogic.connect(world, world.get(sphere)->getConnectionPoint(1), world.get(consumer)->getConnectionPoint(0));
        world.data.inventory.setCount(InventoryItemPrototypeId.Obtainium, 42);
        for (int i = 0; i < 5; i++)
            world.update();
        var bytes = world.save();

        // The eight bytes at offset 8, read as a UInt64, must equal the five updates run before
        // saving.
        Assert.Equal(5UL, BitConverter.ToUInt64(bytes, 8));

        var loaded = GameWorld.fresh();
        loaded.load(bytes);
        // Both worlds update once more so the comparison covers continued simulation from the
        // loaded state, not only the restored bytes.
        loaded.update();
        world.update();

        Assert.Equal(world.save(), loaded.save());
        Assert.Equal(PropPrototypeId.SourceSpark, loaded.get(prop)->prototypeId);
        Assert.Equal(42, loaded.data.inventory.getCount(InventoryItemPrototypeId.Obtainium));
        Assert.True(loaded.get(consumer)->satisfied == world.get(consumer)->satisfied);
        Assert.Equal(world.directedConnections, loaded.directedConnections);
        Assert.Equal(world.pipeLines, loaded.pipeLines);
    }
}
