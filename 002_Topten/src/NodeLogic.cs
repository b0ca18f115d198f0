/*
 * Keeps the pipe network of nodes and their connection points in a World, and recomputes flow
 * state from it. Adding or removing nodes and linking or unlinking points set world.data.dirty
 * whenever they change something. updateIfNeeded does nothing until that flag is set; when it is
 * set, it resets every point and spreads the satisfied state outward from Output points. It then
 * spreads the consuming state back from Input points, derives each node's state, and rebuilds the
 * directed connection and pipe line lists. Intermediate nodes pass flow between their points 0 and
 * 1, so every walk continues through one into the other.
 */
using System;
using System.Collections.Generic;

public static unsafe partial class NodeLogic {
    public static int BUCKET_MAX = 6;
    
    
    /// <summary>
    /// Adds a node and connection points. Does not connect them to anything.
    /// </summary>
    public static NodeHandle addNode(World world, List<ConnectionPointPrototype> connections, AllocatorContext allocator) {
        // The emptiness check runs before any allocation, so this case leaves nothing allocated.
        if (connections.Count == 0) throw new Exception("empty node is not allowed");
        var node = world.nodes.allocate(allocator);
        var nodePtr = world.get(node);
        for (var i = 0; i < connections.Count; i++) {
            var prototype = connections[i];
            // The reserved connection types may not be used for real points.
            SUtil.ReleaseAssert(prototype.connectionType != ConnectionPointType.Reserved0 && prototype.connectionType != ConnectionPointType.Reserved1, "");
            var cp = world.connectionPoints.allocate(allocator);
            var cpPtr = world.get(cp);
            cpPtr->pipeType = prototype.pipeType;
            cpPtr->connectionType = prototype.connectionType;
            cpPtr->setStaticItemType(world, prototype.staticItemType);
            // Owner and position are stored on the point so intermediateGetOtherSide can find its
            // sibling point without searching.
            cpPtr->owner = node;
            cpPtr->indexInOwner = i;
            
            nodePtr->addConnectionPoint(cp);
            
            // start checks
            if (connections[0].connectionType == ConnectionPointType.IntermediateConnection && prototype.connectionType != ConnectionPointType.IntermediateConnection) {
                throw new Exception("intermediate + non intermediate connections can't be mixed");
            }
            if (connections[0].connectionType != ConnectionPointType.IntermediateConnection && prototype.connectionType == ConnectionPointType.IntermediateConnection) {
                throw new Exception("intermediate + non intermediate connections can't be mixed");
            }
            // Intermediate points take their item type from the flow through them, so a static
            // type is rejected.
            if (prototype.connectionType == ConnectionPointType.IntermediateConnection && prototype.staticItemType != FluidPrototypeId.None) {
                throw new Exception("intermediate connections are not allowed to have static types");
            }
        }
        
        
        // Only marks the world dirty; states are recomputed on the next updateIfNeeded.
        world.data.dirty = true;
        return node;
    }

    public static void removeNode(World world, NodeHandle nodeHandle) {
        var nodePtr = world.get(nodeHandle);
        // Each point is unlinked before it is freed, so no partner keeps a connectedTo that refers
        // to a freed point.
        for (int i = 0; i < nodePtr->connectionPointCount; i++) {
            var connectionPointHandle = nodePtr->getConnectionPoint(i);
            disconnect(world, connectionPointHandle);
            world.free(connectionPointHandle);
        }
        world.free(nodeHandle); // do after we delete all connection points
        world.data.dirty = true;
    }
    
    /// <summary>
    /// Links two free points with a pipe. Both must resolve, be different and not be linked yet.
    /// </summary>
    public static void connect(World world, ConnectionPointHandle a, ConnectionPointHandle b) {
        var aPtr = world.get(a);
        var bPtr = world.get(b);
        // Both checks run after the lookups, so both handles must already resolve.
        SUtil.ReleaseAssert(a != b, "can't connect a point to itself");
        SUtil.ReleaseAssert(aPtr->connectedTo == null && bPtr->connectedTo == null, "connection point is already connected");
        // Links are stored on both sides, and disconnect relies on that to clear the partner's
        // back link.
        aPtr->connectedTo = b;
        bPtr->connectedTo = a;
        world.data.dirty = true;
    }

