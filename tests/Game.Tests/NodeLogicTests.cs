/*
 * Tests the fluid network in process. Each world is built with GameWorld.fresh, and GameWorld.node
 * takes (point type, fluid) pairs for a node's connection points. NodeLogic.connect and disconnect
 * change the links and mark the world dirty. NodeLogic.updateIfNeeded then works out satisfied
 * nodes, distances from producers, consuming flags, directed connections and pipe lines, and
 * clears the dirty flag. The tests read the results through world.get and GameWorld.point
 * pointers.
 */
using System;
using System.Linq;
using Xunit;

public unsafe class NodeLogicTests
{
    const ConnectionPointType Output = ConnectionPointType.Output;
    const ConnectionPointType Input = ConnectionPointType.Input;

    [Fact]
    public void fluidFlowsFromTheOutputThroughPipeSpheresToAMatchingInput()
    {
        var world = GameWorld.fresh();
        var source = GameWorld.node(world, (Output, FluidPrototypeId.Spark));
        var sphere = GameWorld.sphere(world);
        var consumer = GameWorld.node(world, (Input, FluidPrototypeId.Spark));
        NodeLogic.connect(world, world.get(source)->getConnectionPoint(0), world.get(sphere)->getConnectionPoint(0));
        NodeLogic.connect(world, world.get(sphere)->getConnectionPoint(1), world.get(consumer)->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);

        Assert.True(world.get(consumer)->satisfied);
        Assert.True(world.get(sphere)->satisfied);
        Assert.Equal(FluidPrototypeId.Spark, GameWorld.point(world, consumer, 0)->currentItemType);
        // Distances count points from the producer: the output is 0, the sphere's two points are 1
        // and 2, and the consumer's input is 3.
        Assert.Equal(new short[] { 0, 1, 2, 3 }, new[] {
            GameWorld.point(world, source, 0)->distanceFromProducer, GameWorld.point(world, sphere, 0)->distanceFromProducer,
            GameWorld.point(world, sphere, 1)->distanceFromProducer, GameWorld.point(world, consumer, 0)->distanceFromProducer });
        // The update clears the dirty flag that connect set.
        Assert.False(world.data.dirty);
    }

    [Fact]
    public void anInputOfAnotherFluidStaysUnsatisfied()
    {
        var world = GameWorld.fresh();
        var source = GameWorld.node(world, (Output, FluidPrototypeId.Spark));
        var consumer = GameWorld.node(world, (Input, FluidPrototypeId.Aether));
        NodeLogic.connect(world, world.get(source)->getConnectionPoint(0), world.get(consumer)->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);

        Assert.False(world.get(consumer)->satisfied);
        // -1 marks a point that no producer of its fluid reaches, and nothing is drawn from the
        // source.
        Assert.Equal(-1, GameWorld.point(world, consumer, 0)->distanceFromProducer);
        Assert.False(GameWorld.point(world, source, 0)->consuming);
    }

    [Fact]
    public void consumingSpreadsBackOnlyFromAnEndThatTakesTheFluid()
    {
        var world = GameWorld.fresh();
        var source = GameWorld.node(world, (Output, FluidPrototypeId.Spark));
        var passOn = GameWorld.node(world, (Input, FluidPrototypeId.Spark), (Output, FluidPrototypeId.Spark));
        NodeLogic.connect(world, world.get(source)->getConnectionPoint(0), world.get(passOn)->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);

        // the middle node's output leads nowhere, so nothing is drawn from the source
        Assert.True(world.get(passOn)->satisfied);
        Assert.False(GameWorld.point(world, source, 0)->consuming);

        var sink = GameWorld.node(world, (Input, FluidPrototypeId.Spark));
        NodeLogic.connect(world, world.get(passOn)->getConnectionPoint(1), world.get(sink)->getConnectionPoint(0));
        // Once the output leads to a sink, consuming spreads back from the sink through the middle
        // node to the source.
        NodeLogic.updateIfNeeded(world);

        Assert.True(GameWorld.point(world, sink, 0)->consuming);
        Assert.True(GameWorld.point(world, passOn, 1)->consuming);
        Assert.True(GameWorld.point(world, source, 0)->consuming);
    }

