/*
 * Self-checks for the node graph, bit helpers and slab allocator, run in sequence by testsMain,
 * which throws on the first failed assert. Each graph test builds a fresh World and puts it in
 * PiperMain.p.game.world. It adds nodes from connection-point prototypes using the shared
 * allocator, connects points with NodeLogic.connect and calls NodeLogic.updateIfNeeded. Only then
 * does it read satisfied, consuming, currentItemType and distanceFromProducer through the returned
 * pointers. testsMain sets the global world back to null at the end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Tests
{
    /// <summary>
    /// Shared by every test; testsMain creates it before any test runs, so calling a test on its
    /// own before testsMain passes a default value.
    /// </summary>
    static AllocatorContext allocator;

    /// <summary>
    /// Throws a plain Exception, so the first false condition stops the whole run and the success
    /// log is never written.
    /// </summary>
    public static void assert(bool b)
    {
        if (!b) throw new Exception("assert failed");
    }
    
    /// <summary>
    /// A lone node whose only point is a Spark output counts as satisfied with no connections, and
    /// its point carries Spark.
    /// </summary>
    public static unsafe void testOneOutput()
    {
        // Assigning the new World to the global as well lets any code reading
        // PiperMain.p.game.world see this test's graph, not a leftover one.
        var world = PiperMain.p.game.world = new World();
        var node = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>()
        {
            new (){connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark}
        }, allocator));
        NodeLogic.updateIfNeeded(world);
        
        assert(node->satisfied);
        assert(world.get(node->getConnectionPoint(0))->satisfied);
        assert(world.get(node->getConnectionPoint(0))->currentItemType == FluidPrototypeId.Spark);
    }
    
    /// <summary>
    /// An input point stays unsatisfied until it is connected to a matching producer.
    /// </summary>
    public static unsafe void testOneInputOneOutput()
    {
        var world = PiperMain.p.game.world = new World();
        var outNode = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>()
        {
            new (){connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark}
        }, allocator));
        var inNode = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>()
        {
            new (){connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Spark}
        }, allocator));
        NodeLogic.updateIfNeeded(world);
        
        // Both nodes already exist and have been updated, yet nothing links them, so the Spark
        // input is still unfed.
        assert(!inNode->satisfied);
        assert(!world.get(inNode->getConnectionPoint(0))->satisfied);
        
        NodeLogic.connect(world, outNode->getConnectionPoint(0), inNode->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);
        
        assert(inNode->satisfied);
        assert(world.get(inNode->getConnectionPoint(0))->satisfied);
    }
    
    /// <summary>
    /// Intermediate points pass along whatever reaches them: after one side is fed, both of
    /// midNode's points are satisfied, and connecting the second side then feeds the input.
    /// </summary>
    public static unsafe void testIntermediate()
    {
        var world = PiperMain.p.game.world = new World();
        var outNode = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>()
        {
            new (){connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark}
        }, allocator));
        var midNode = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>()
        {
            new (){connectionType = ConnectionPointType.IntermediateConnection},
            new (){connectionType = ConnectionPointType.IntermediateConnection},
        }, allocator));
        var inNode = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>()
        {
            new (){connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Spark}
        }, allocator));
        
        NodeLogic.connect(world, outNode->getConnectionPoint(0), midNode->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);
        assert(midNode->satisfied);
        assert(world.get(midNode->getConnectionPoint(0))->satisfied);
        assert(world.get(midNode->getConnectionPoint(1))->satisfied);
        // The chain ends at midNode here, so the input node further on is still unsatisfied.
        assert(!inNode->satisfied);
        assert(!world.get(inNode->getConnectionPoint(0))->satisfied);
        
        NodeLogic.connect(world, midNode->getConnectionPoint(1), inNode->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);
        assert(midNode->satisfied);
        assert(world.get(midNode->getConnectionPoint(0))->satisfied);
        assert(world.get(midNode->getConnectionPoint(1))->satisfied);
        assert(inNode->satisfied);
        assert(world.get(inNode->getConnectionPoint(0))->satisfied);
    }
    
    /// <summary>
    /// Same chain as testIntermediate but the producer gives Exo while the input wants Spark. The
    /// intermediate points take on Exo and count as satisfied. The input stays unsatisfied even
    /// once connected.
    /// </summary>
    public static unsafe void testIntermediateWrongType()
    {
        var world = PiperMain.p.game.world = new World();
        var outNode = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>()
        {
            new (){connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Exo}
        }, allocator));
        var midNode = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>()
        {
            new (){connectionType = ConnectionPointType.IntermediateConnection},
            new (){connectionType = ConnectionPointType.IntermediateConnection},
        }, allocator));
        var inNode = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>()
        {
            new (){connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Spark}
        }, allocator));
        
        NodeLogic.connect(world, outNode->getConnectionPoint(0), midNode->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);
        assert(midNode->satisfied);
        assert(world.get(midNode->getConnectionPoint(0))->satisfied);
        assert(world.get(midNode->getConnectionPoint(0))->currentItemType == FluidPrototypeId.Exo);
        assert(world.get(midNode->getConnectionPoint(1))->satisfied);
        assert(world.get(midNode->getConnectionPoint(1))->currentItemType == FluidPrototypeId.Exo);
        assert(!inNode->satisfied);
        assert(!world.get(inNode->getConnectionPoint(0))->satisfied);
        
        // The link to the Spark input is made, yet the asserts after the update expect the same
        // results as before it.
        NodeLogic.connect(world, midNode->getConnectionPoint(1), inNode->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);
        assert(midNode->satisfied);
        assert(world.get(midNode->getConnectionPoint(0))->satisfied);
        assert(world.get(midNode->getConnectionPoint(0))->currentItemType == FluidPrototypeId.Exo);
        assert(world.get(midNode->getConnectionPoint(1))->satisfied);
        assert(world.get(midNode->getConnectionPoint(1))->currentItemType == FluidPrototypeId.Exo);
        assert(!inNode->satisfied);
        assert(!world.get(inNode->getConnectionPoint(0))->satisfied);
    }
    
    /// <summary>
    /// A node with two inputs is satisfied only when every input is. Each point is tracked on its
    /// own: after the first connection point 0 is satisfied, point 1 is not, and the node is not.
    /// </summary>
    public static unsafe void testMakeASandwich()
    {
        var world = PiperMain.p.game.world = new World();
        var outNode1 = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>()
        {
            new (){connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark}
        }, allocator));
        var outNode2 = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>()
        {
            new (){connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Exo}
        }, allocator));
        var inNode = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>()
        {
            new (){connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Spark},
            new (){connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Exo}
        }, allocator));
        NodeLogic.connect(world, outNode1->getConnectionPoint(0), inNode->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);
        // One of two inputs fed is not enough for the node.
        assert(!inNode->satisfied);
        assert(world.get(inNode->getConnectionPoint(0))->satisfied);
        assert(!world.get(inNode->getConnectionPoint(1))->satisfied);
        
        NodeLogic.connect(world, outNode2->getConnectionPoint(0), inNode->getConnectionPoint(1));
        NodeLogic.updateIfNeeded(world);
        assert(inNode->satisfied);
        assert(world.get(inNode->getConnectionPoint(0))->satisfied);
        assert(world.get(inNode->getConnectionPoint(1))->satisfied);
    }
    
    /// <summary>
    /// Connections are made in reverse, from the input to the intermediate and from the
    /// intermediate to the output. The test expects the update to orient them away from the
    /// producer.
    /// </summary>
    public static unsafe void testConnectionDirection()
    {
        var world = PiperMain.p.game.world = new World();
        var node0 = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>()
        {
            new (){connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark}
        }, allocator));
        var node1 = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>()
        {
            new (){connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Spark}
        }, allocator));
        var node2 = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>()
        {
            new (){connectionType = ConnectionPointType.IntermediateConnection},
            new (){connectionType = ConnectionPointType.IntermediateConnection},
        }, allocator));
        
        // Argument order here is consumer first, to show connect's order does not fix the
        // direction.
        NodeLogic.connect(world, node1->getConnectionPoint(0), node2->getConnectionPoint(1));
        NodeLogic.connect(world, node2->getConnectionPoint(0), node0->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);

        // distanceFromProducer counts points along the chain: the Spark output is 0, midNode's
        // near point 1, its far point 2, and the input 3.
        assert(world.get(node0->getConnectionPoint(0))->distanceFromProducer == 0);
        assert(world.get(node2->getConnectionPoint(0))->distanceFromProducer == 1);
        assert(world.get(node2->getConnectionPoint(1))->distanceFromProducer == 2);
        assert(world.get(node1->getConnectionPoint(0))->distanceFromProducer == 3);
        
        // Exactly two directed links are expected, each stored as producer side first, the reverse
        // of how connect was called.
        assert(world.directedConnections.Count == 2);
        assert(world.directedConnections.Contains(new ConnectionPair(world, node0->getConnectionPoint(0), node2->getConnectionPoint(0))));
        assert(world.directedConnections.Contains(new ConnectionPair(world, node2->getConnectionPoint(1), node1->getConnectionPoint(0))));
    }
    
    /// <summary>
    /// -1 marks points no producer reaches. Two linked intermediates on their own stay at -1.
    /// Adding a node whose Aether output comes with an unfed Spark input does not change that: the
    /// expected values show that this output is not treated as a producer while its own input is
    /// unfed.
    /// </summary>
    public static unsafe void testUnsatisfiedIntermediates()
    {
        var world = PiperMain.p.game.world = new World();
        var intermediateNode0 = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>()
        {
            new (){connectionType = ConnectionPointType.IntermediateConnection},
            new (){connectionType = ConnectionPointType.IntermediateConnection},
        }, allocator));
        var intermediateNode1 = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>()
        {
            new (){connectionType = ConnectionPointType.IntermediateConnection},
            new (){connectionType = ConnectionPointType.IntermediateConnection},
        }, allocator));
        
        NodeLogic.connect(world, intermediateNode0->getConnectionPoint(1), intermediateNode1->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);
        // Here the points are read through the handle's p field instead of world.get.
        assert(intermediateNode0->getConnectionPoint(0).p->distanceFromProducer == -1);
        assert(intermediateNode0->getConnectionPoint(1).p->distanceFromProducer == -1);
        assert(intermediateNode1->getConnectionPoint(0).p->distanceFromProducer == -1);
        assert(intermediateNode1->getConnectionPoint(1).p->distanceFromProducer == -1);
        
        var outNode = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>()
        {
            new (){connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Spark},
            new (){connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Aether}
        }, allocator));
        NodeLogic.connect(world, intermediateNode0->getConnectionPoint(0), outNode->getConnectionPoint(1));
        NodeLogic.updateIfNeeded(world);
        // The Aether output was just linked to intermediateNode0, yet every point, including its
        // own, is still expected at -1.
        assert(intermediateNode0->getConnectionPoint(0).p->distanceFromProducer == -1);
        assert(intermediateNode0->getConnectionPoint(1).p->distanceFromProducer == -1);
        assert(intermediateNode1->getConnectionPoint(0).p->distanceFromProducer == -1);
        assert(intermediateNode1->getConnectionPoint(1).p->distanceFromProducer == -1);
        assert(outNode->getConnectionPoint(0).p->distanceFromProducer == -1);
        assert(outNode->getConnectionPoint(1).p->distanceFromProducer == -1);
    }
    
    /// <summary>
    /// Checks the consuming flag. Points can be satisfied without consuming while the chain from
    /// the producer ends at an intermediate. Once a matching input closes the chain, every point
    /// along it consumes. Cutting one link turns consuming off upstream and makes everything past
    /// the cut unsatisfied.
    /// </summary>
    public static unsafe void testIsConsuming()
    {
        var world = PiperMain.p.game.world = new World();
        var outNode = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>()
        {
            new (){connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark},
        }, allocator));
        var midNode0 = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>()
        {
            new (){connectionType = ConnectionPointType.IntermediateConnection},
            new (){connectionType = ConnectionPointType.IntermediateConnection},
        }, allocator));
        var midNode1 = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>()
        {
            new (){connectionType = ConnectionPointType.IntermediateConnection},
            new (){connectionType = ConnectionPointType.IntermediateConnection},
        }, allocator));
        var inNode = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>()
        {
            new (){connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Spark}
        }, allocator));
        NodeLogic.connect(world, outNode->getConnectionPoint(0), midNode0->getConnectionPoint(0));
        NodeLogic.connect(world, midNode0->getConnectionPoint(1), midNode1->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);
        assert(world.get(outNode->getConnectionPoint(0))->satisfied);
        // The producer is satisfied but not consuming, because no input draws from it yet.
        assert(!world.get(outNode->getConnectionPoint(0))->consuming);
        assert(world.get(midNode0->getConnectionPoint(0))->satisfied);
        assert(!world.get(midNode0->getConnectionPoint(0))->consuming);
        assert(world.get(midNode0->getConnectionPoint(1))->satisfied);
        assert(!world.get(midNode0->getConnectionPoint(1))->consuming);
        assert(world.get(midNode1->getConnectionPoint(0))->satisfied);
        assert(!world.get(midNode1->getConnectionPoint(0))->consuming);
        assert(world.get(midNode1->getConnectionPoint(1))->satisfied);
        assert(!world.get(midNode1->getConnectionPoint(1))->consuming);
        assert(!world.get(inNode->getConnectionPoint(0))->satisfied);
        // An unconnected input is neither satisfied nor consuming.
        assert(!world.get(inNode->getConnectionPoint(0))->consuming);
        // Closing the chain at the Spark input is what switches consuming on for all six points,
        // as checked below.
        NodeLogic.connect(world, midNode1->getConnectionPoint(1), inNode->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);
        assert(world.get(outNode->getConnectionPoint(0))->satisfied);
        assert(world.get(outNode->getConnectionPoint(0))->consuming);
        assert(world.get(midNode0->getConnectionPoint(0))->satisfied);
        assert(world.get(midNode0->getConnectionPoint(0))->consuming);
        assert(world.get(midNode0->getConnectionPoint(1))->satisfied);
        assert(world.get(midNode0->getConnectionPoint(1))->consuming);
        assert(world.get(midNode1->getConnectionPoint(0))->satisfied);
        assert(world.get(midNode1->getConnectionPoint(0))->consuming);
        assert(world.get(midNode1->getConnectionPoint(1))->satisfied);
        assert(world.get(midNode1->getConnectionPoint(1))->consuming);
        assert(world.get(inNode->getConnectionPoint(0))->satisfied);
        assert(world.get(inNode->getConnectionPoint(0))->consuming);
        // Only midNode1's point 0 is named, and the asserts expect its link to midNode0 to be cut.
        NodeLogic.disconnect(world, midNode1->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);
        // Upstream of the cut, points stay satisfied by the producer but stop consuming, since no
        // input is reachable any more.
        assert(world.get(outNode->getConnectionPoint(0))->satisfied);
        assert(!world.get(outNode->getConnectionPoint(0))->consuming);
        assert(world.get(midNode0->getConnectionPoint(0))->satisfied);
        assert(!world.get(midNode0->getConnectionPoint(0))->consuming);
        assert(world.get(midNode0->getConnectionPoint(1))->satisfied);
        assert(!world.get(midNode0->getConnectionPoint(1))->consuming);
        // Downstream of the cut, including the far intermediate point and the input, nothing is
        // satisfied.
        assert(!world.get(midNode1->getConnectionPoint(0))->satisfied);
        assert(!world.get(midNode1->getConnectionPoint(0))->consuming);
        assert(!world.get(midNode1->getConnectionPoint(1))->satisfied);
        assert(!world.get(midNode1->getConnectionPoint(1))->consuming);
        assert(!world.get(inNode->getConnectionPoint(0))->satisfied);
        assert(!world.get(inNode->getConnectionPoint(0))->consuming);
    }
    
    /// <summary>
    /// Checks that a new PropAllocator has at least two free slabs. Allocations take them in order,
    /// slab 0 then slab 1, with header index set to 1 and 2. Freeing clears the allocated flag and
    /// makes tryGet return null. Reallocating reuses slab 0 and slab 1 in the same order with the
    /// same index values.
    /// </summary>
    public static unsafe void testSlabAllocator()
    {
        PropAllocator propAllocator = new();
        assert(propAllocator.slabs.size >= 2);
        var slab0 = propAllocator.slabs.get(0);
        assert(!slab0->slabHeader.allocated);
        var slab1 = propAllocator.slabs.get(1);
        assert(!slab1->slabHeader.allocated);
        
        var i1 = propAllocator.allocate(allocator);
        var p1 = propAllocator.get(i1);
        // get on the returned handle points straight at the first slab in the slabs array.
        assert(p1 == slab0);
        assert(slab0->slabHeader.allocated);
        // The header index is one more than the slab's array position in both allocations: slab 0
        // gets 1, slab 1 gets 2.
        assert(slab0->slabHeader.index == 1);
        var i2 = propAllocator.allocate(allocator);
        var p2 = propAllocator.get(i2);
        assert(p2 == slab1);
        assert(slab1->slabHeader.allocated);
        assert(slab1->slabHeader.index == 2);
        
        propAllocator.free(i1);
        propAllocator.free(i2);
        // tryGet() returns null for a freed handle.
        assert(propAllocator.tryGet(i1) == null);
        assert(propAllocator.tryGet(i2) == null);
        assert(!slab0->slabHeader.allocated);
        assert(!slab1->slabHeader.allocated);
        
        // After both frees, allocation starts again from slab 0, so freed slabs are handed out
        // again before any later ones.
        var i3 = propAllocator.allocate(allocator);
        var p3 = propAllocator.get(i3);
        assert(p3 == slab0);
        assert(slab0->slabHeader.allocated);
        assert(slab0->slabHeader.index == 1);
        var i4 = propAllocator.allocate(allocator);
        var p4 = propAllocator.get(i4);
        assert(p4 == slab1);
        assert(slab1->slabHeader.allocated);
        assert(slab1->slabHeader.index == 2);
    }

    /// <summary>
    /// Sets each of the 32 bits alone and checks that only that bit reads true, including bit 31,
    /// the sign bit of an int.
    /// </summary>
    public static void testBit32()
    {
        int i32 = 0;
        for (int i = 0; i < 32; i++)
        {
            Bit.set(ref i32, i, true);
            for (int j = 0; j < 32; j++)
            {
                if (i == j) assert(Bit.get(i32, j));
                else assert(!Bit.get(i32, j));
            }
            // Clearing the bit again returns i32 to 0, so the next pass checks a single set bit
            // once more.
            Bit.set(ref i32, i, false);
        }
    }
    
    /// <summary>
    /// Same check as testBit32 over the 8 bits of a byte, using Bit's byte overloads.
    /// </summary>
    public static void testBit8()
    {
        byte b8 = 0;
        for (int i = 0; i < 8; i++)
        {
            Bit.set(ref b8, i, true);
            for (int j = 0; j < 8; j++)
            {
                if (i == j) assert(Bit.get(b8, j));
                else assert(!Bit.get(b8, j));
            }
            Bit.set(ref b8, i, false);
        }
    }
    
    
    /// <summary>
    /// runs all tests
    /// </summary>
    public static void testsMain()
    {
        // Must come before the graph and allocator tests, which all pass this shared allocator.
        allocator = new();
        
        Tests.testBit32();
        Tests.testBit8();
        Tests.testOneOutput();
        Tests.testOneInputOneOutput();
        Tests.testIntermediate();
        Tests.testIntermediateWrongType();
        Tests.testMakeASandwich();
        Tests.testUnsatisfiedIntermediates();
        // testUnsatisfiedIntermediates runs before testConnectionDirection; each builds its own
        // World, so their order does not affect results.
        Tests.testConnectionDirection();
        Tests.testIsConsuming();
        Tests.testSlabAllocator();
        
        // Clears the global so no test graph stays live once the tests finish.
        PiperMain.p.game.world = null;
        
        Debug.Log("all tests passed successfully!");
    }
}