    /// <summary>
    /// Unlinks a point from whatever it is linked to. A null or unlinked point is left as it is.
    /// </summary>
    public static void disconnect(World world, ConnectionPoint* a) {
        // A null pointer here also covers a handle that tryGet could not resolve in the handle
        // overload.
        if (a == null) return;
        var other = world.tryGet(a->connectedTo);
        // The partner's back link is cleared first, while a->connectedTo still names it.
        if (other != null) other->connectedTo = ConnectionPointHandle.Null;
        // The world is marked dirty only when something was actually linked; a stale handle that
        // no longer resolves is still cleared and still marks the world dirty.
        if (a->connectedTo == ConnectionPointHandle.Null && other == null) return;
        a->connectedTo = ConnectionPointHandle.Null;
        world.data.dirty = true;
    }

    /// <summary>
    /// Rebuilds world.directedConnections (one pair per pipe link, nearer the producer first) and
    /// world.pipeLines (each run of pipe from end to end through intermediate spheres).
    /// </summary>
    public static void recalculateDirectedConnectionList(World world) {
        // Both lists are rebuilt from scratch on each call.
        world.directedConnections.Clear();
        world.pipeLines.Clear();
        var slabs = world.connectionPoints.slabs;

        for (int i = 0; i < slabs.size; i++) {
            var point = slabs.get(i);
            // Free slab slots are skipped because their contents are not live points.
            if (!point->slabHeader.allocated) continue;
            var other = world.tryGet(point->connectedTo);
            // Each link is seen from both ends, so it is added only once, from the end with the
            // lower slab index.
            if (other == null || other->slabHeader.index < point->slabHeader.index) continue;
            world.directedConnections.Add(new ConnectionPair(world, point->getHandleToSelf(), point->connectedTo));
        }

        // A line starts at a linked non-intermediate point, or at an intermediate point whose own
        // link is free; what is left afterwards are closed loops of spheres.
        var visited = world.scratchIntSet1;
        // Visited holds slab positions, which are slabHeader.index - 1; the set is shared scratch
        // space, so it is cleared before use and again at the end.
        visited.Clear();
        for (int i = 0; i < slabs.size; i++) {
            var point = slabs.get(i);
            if (!point->slabHeader.allocated || visited.Contains(i)) continue;
            bool intermediate = point->connectionType == ConnectionPointType.IntermediateConnection;
            if (intermediate ? point->connectedTo != null : point->connectedTo == null) continue;
            addPipeLine(world, point, intermediate, visited);
        }
        // Runs after the first loop has marked every point on an open line, so any intermediate
        // point still unvisited sits on a closed loop.
        for (int i = 0; i < slabs.size; i++) {
            var point = slabs.get(i);
            if (!point->slabHeader.allocated || visited.Contains(i)) continue;
            if (point->connectionType != ConnectionPointType.IntermediateConnection) continue;
            addPipeLine(world, point, true, visited);
        }
        visited.Clear();
    }

    private static void addPipeLine(World world, ConnectionPoint* start, bool throughSphereFirst, HashSet<int> visited) {
        // Alternates between following a pipe link and crossing a sphere. Example: Output O →
        // sphere point S0, sphere point S1 → Input I, started at O, gives the line O, S0, S1, I.
        var line = new PipeLine { pipeType = start->pipeType };
        var current = start;
        bool throughSphere = throughSphereFirst;
        // visited.Add returns false for a point already on a line, which stops closed loops from
        // being walked forever.
        while (current != null && visited.Add(current->slabHeader.index - 1)) {
            line.points.Add(current->getHandleToSelf());
            if (throughSphere) {
                // Crossing is only possible inside an intermediate node; at any other point the
                // line ends.
                current = current->connectionType == ConnectionPointType.IntermediateConnection ? intermediateGetOtherSide(world, current) : null;
            } else {
                current = world.tryGet(current->connectedTo);
            }
            throughSphere = !throughSphere;
        }
        // A single point with nothing to reach is dropped; an intermediate node with both points
        // unlinked still yields a two-point line.
        if (line.points.Count >= 2) world.pipeLines.Add(line);
    }