    [Fact]
    public void disconnectingUnlinksBothSidesAndTheInputLosesItsFluid()
    {
        var world = GameWorld.fresh();
        var source = GameWorld.node(world, (Output, FluidPrototypeId.Spark));
        var consumer = GameWorld.node(world, (Input, FluidPrototypeId.Spark));
        var input = world.get(consumer)->getConnectionPoint(0);
        NodeLogic.connect(world, world.get(source)->getConnectionPoint(0), input);
        NodeLogic.updateIfNeeded(world);
        Assert.True(world.get(consumer)->satisfied);

        NodeLogic.disconnect(world, input);

        // Disconnect marks the world dirty and clears both sides of the link at once. The consumer
        // loses its fluid only at the next update.
        Assert.True(world.data.dirty);
        Assert.True(world.get(input)->connectedTo == ConnectionPointHandle.Null);
        Assert.True(GameWorld.point(world, source, 0)->connectedTo == ConnectionPointHandle.Null);
        NodeLogic.updateIfNeeded(world);
        Assert.False(world.get(consumer)->satisfied);
        Assert.Empty(world.directedConnections);

        // a point with nothing linked, and a null one, are left as they are
        world.data.dirty = false;
        NodeLogic.disconnect(world, input);
        // The null is cast so the overload taking a point pointer is called.
        NodeLogic.disconnect(world, (ConnectionPoint*)null);
        Assert.False(world.data.dirty);
    }

    [Fact]
    public void directedConnectionsRunFromTheProducerAndPipeLinesFollowTheSpheres()
    {
        var world = GameWorld.fresh();
        // The consumer is created and connected first, so the direction of a connection must come
        // from the producer and not from the order of the calls.
        var consumer = GameWorld.node(world, (Input, FluidPrototypeId.Spark));
        var sphere = GameWorld.sphere(world);
        var source = GameWorld.node(world, (Output, FluidPrototypeId.Spark));
        var input = world.get(consumer)->getConnectionPoint(0);
        var output = world.get(source)->getConnectionPoint(0);
        NodeLogic.connect(world, world.get(sphere)->getConnectionPoint(1), input);
        NodeLogic.connect(world, output, world.get(sphere)->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);

        Assert.Equal(2, world.directedConnections.Count);
        Assert.Contains(world.directedConnections, pair => pair.a == output && pair.b == world.get(sphere)->getConnectionPoint(0));
        Assert.Contains(world.directedConnections, pair => pair.a == world.get(sphere)->getConnectionPoint(1) && pair.b == input);

        var line = Assert.Single(world.pipeLines);
        Assert.Equal(4, line.points.Count);
        // A line may run either way, so its two ends are compared with the output and the input
        // after sorting both by handle value.
        Assert.Equal(new[] { output, input }.OrderBy(h => h.real.v), new[] { line.points.First(), line.points.Last() }.OrderBy(h => h.real.v));
    }

    [Fact]
    public void badLinksAndNodesAreRefused()
    {
        var world = GameWorld.fresh();
        var a = GameWorld.node(world, (Output, FluidPrototypeId.Spark));
        var b = GameWorld.node(world, (Input, FluidPrototypeId.Spark));
        var c = GameWorld.node(world, (Input, FluidPrototypeId.Spark));
        var aPoint = world.get(a)->getConnectionPoint(0);
        NodeLogic.connect(world, aPoint, world.get(b)->getConnectionPoint(0));

        // Refused: a point linked to itself, a point that is already linked, a node with no
        // points, and intermediate points that carry no fluid or stand alone with one.
        Assert.ThrowsAny<Exception>(() => NodeLogic.connect(world, aPoint, aPoint));
        Assert.ThrowsAny<Exception>(() => NodeLogic.connect(world, aPoint, world.get(c)->getConnectionPoint(0)));
        Assert.ThrowsAny<Exception>(() => GameWorld.node(world));
        Assert.ThrowsAny<Exception>(() => GameWorld.node(world, (ConnectionPointType.IntermediateConnection, FluidPrototypeId.None), (Input, FluidPrototypeId.Spark)));
        Assert.ThrowsAny<Exception>(() => GameWorld.node(world, (ConnectionPointType.IntermediateConnection, FluidPrototypeId.Spark)));
    }
}