    public static void connect(World world, ConnectionPoint* a, ConnectionPoint* b) {
        // Converts both pointers to handles so the handle overload's checks still apply.
        connect(world, a->getHandleToSelf(), b->getHandleToSelf());
    }

    public static void disconnect(World world, ConnectionPointHandle a) {
        // An unresolved handle becomes null, and the pointer overload then returns without
        // changes.
        disconnect(world, world.tryGet(a));
    }
    
    public static void updateIfNeeded(World world) {
        // Skips all work while nothing has changed since the last recalculation.
        if (!world.data.dirty) return;
        
        // order doesn't matter here
        var notSatisfiedConnectionPoints = world.scratchIntSet1;
        var notConsumingConnectionPoints = world.scratchIntSet2;
        notSatisfiedConnectionPoints.Clear();
        notConsumingConnectionPoints.Clear();

        int totalConnections = 0;
        int totalNodesAllocated = 0;
        
        // reset states
        for (int nodeIdx = 0; nodeIdx < world.nodes.slabs.size; nodeIdx++) {
            var node = world.nodes.slabs.get(nodeIdx);
            if (!node->slabHeader.allocated) continue;
            totalNodesAllocated++;
            
            node->satisfied = false;
            
            for (int i = 0; i < node->connectionPointCount; i++) {
                totalConnections++;
                var connectionPointHandle = node->getConnectionPoint(i);
                var connectionPoint = world.get(connectionPointHandle);
                
                // Every point starts with no item and distance -1, so a point that is not reached
                // keeps those values.
                connectionPoint->currentItemType = FluidPrototypeId.None;
                connectionPoint->distanceFromProducer = -1;
                
                connectionPoint->satisfied = false;
                connectionPoint->consuming = false;
                
                notSatisfiedConnectionPoints.Add(connectionPoint->slabHeader.index-1); // has to be -1 because it's a hash set...
                notConsumingConnectionPoints.Add(connectionPoint->slabHeader.index-1); // has to be -1 because it's a hash set...
            }
            
        }
        
        int visitCountA = 0;
        // Satisfied must be computed first: the Output case of propagateConsumingState reads
        // point->satisfied.
        propagateSatisfiedState(world, notSatisfiedConnectionPoints, ref visitCountA, world.scratchIntList);
        
        int visitCountB = 0;
        propagateConsumingState(world, notConsumingConnectionPoints, ref visitCountB, world.scratchIntList);
        
        // set node states
        for (int nodeIdx = 0; nodeIdx < world.nodes.slabs.size; nodeIdx++) {
            var node = world.nodes.slabs.get(nodeIdx);
            if (!node->slabHeader.allocated) continue;


            // An intermediate node is satisfied as soon as any one of its points is, since flow
            // through it can arrive from either side.
            if (node->isIntermediateNode(world)) {
                for (int connection = 0; connection < node->connectionPointCount; connection++) {
                    var connectionPointHandle = node->getConnectionPoint(connection);
                    var point = world.get(connectionPointHandle);

                    if (point->satisfied) {
                        node->satisfied = true;
                        break;
                    }
                }
            } else {
                // Only Input points are checked, so a node with no inputs, such as a pure
                // producer, is always satisfied.
                bool satisfied = true;
                for (int connection = 0; connection < node->connectionPointCount; connection++) {
                    var connectionPointHandle = node->getConnectionPoint(connection);
                    var point = world.get(connectionPointHandle);
                    if (point->connectionType == ConnectionPointType.Input) {
                        if (!point->satisfied) {
                            satisfied = false;
                            break;
                        }
                    }
                }

                if (satisfied) node->satisfied = true;
            }
        }

        visitCountA += visitCountB;
        
        // The pipe lists are rebuilt in the same pass, so they match the links the states were
        // computed from.
        recalculateDirectedConnectionList(world);
        // Cleared last, so an exception partway through leaves the world marked dirty and the next
        // call retries.
        world.data.dirty = false;
    }
    
    private static void propagateSatisfiedState(World world, HashSet<int> notSatisfiedConnectionPoints, ref int visitCount, List<int> scratchIntList) {
        // Repeats full passes until a pass satisfies nothing new; points never become unsatisfied
        // here, so there are at most one more pass than there are points.
        bool mightHaveSatisfiedANode = true;
        while (mightHaveSatisfiedANode) {
            mightHaveSatisfiedANode = false;

            // Removal is collected and applied after the foreach, because changing a HashSet while
            // enumerating it throws InvalidOperationException.
            var toRemove = scratchIntList;
            toRemove.Clear();
            
            foreach (var index in notSatisfiedConnectionPoints) {
                var point = world.connectionPoints.slabs.get(index);
                visitCount++;
                
                if (!point->satisfied) {
                    switch (point->connectionType) {
                        case ConnectionPointType.Output:
                            // A producing Output starts a chain with distance 0 and its own static
                            // item type.
                            if (PropLogic.outputPointSatisfied(world, point)) {
                                point->currentItemType = point->staticItemType;
                                point->satisfied = true;
                                point->distanceFromProducer = 0;
                                mightHaveSatisfiedANode = true;
                            }
                            break;
                        case ConnectionPointType.IntermediateConnection:
                            var currentPoint = point;
                            // Walks along a run of spheres in one go, alternately crossing a node
                            // and following a pipe, until it reaches a non-intermediate point, an
                            // already satisfied one, or a dead end.
                            while (currentPoint != null && currentPoint->connectionType == ConnectionPointType.IntermediateConnection && !currentPoint->satisfied) {
                                
                                var otherSide = intermediateGetOtherSide(world, currentPoint);


                                var satisfiedPoint = world.tryGet(currentPoint->connectedTo);

                                // why? because consume changes the moment these are satisfied
                                if (otherSide->satisfied)   {
                                    currentPoint->satisfied = true;
                                    toRemove.Add(currentPoint->slabHeader.index-1);
                                    mightHaveSatisfiedANode = true;
                                    
                                    currentPoint->currentItemType = otherSide->currentItemType;
                                    // Distance counts hops from the producer: Output 0, the sphere
                                    // point it feeds 1, that sphere's other point 2, the Input
                                    // beyond it 3.
                                    currentPoint->distanceFromProducer = (short) (otherSide->distanceFromProducer + 1);
                                    
                                    // Flow came in through the sibling point, so the walk
                                    // continues out along this point's pipe.
                                    currentPoint = satisfiedPoint;
                                    
                                } else if (satisfiedPoint != null && satisfiedPoint->satisfied) {
                                    currentPoint->satisfied = true;
                                    toRemove.Add(currentPoint->slabHeader.index-1);
                                    mightHaveSatisfiedANode = true;
                                    
                                    currentPoint->currentItemType = satisfiedPoint->currentItemType;
                                    currentPoint->distanceFromProducer = (short) (satisfiedPoint->distanceFromProducer + 1);
                                    // Flow came in over the pipe, so the walk continues across the
                                    // node to the sibling point.
                                    currentPoint = otherSide;
                                } else {
                                    currentPoint = null;
                                }
                            }
                            
                            break;
                        case ConnectionPointType.Input:
                            // An Input accepts only a satisfied partner that carries exactly its
                            // static item type; a satisfied pipe carrying another fluid leaves it
                            // unsatisfied.
                            if (world.tryGet(point->connectedTo) != null && world.get(point->connectedTo)->currentItemType == point->staticItemType && world.get(point->connectedTo)->satisfied) {
                                point->currentItemType = point->staticItemType;
                                point->satisfied = true;
                                point->distanceFromProducer = (short) (world.get(point->connectedTo)->distanceFromProducer + 1);
                                mightHaveSatisfiedANode = true;
                            }
                            break;
                    }
                }

                // Points satisfied by the walk may be added twice; removing a missing key from a
                // HashSet does nothing, so duplicates are harmless.
                if (point->satisfied) toRemove.Add(index);
            }

            foreach (var i in toRemove) {
                // this takes advantage of the assumption that the node will never re-dirty after being marked as clean.
                notSatisfiedConnectionPoints.Remove(i);
            }
        }
    }

    private static void propagateConsumingState(World world, HashSet<int> notConsumingConnectionPoints, ref int visitCount, List<int> scratchIntList) {
        bool mightHaveConsumedANode = true;
        // Same fixpoint scheme as the satisfied pass, run in the opposite direction, from
        // consumers back toward producers.
        while (mightHaveConsumedANode) {
            mightHaveConsumedANode = false;

            var toRemove = scratchIntList;
            toRemove.Clear();
            
            foreach (var index in notConsumingConnectionPoints) {
                var point = world.connectionPoints.slabs.get(index);
                visitCount++;
                
                if (!point->consuming) {
                    switch (point->connectionType) {
                        case ConnectionPointType.Output:
                            // An Output consumes only if it is producing and the point at the
                            // other end of its pipe consumes.
                            if (point->satisfied && world.tryGet(point->connectedTo) != null && world.get(point->connectedTo)->consuming) {
                                point->consuming = true;
                                mightHaveConsumedANode = true;
                            }
                            break;
                        case ConnectionPointType.Input:
                            // Demand starts at Inputs that PropLogic reports as consuming.
                            if (PropLogic.inputPointConsuming(world, point)) {
                                point->consuming = true;
                                mightHaveConsumedANode = true;
                            }
                            break;
                        case ConnectionPointType.IntermediateConnection:
                            var currentPoint = point;
                            // Same sphere walk as the satisfied pass, but it copies only the
                            // consuming flag, not item type or distance.
                            while (currentPoint != null && currentPoint->connectionType == ConnectionPointType.IntermediateConnection && !currentPoint->consuming) {
                                var otherSide = intermediateGetOtherSide(world, currentPoint);
                                
                                
                                var consumedPoint = world.tryGet(currentPoint->connectedTo);
                                
                                // why? because satisfied changes the moment these are consumed.
                                if (otherSide->consuming) {
                                    
                                    currentPoint->consuming = true;
                                    toRemove.Add(currentPoint->slabHeader.index-1);
                                    mightHaveConsumedANode = true;
                                    
                                    // Demand came from the sibling point, so the walk continues
                                    // outward along this point's pipe.
                                    currentPoint = consumedPoint;
                                    
                                } else if (consumedPoint != null && consumedPoint->consuming) {
                                    
                                    currentPoint->consuming = true;
                                    toRemove.Add(currentPoint->slabHeader.index-1);
                                    mightHaveConsumedANode = true;
                                    
                                    
                                    // Demand came over the pipe, so the walk continues across the
                                    // node to the sibling point.
                                    currentPoint = otherSide;
                                    
                                } else {
                                    currentPoint = null;
                                }
                            }
                            break;
                    }
                }

                // As in the satisfied pass, duplicates that the walk already queued are harmless.
                if (point->consuming) toRemove.Add(index);
            }

            foreach (var i in toRemove) {
                // this takes advantage of the assumption that the node will never un-satisfy after being marked as clean.
                notConsumingConnectionPoints.Remove(i);
            }
        }
    }
    
    
    public static ConnectionPoint* intermediateGetOtherSide(World world, ConnectionPoint* connectionPoint) {
        SUtil.DebugAssert(connectionPoint->connectionType == ConnectionPointType.IntermediateConnection, "");
        // Pairs point 0 with point 1; any other index maps to 0.
        return world.get(world.get(connectionPoint->owner)->getConnectionPoint(connectionPoint->indexInOwner == 0 ? 1 : 0));
    }
    
    // these ones implement the intermediate stuff for you
    internal static ConnectionPoint* getConnectedToP(ConnectionPoint* point) {
        SUtil.DebugAssert(point->connectionType == ConnectionPointType.IntermediateConnection, "");
        // Same pairing as intermediateGetOtherSide, but resolved through the handles' .p pointers
        // without a World.
        return point->owner.p->getConnectionPoint(point->indexInOwner == 0 ? 1 : 0).p;
    }
    
    internal static void getBothConnectedTo(ConnectionPoint* inPoint, out ConnectionPoint* a, out ConnectionPoint* b) {
        // a is whatever this point's pipe leads to, or null when it is unlinked.
        a = inPoint->connectedTo.tryGetPointer();
        if (inPoint->connectionType == ConnectionPointType.IntermediateConnection) {
            var connectedToP = getConnectedToP(inPoint);
            // b is whatever the sibling point's pipe leads to, so an intermediate point reports
            // both neighbours of its sphere.
            b = connectedToP->connectedTo.tryGetPointer();
        } else {
            b = null; // nothing on the other side
        }
    }
}
