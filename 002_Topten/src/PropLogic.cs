/*
 * Runs the per-tick simulation and the player actions for placed props in a world where props,
 * nodes and connection points live in slab storage. setupProp builds a prop's nodes from its
 * prototype and seeds data for each type. update runs once per tick: it rebuilds research unlocks
 * and goal assignments, then advances refreshing containers, the Fabricator, the Consolidator and
 * fluid-adopting sinks, and drains life support once per second. The calculate methods turn the
 * sinks mapped to a goal in world.goalSinkToGoalMap into juice rates, so they depend on
 * recalculateGoalAssignments having run. The try methods apply player actions against
 * world.data.inventory, charging or refunding items.
 */
using System;
using System.Linq;
using UnityEngine;

public static partial class PropLogic
{
    /// <summary>
    /// Creates one node per prototype node, in prototype order, and points each back at the prop
    /// with its index, so getNode(i) and the node's indexInOwner agree. It then seeds the data for
    /// each type. In this file ulong.MaxValue marks a timer as not armed, and update replaces it
    /// with a real tick.
    /// </summary>
    public static unsafe void setupProp(World world, Prop* prop, AllocatorContext allocator)
    {
        var prototype = PropPrototypes.instance[prop->prototypeId];

        var prototypeNodes = prototype.nodes;

        for (int i = 0; i < prototypeNodes.Count; i++)
        {
            var node = NodeLogic.addNode(world, prototypeNodes[i].connections, allocator);
            world.get(node)->owner = prop->getHandleToSelf();
            world.get(node)->indexInOwner = i;
            prop->addNode(node);
        }

        switch (prop->prototypeId)
        {
            case PropPrototypeId.ToolRack or PropPrototypeId.OverheadLocker or PropPrototypeId.OxyRack or PropPrototypeId.LootablePanel or PropPrototypeId.CanisterRack:
                prop->data.refreshable.nextRefreshTick = ulong.MaxValue;
                break;

            case PropPrototypeId.PlaceableLamp:
                // The lamp yields a LightUnit when tryDisintegrateJunk takes it apart.
                prop->data.junk.givenItem = InventoryItemPrototypeId.LightUnit;
                break;

            case PropPrototypeId.Consolidator:
                prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                // maxStored follows upgrade slot 0 at setup, using the same two values that
                // trySetUpgradeSlot switches between.
                prop->data.itemMaker.maxStored = prop->getUpgraded(0) ? Constants.consolidatorStorage * Constants.consolidatorStorageUpgradeMod : Constants.consolidatorStorage;
                break;

            case PropPrototypeId.Fabricator:
                prop->data.slotCrafter.nextMakeTick = ulong.MaxValue;
                // Gives each new Fabricator the HackSpike recipe, which also sets slotCount and
                // the fluid type of the first connection point.
                trySetSlotCrafterRecipe(world, prop, InventoryItemPrototypeId.HackSpike);
                break;
        }
    }

    /// <summary>
    /// Advances each allocated prop by one tick, dispatching on prototype; props of other types are
    /// passed over. The two per-second blocks at the end run only on ticks that are a multiple of
    /// TICKS_PER_SECOND.
    /// </summary>
    public static unsafe void update(World world)
    {
        // Research unlocks are rebuilt from nothing every tick. Base is set first, then each
        // ResearchNode in the loop sets its own again, so an unlock lasts only while its node
        // stays satisfied or the debug cheat is on.
        world.data.researchData = new ResearchData();
        world.data.researchData.setUnlocked(ResearchId.Base, true);

        // Rebuilt each tick so that the juice rates used at the end count sinks and goals placed
        // or removed since the last tick.
        recalculateGoalAssignments(world);

        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            // Slab slots can be free; only allocated ones hold live props.
            if(!prop->slabHeader.allocated)
            {
                continue;
            }

            switch (prop->prototypeId)
            {
                // A goal sink takes on the fluid arriving at its first connection point, but only
                // when that fluid is in goalSinkNodeFluidTypes; otherwise it keeps its last type.
                case PropPrototypeId.EndGoalSink:
                    var node = world.get(prop->getNode(0));
                    var connectionPoint = world.get(node->getConnectionPoint(0));

                    // Nothing is connected, so there is no incoming fluid to read.
                    if(connectionPoint->connectedTo == null)
                    {
                        break;
                    }

                    bool isSameFluid = connectionPoint->staticItemType == connectionPoint->connectedTo.p->currentItemType;

                    if(isSameFluid)
                    {
                        break;
                    }

                    bool isGoalFluid = Constants.goalSinkNodeFluidTypes.Contains(connectionPoint->connectedTo.p->currentItemType);

                    if(!isGoalFluid)
                    {
                        break;
                    }

                    connectionPoint->setStaticItemType(world, connectionPoint->connectedTo.p->currentItemType);

                    world.data.dirty = true;
                    break;

                // Same adoption as the goal sink, except that any fluid other than None is
                // accepted.
                case PropPrototypeId.HabPanel3:
                    node = world.get(prop->getNode(0));
                    connectionPoint = world.get(node->getConnectionPoint(0));

                    if(connectionPoint->connectedTo == null)
                    {
                        break;
                    }

                    isSameFluid = connectionPoint->staticItemType == connectionPoint->connectedTo.p->currentItemType;

                    if(isSameFluid)
                    {
                        break;
                    }

                    bool isNone = connectionPoint->connectedTo.p->currentItemType == FluidPrototypeId.None;

                    if(isNone)
                    {
                        break;
                    }

                    connectionPoint->setStaticItemType(world, connectionPoint->connectedTo.p->currentItemType);

                    world.data.dirty = true;
                    break;

                // Latched once a player has come within the overclockers' reach of the goal.
                case PropPrototypeId.SubstrateMaker:
                    if (isAnyPlayerNear(world, prop->position))
                        world.data.goalData.hasBeenToSubstrateMaker = true;
                    break;

                // Same latch for LifeSupport; neither flag is cleared here.
                case PropPrototypeId.LifeSupport:
                    if (isAnyPlayerNear(world, prop->position))
                        world.data.goalData.hasBeenToLifeSupport = true;
                    break;

                case PropPrototypeId.HabPanel5:
                    // Sets the flag once upgrade slot 0 is filled; removing the upgrade later does
                    // not clear it.
                    if (!world.data.goalData.decontaminationOverridden && prop->getUpgraded(0))
                    {
                        world.data.goalData.decontaminationOverridden = true;
                    }
                    break;

                // Upgrade slot 0 marks the container as open. It closes itself once more than
                // refreshableAutoCloseTime ticks have passed since lastOpened.
                case PropPrototypeId.ToolRack or PropPrototypeId.OverheadLocker or PropPrototypeId.OxyRack or PropPrototypeId.LootablePanel or PropPrototypeId.CanisterRack:
                    if (prop->getUpgraded(0) && world.data.currentTick > prop->data.refreshable.lastOpened + Constants.refreshableAutoCloseTime)
                    {
                        prop->setUpgraded(0, false);
                        prop->data.refreshable.lastOpened = ulong.MaxValue;
                    }

                    bool containsUncollected = false;
                    // A false collected flag means the slot is empty, because tryCollectPart
                    // clears the flag when a part is taken; true means a part is waiting.
                    for (var slot = 0; slot < prop->data.refreshable.maxAmount; slot++)
                    {
                        if (!prop->data.refreshable.getCollected(slot))
                        {
                            containsUncollected = true;
                            break;
                        }
                    }

                    if(!prop->getUpgraded(0) && containsUncollected)
                    {
                        // The refill timer runs only while the container is closed and has an
                        // empty slot. It is armed once and not pushed back on later ticks, and
                        // opening or filling the container disarms it. Example: with 20 ticks per
                        // scrap and 3 per pull, a slot refills 60 ticks after arming.
                        if(prop->data.refreshable.nextRefreshTick == ulong.MaxValue)
                            prop->data.refreshable.nextRefreshTick = world.data.currentTick + (ulong)Constants.respawnTicksPerScrap * (ulong)prop->data.refreshable.amountPerPull;
                    }
                    else
                    {
                        prop->data.refreshable.nextRefreshTick = ulong.MaxValue;
                    }
                    
                    // One empty slot is refilled per interval, and the timer is re-armed at once
                    // so the next empty slot follows one interval later.
                    if(world.data.currentTick >= prop->data.refreshable.nextRefreshTick && containsUncollected)
                    {
                        for (var slot = 0; slot < prop->data.refreshable.maxAmount; slot++)
                        {
                            if (!prop->data.refreshable.getCollected(slot))
                            {
                                prop->data.refreshable.setCollected(slot, true);
                                break;
                            }
                        }

                        prop->data.refreshable.nextRefreshTick = world.data.currentTick + (ulong)Constants.respawnTicksPerScrap * (ulong)prop->data.refreshable.amountPerPull;
                    }
                    break;

                case PropPrototypeId.Fabricator:
                    // Counts pending slots: loaded with input but not yet holding output.
                    int outputCount = 0;
                    for(int j = 0; j < prop->data.slotCrafter.slotCount; j++)
                    {
                        if(prop->data.slotCrafter.getInput(j) && !prop->data.slotCrafter.getOutput(j))
                        {
                            outputCount++;
                        }
                    }

                    Node* mainNode = world.get(prop->getNode(0));

                    // Arms the craft timer from the current recipe's craftTime when the timer is
                    // idle, the main node is satisfied and work is pending. The break skips
                    // completion on the arming tick.
                    if(prop->data.slotCrafter.nextMakeTick == ulong.MaxValue && mainNode->satisfied && outputCount > 0) 
                    {  
                        prop->data.slotCrafter.nextMakeTick = world.data.currentTick + (ulong)Constants.fabricatorRecipes[prop->data.slotCrafter.recipe].craftTime;
                        break;
                    }
                    // Disarms the timer when the node loses satisfaction or nothing is pending. A
                    // later tick re-arms from scratch, so partial progress is not kept.
                    if(prop->data.slotCrafter.nextMakeTick < ulong.MaxValue && (!mainNode->satisfied || outputCount <= 0))
                    {
                        prop->data.slotCrafter.nextMakeTick = ulong.MaxValue;
                        break;
                    }

                    // Exact equality: a tick that is skipped because of the early breaks above
                    // leaves nextMakeTick in the past. Only the first slot with input and no output
                    // yet is turned into output; the next slot is armed again on a later tick.
                    if(prop->data.slotCrafter.nextMakeTick == world.data.currentTick)
                    {
                        for(int j = 0; j < prop->data.slotCrafter.slotCount; j++)
                        {
                            if(prop->data.slotCrafter.getInput(j) && !prop->data.slotCrafter.getOutput(j))
                            {
                                prop->data.slotCrafter.setInput(j, false);
                                prop->data.slotCrafter.setOutput(j, true);
                                prop->data.slotCrafter.nextMakeTick = ulong.MaxValue;
                                break;
                            }
                        }

                        prop->data.slotCrafter.nextMakeTick = ulong.MaxValue;
                    }
                    break;

                case PropPrototypeId.Consolidator:
                    // count is the number of satisfied nodes on the Consolidator.
                    int count = 0;

                    for(int j = 0; j < prop->nodeCount; j++)
                    {
                        var currentNode = world.get(prop->getNode(j));

                        if(currentNode->satisfied)
                        {
                            count++;
                        }
                    }

                    // Local function that captures count and prop and sets the next production
                    // tick. Example: 3 satisfied nodes give 1800 / 3 = 600 by integer division,
                    // times 0.8 = 480 ticks; 7 nodes give 1800 / 7 = 257, then 205 after
                    // truncation. The speed upgrade then scales that by
                    // consolidatorSpeedUpgradeMod.
                    void doMakeCalculation() {
                        if(count == 0)
                        {
                            prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                            return;
                        }

                        int ticks = (int)(1800 / count * 0.8f);

                        if(prop->getUpgraded(0))
                            ticks = (int)(ticks * Constants.consolidatorSpeedUpgradeMod);
                        
                        prop->data.itemMaker.nextMakeTick = (ulong)ticks + world.data.currentTick;
                    }

                    // Recomputes only when the satisfied-node count changes or the timer is
                    // disarmed, so a running timer is not restarted every tick; a changed count
                    // restarts it from the current tick.
                    if(prop->data.itemMaker.connectionCount != count || prop->data.itemMaker.nextMakeTick == ulong.MaxValue)
                    {
                        doMakeCalculation();
                        prop->data.itemMaker.connectionCount = count;
                    }

                    // Adds one unit per completed interval, capped at maxStored. At the cap the
                    // timer keeps cycling but storedCount stays where it is.
                    if(world.data.currentTick >= prop->data.itemMaker.nextMakeTick)
                    {
                        prop->data.itemMaker.storedCount++;
                        prop->data.itemMaker.storedCount = Math.Min(prop->data.itemMaker.storedCount, prop->data.itemMaker.maxStored);
                        doMakeCalculation();
                    }
                    break;

                case PropPrototypeId.ResearchNode:
                    // Upgrade slot 0 is required, and then every input point with a fluid type set
                    // must be satisfied. Inputs typed None are not checked, so an unset input
                    // cannot block the unlock.
                    bool satisfied = prop->getUpgraded(0);
                    var researchMainNode = world.get(prop->getNode(0));

                    for(int j = 0; j < researchMainNode->connectionPointCount; j++)
                    {
                        var pointInQuestion = world.get(researchMainNode->getConnectionPoint(j));

                        if(pointInQuestion->connectionType == ConnectionPointType.Input && pointInQuestion->staticItemType != FluidPrototypeId.None && !pointInQuestion->satisfied)
                        {
                            satisfied = false;
                            break;
                        }
                    }

                    // The debug cheat unlocks the research even when the node is unsatisfied, but
                    // hasEverUnlockedPipes below uses only real satisfaction.
                    world.data.researchData.setUnlocked(prop->data.researchNode.researchId, satisfied || world.data.goalData.debugTechCheat);

                    if(satisfied && prop->data.researchNode.researchId == ResearchId.VendingMachinesFluid)
                        world.data.goalData.hasEverUnlockedPipes = true;

                    break;
            }
        }

        // Once per second, life support loses points at the current decay rate. With no juice this
        // is about 1 point, so the points measure seconds at the unfed rate.
        if(world.data.currentTick % Constants.TICKS_PER_SECOND == 0)
        {
            double decayPerSecond = calculateLifeSupportDecayPerSecond(world);
            world.data.goalData.lifeSupportPointsRemaining -= decayPerSecond;

            // Latched, like hasEverUnlockedPipes.
            if(calculateLifeSupportSecondsRemaining(world) >= Constants.lifeSupportFirstThresholdTime)
                world.data.goalData.lifeSupportHasBeenOverFirstThreshold = true;
        }

        // Research points build up once per second until they reach juicePerSubstrate. The last
        // step may overshoot, and nothing here resets them.
        if(world.data.currentTick % Constants.TICKS_PER_SECOND == 0 && world.data.goalData.researchPointsProduced < Constants.juicePerSubstrate)
        {
            world.data.goalData.researchPointsProduced += calculateResearchPointsProducedPerSecond(world);
        }
    }

    static bool isAnyPlayerNear(World world, Vec3f position)
    {
        float reach = Constants.propPlacementSettings[PropPrototypeId.EndGoalSink].anchorMaxDistance;

        for (int i = 0; i < Constants.MAX_PLAYER_COUNT; i++)
        {
            var player = world.data.players.get(i);

            if (player.id.Equals(NetUid.Empty) || player.id.Equals(Constants.spectatorGuid))
                continue;

            if ((player.position - position).magnitude <= reach)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Divides the points left by the current decay rate, so the estimate assumes the present juice
    /// supply stays constant.
    /// </summary>
    public static double calculateLifeSupportSecondsRemaining(World world)
    {
        return world.data.goalData.lifeSupportPointsRemaining / calculateLifeSupportDecayPerSecond(world);
    }

    /// <summary>
    /// Life support points drain at 1 per second with nothing feeding the first LifeSupport prop.
    /// Goal juice fed to it slows the drain, down to the rate at which the initial points would
    /// last lifeSupportMaxPossibleTime once lifeSupportMaxRequiredGoalJuice is reached. Never zero.
    /// </summary>
    public static unsafe double calculateLifeSupportDecayPerSecond(World world)
    {
        // Only the first LifeSupport in goals is fed. If there is none the handle stays Null;
        // since recalculateGoalAssignments maps no sink to Null, the juice rate falls back to its
        // small base and decay stays at about 1 per second.
        var lifeSupportHandle = PropHandle.Null;

        for (int j = 0; j < world.goals.Count; j++)
        {
            var goalProp = world.tryGet(world.goals[j]);

            if (goalProp is not null && goalProp->prototypeId == PropPrototypeId.LifeSupport)
            {
                lifeSupportHandle = world.goals[j];
                break;
            }
        }

        // Example: with juice at half of lifeSupportMaxRequiredGoalJuice and a slowest decay of
        // 0.25, the rate is 1 − 0.5 × 0.75 = 0.625 points per second. Math.Min caps juice above
        // the required amount at a fraction of 1.
        double juiceFraction = Math.Min(1.0, calculateGoalJuicePerSecond(world, lifeSupportHandle) / (double)Constants.lifeSupportMaxRequiredGoalJuice);
        double slowestDecay = Constants.lifeSupportInitialTimeRemaining / Constants.lifeSupportMaxPossibleTime;
        return 1.0 - juiceFraction * (1.0 - slowestDecay);
    }

    /// <summary>
    /// Rebuilds world.goals from every SubstrateMaker and LifeSupport, then maps each EndGoalSink
    /// to its nearest goal by squared distance. The strict comparison gives ties to the goal listed
    /// first. With no goals the sinks are left unmapped and feed nothing. Both collections are
    /// cleared first, so removed props drop out.
    /// </summary>
    public static unsafe void recalculateGoalAssignments(World world)
    {
        world.goals.Clear();
        world.goalSinkToGoalMap.Clear();

        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if(!prop->slabHeader.allocated)
            {
                continue;
            }

            if(prop->prototypeId == PropPrototypeId.SubstrateMaker || prop->prototypeId == PropPrototypeId.LifeSupport)
                world.goals.Add(prop->getHandleToSelf());
        }

        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if(!prop->slabHeader.allocated)
            {
                continue;
            }

            if(prop->prototypeId == PropPrototypeId.EndGoalSink)
            {
                double closestDistanceSquared = double.MaxValue;
                var closestGoalHandle = PropHandle.Null;

                foreach (var goal in world.goals)
                {
                    var goalProp = world.get(goal);

                    var vectorToGoal = (Vector3)(goalProp->position - prop->position);
                    var distanceSquared = vectorToGoal.sqrMagnitude;

                    if(distanceSquared < closestDistanceSquared)
                    {
                        closestDistanceSquared = distanceSquared;
                        closestGoalHandle = goal;
                    }
                }

                if(closestGoalHandle != PropHandle.Null)
                    world.goalSinkToGoalMap[prop->getHandleToSelf()] = closestGoalHandle;
            }
        }
    }

    /// <summary>
    /// Returns the juice rate of the first SubstrateMaker in goals; when there is none, only the
    /// base rate of calculateGoalJuicePerSecond comes back.
    /// </summary>
    public static unsafe float calculateResearchPointsProducedPerSecond(World world)
    {
        var substrateHandle = PropHandle.Null;

        for (int j = 0; j < world.goals.Count; j++)
        {
            var goalProp = world.tryGet(world.goals[j]);

            if (goalProp is not null && goalProp->prototypeId == PropPrototypeId.SubstrateMaker)
            {
                substrateHandle = world.goals[j];
                break;
            }
        }

        return calculateGoalJuicePerSecond(world, substrateHandle);
    }

    /// <summary>
    /// Same lookup as above, but returns the handle itself, or PropHandle.Null when goals holds no
    /// SubstrateMaker.
    /// </summary>
    public static unsafe PropHandle SubstrateHandle(World world)
    {
        var substrateHandle = PropHandle.Null;

        for (int j = 0; j < world.goals.Count; j++)
        {
            var goalProp = world.tryGet(world.goals[j]);

            if (goalProp is not null && goalProp->prototypeId == PropPrototypeId.SubstrateMaker)
            {
                substrateHandle = world.goals[j];
                break;
            }
        }

        return substrateHandle;
    }

    /// <summary>
    /// Sums a value for each satisfied node of each sink mapped to goalConsumer, keyed by the fluid
    /// type of that node's first connection point. Each of the two upgrade slots doubles the value,
    /// and each claimed substrate divides it by 6. Example: value 10 with both upgrades is 40;
    /// after 2 substrates it is 40 / 36 ≈ 1.11.
    /// </summary>
    public static unsafe float calculateGoalJuicePerSecond(World world, PropHandle goalConsumer)
    {
        // The small positive base keeps the rate above zero, which matters because
        // GetSecondsUntilNextSubstrate divides by it.
        float total = 5e-05f;

        foreach (var goalSinkMap in world.goalSinkToGoalMap)
        {
            var prop = world.get(goalSinkMap.Key);

            if (world.goalSinkToGoalMap[prop->getHandleToSelf()] != goalConsumer)
            {
                continue;
            }

            for (int j = 0; j < prop->nodeCount; j++)
            {
                var node = world.get(prop->getNode(j));

                if (node->satisfied)
                {
                    float sinkVal = Constants.goalSinkNodeValues[world.get(node->getConnectionPoint(0))->staticItemType];

                    if (prop->getUpgraded(0)) sinkVal *= 2f;
                    if (prop->getUpgraded(1)) sinkVal *= 2f;

                    for (int k = 0; k < world.data.goalData.substratesClaimed; k++)
                    {
                        sinkVal /= 6f;
                    }

                    total += sinkVal;
                }
            }
        }

        return total;
    }

    /// <summary>
    /// Same sum as calculateGoalJuicePerSecond but in whole numbers, with no base and no division
    /// per substrate.
    /// </summary>
    public static unsafe int calculateEffortProvided(World world, PropHandle goalConsumer)
    {
        int total = 0;

        foreach (var goalSinkMap in world.goalSinkToGoalMap)
        {
            var prop = world.get(goalSinkMap.Key);

            if (world.goalSinkToGoalMap[prop->getHandleToSelf()] != goalConsumer)
            {
                continue;
            }

            for (int j = 0; j < prop->nodeCount; j++)
            {
                var node = world.get(prop->getNode(j));

                if (node->satisfied)
                {
                    int sinkVal = Constants.goalSinkNodeValues[world.get(node->getConnectionPoint(0))->staticItemType];

                    if (prop->getUpgraded(0)) sinkVal *= 2;
                    if (prop->getUpgraded(1)) sinkVal *= 2;

                    total += sinkVal;
                }
            }
        }

        return total;
    }

    /// <summary>
    /// An unsatisfied input never consumes, and a satisfied input on a ResearchNode always does.
    /// Otherwise an input consumes when its node has no outputs at all, or when at least one of its
    /// outputs is consuming.
    /// </summary>
    public static unsafe bool inputPointConsuming(World world, ConnectionPoint* point)
    {
        if(!point->satisfied) return false;

        Node* node = world.get(point->owner);
        // tryGet is used because a node need not belong to a prop; without one, only the output
        // rule below applies.
        Prop* prop = world.tryGet(node->owner);

        if (prop is not null)
        {
            switch (prop->prototypeId)
            {
                // Special cases
                case PropPrototypeId.ResearchNode:
                    return true;
            }
        }

        bool hasOutput = false;
        bool hasOutputConsuming = false;

        for (int i = 0; i < node->connectionPointCount; i++)
        {
            var connectionHandle = node->getConnectionPoint(i);
            var cpoint = world.get(connectionHandle);

            if(cpoint->connectionType == ConnectionPointType.Output)
            {
                hasOutput = true;
                if(cpoint->consuming) hasOutputConsuming = true;
            }
        }

        return hasOutputConsuming || !hasOutput;
    }

    /// <summary>
    /// Decides whether an output point provides. Some source props gate each output on the upgrade
    /// slot with the point's index, and SourceMulti shifts by one so that output 0 is always on.
    /// ResearchNode outputs follow the research unlock. All other outputs need every input on the
    /// same node satisfied, so a node with no inputs provides.
    /// </summary>
    public static unsafe bool outputPointSatisfied(World world, ConnectionPoint* point)
    {
        Node* node = world.get(point->owner);
        Prop* prop = world.tryGet(node->owner);

        var propId = prop is not null ? prop->prototypeId : PropPrototypeId.None;

        switch (propId)
        {
            // The when guards limit this rule to Spark outputs; other outputs of these props fall
            // through to the all-inputs rule.
            case PropPrototypeId.BioVat when point->staticItemType == FluidPrototypeId.Spark:
                return hasConnectedSparkInput(world, node);

            case PropPrototypeId.NanitePress when point->staticItemType == FluidPrototypeId.Spark:
                return hasConnectedSparkInput(world, node);

            case PropPrototypeId.SourceSpark:
                return prop->getUpgraded(point->indexInOwner);
            
            case PropPrototypeId.SourceMulti:
                if(point->indexInOwner == 0) return true;
                return prop->getUpgraded(point->indexInOwner - 1);

            case PropPrototypeId.SourceMultiOperations:
                return prop->getUpgraded(point->indexInOwner);

            // Special cases
            case PropPrototypeId.ResearchNode:
                return world.data.researchData.getUnlocked(prop->data.researchNode.researchId);
        }

        bool totalSatisfied = true;

        for (int i = 0; i < node->connectionPointCount; i++)
        {
            var connectionHandle = node->getConnectionPoint(i);
            var cpoint = world.get(connectionHandle);

            if(cpoint->connectionType == ConnectionPointType.Input)
            {
                if(!cpoint->satisfied)
                {
                    totalSatisfied = false;
                    break;
                }
            }
        }

        return totalSatisfied;
    }

    /// <summary>
    /// True if the node has any satisfied Spark input, whatever its other inputs.
    /// </summary>
    static unsafe bool hasConnectedSparkInput(World world, Node* node)
    {
        for (int i = 0; i < node->connectionPointCount; i++)
        {
            ConnectionPoint* inputPoint = world.get(node->getConnectionPoint(i));

            if (inputPoint->satisfied && inputPoint->connectionType == ConnectionPointType.Input && inputPoint->staticItemType == FluidPrototypeId.Spark)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// For refreshables a set collected flag marks a part ready to take: taking it clears the flag
    /// and adds amountPerPull of givenItem, and an empty slot does nothing. Other props look up a
    /// definition for each index in multiPartCollectableMap and mark the part collected when its
    /// research is unlocked and, if a needed item is set, at least one is held. The needed item is
    /// spent only when an item is obtained.
    /// </summary>
    public static unsafe void tryCollectPart(World world, Prop* prop, int index)
    {
        switch (prop->prototypeId)
        {
            case PropPrototypeId.ToolRack or PropPrototypeId.OverheadLocker or PropPrototypeId.OxyRack or PropPrototypeId.LootablePanel or PropPrototypeId.CanisterRack:
                if(prop->data.refreshable.getCollected(index))
                {
                    prop->data.refreshable.setCollected(index, false);
                    PiperMain.p.game.world.data.inventory.adjustCount(prop->data.refreshable.givenItem, prop->data.refreshable.amountPerPull);
                }
                break;

            default:
                var definition = Constants.multiPartCollectableMap[prop->prototypeId][index];

                bool researchRequirementSatisfied = PiperMain.p.game.world.data.researchData.getUnlocked(definition.requiredResearchId);
                bool itemRequirementSatisfied = definition.neededItem == InventoryItemPrototypeId.None || PiperMain.p.game.world.data.inventory.getCount(definition.neededItem) > 0;

                if(researchRequirementSatisfied && itemRequirementSatisfied)
                {
                    prop->data.multiPart.setCollected(index, true);

                    if(definition.obtainedItem != InventoryItemPrototypeId.None)
                    {
                        PiperMain.p.game.world.data.inventory.adjustCount(definition.obtainedItem, definition.obtainedAmount);
                        if(definition.neededItem != InventoryItemPrototypeId.None) PiperMain.p.game.world.data.inventory.adjustCount(definition.neededItem, -1);
                    }
                }

                break;
        }
    }

    /// <summary>
    /// Installing needs the slot empty, its research unlocked or none required, and enough items
    /// unless the item type is None; it removes itemQuantity from the inventory. Removing refunds
    /// the same quantity. A request for the state already held changes nothing.
    /// </summary>
    public static unsafe void trySetUpgradeSlot(World world, Prop* prop, int index, bool upgraded)
    {
        var definition = PropPrototypes.instance[prop->prototypeId].upgradeSlots[index];

        InventoryItemPrototypeId itemType = definition.itemType;
        int itemQuantity = definition.itemQuantity;
        bool researchCheck = definition.researchId == ResearchId.None || world.data.researchData.getUnlocked(definition.researchId);

        if((upgraded && !prop->getUpgraded(index)) && researchCheck && (world.data.inventory.getCount(itemType) >= itemQuantity || itemType == InventoryItemPrototypeId.None)) 
        {
            prop->setUpgraded(index, true);

            if(itemType != InventoryItemPrototypeId.None)
            {
                world.data.inventory.adjustCount(itemType, -itemQuantity);
            }

            world.data.dirty = true;

            switch(prop->prototypeId)
            {
                case PropPrototypeId.Consolidator:
                    // Raises the storage cap and disarms the timer so that update recomputes it
                    // with the speed upgrade applied.
                    prop->data.itemMaker.maxStored = Constants.consolidatorStorage * Constants.consolidatorStorageUpgradeMod;
                    prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                    break;

                case PropPrototypeId.OverheadLocker or PropPrototypeId.LootablePanel:
                    // Moving lastOpened 3600 ticks into the future holds off update's auto-close
                    // until 3600 plus refreshableAutoCloseTime ticks have passed.
                    prop->data.refreshable.lastOpened = world.data.currentTick + 3600;
                    break;
            }
        }
        else if(!upgraded && prop->getUpgraded(index))
        {
            prop->setUpgraded(index, false);

            if(itemType != InventoryItemPrototypeId.None)
            {
                world.data.inventory.adjustCount(itemType, itemQuantity);
            }

            world.data.dirty = true;

            switch(prop->prototypeId)
            {
                case PropPrototypeId.Consolidator:
                    // Empties storage into the inventory before the cap drops back, so storedCount
                    // does not sit above the smaller cap.
                    tryCollectItems(world, prop);
                    prop->data.itemMaker.maxStored = Constants.consolidatorStorage;
                    prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                    break;

                case PropPrototypeId.OverheadLocker or PropPrototypeId.LootablePanel:
                    prop->data.refreshable.lastOpened = ulong.MaxValue;
                    break;
            }
        }
    }

    /// <summary>
    /// Buys one unit of itemId for its recipe cost in Obtainium; an unknown item or an unaffordable
    /// purchase does nothing.
    /// </summary>
    public static void tryBuyItem(World world, InventoryItemPrototypeId itemId)
    {
        var prototype = InventoryItemPrototypes.instance[itemId];
        if(prototype is null) return;

        int cost = prototype.recipe.cost;

        if(world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium) >= cost)
        {
            world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, cost * -1);
            world.data.inventory.adjustCount(itemId, 1);
        }
    }

    /// <summary>
    /// Only the Fabricator has recipes, so other props return. Loading a slot charges the recipe's
    /// inputAmount and unloading refunds it. A request matching the slot's current state is
    /// ignored, so a charge or refund cannot repeat.
    /// </summary>
    public static unsafe void trySetSlotCrafterInput(World world, Prop* prop, int slotIndex, bool value)
    {
        SlotCrafterRecipe recipe = null;

        switch(prop->prototypeId)
        {
            case PropPrototypeId.Fabricator:
                recipe = Constants.fabricatorRecipes[prop->data.slotCrafter.recipe];
                break;
        }

        if(recipe is null) return;

        if(value)
        {
            if(prop->data.slotCrafter.getInput(slotIndex)) return;

            if(world.data.inventory.getCount(recipe.inputId) >= recipe.inputAmount)
            {
                world.data.inventory.adjustCount(recipe.inputId, -recipe.inputAmount);
                prop->data.slotCrafter.setInput(slotIndex, true);
            }
        }
        else
        {
            if(!prop->data.slotCrafter.getInput(slotIndex)) return;
            
            world.data.inventory.adjustCount(recipe.inputId, recipe.inputAmount);
            prop->data.slotCrafter.setInput(slotIndex, false);
        }
    }

    /// <summary>
    /// Pays out the recipe's outputAmount for a finished slot and clears it; an empty slot does
    /// nothing.
    /// </summary>
    public static unsafe void tryCollectSlotCrafterOutput(World world, Prop* prop, int slotIndex)
    {
        SlotCrafterRecipe recipe = null;

        switch(prop->prototypeId)
        {
            case PropPrototypeId.Fabricator:
                recipe = Constants.fabricatorRecipes[prop->data.slotCrafter.recipe];
                break;
        }

        if(recipe is null) return;

        if(!prop->data.slotCrafter.getOutput(slotIndex)) return;
        
        world.data.inventory.adjustCount(recipe.outputId, recipe.outputAmount);
        prop->data.slotCrafter.setOutput(slotIndex, false);
    }

    /// <summary>
    /// Before switching, each slot up to the old slotCount has its output paid out and its input
    /// refunded under the old recipe, which is why recipe and slotCount are written only
    /// afterwards. The first connection point's fluid type becomes the new recipe's requiredFluid.
    /// Selecting the current recipe does nothing.
    /// </summary>
    public static unsafe void trySetSlotCrafterRecipe(World world, Prop* prop, InventoryItemPrototypeId recipeKey)
    {
        if(recipeKey == prop->data.slotCrafter.recipe) return;

        SlotCrafterRecipe recipe = null;

        switch(prop->prototypeId)
        {
            case PropPrototypeId.Fabricator:
                recipe = Constants.fabricatorRecipes[recipeKey];
                break;
        }

        if(recipe is null) return;

        // Clean Slot Crafter
        for(int i = 0; i < prop->data.slotCrafter.slotCount; i++)
        {
            tryCollectSlotCrafterOutput(world, prop, i);
            trySetSlotCrafterInput(world, prop, i, false);
        }

        // Update Panel Toggle Light
        prop->getNode(0).p->getConnectionPoint(0).p->setStaticItemType(world, recipe.requiredFluid);
        prop->data.slotCrafter.recipe = recipeKey;
        prop->data.slotCrafter.slotCount = recipe.slotsAvailable;
    }

    /// <summary>
    /// Moves every stored Consolidator unit into Obtainium and disarms the timer, so update
    /// restarts production from the current tick.
    /// </summary>
    public static unsafe void tryCollectItems(World world, Prop* prop)
    {
        switch (prop->prototypeId)
        {
            case PropPrototypeId.Consolidator:
                if(prop->data.itemMaker.storedCount == 0) break;
                world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, prop->data.itemMaker.storedCount);
                prop->data.itemMaker.storedCount = 0;
                prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                break;
        }
    }

    /// <summary>
    /// Grants amount times the item's stackMod.
    /// </summary>
    public static unsafe void CollectCollectable(World world, Prop* prop)
    {
        InventoryItemPrototypeId itemType = prop->data.collectable.givenItem;
        world.data.inventory.adjustCount(itemType, InventoryItemPrototypes.instance[itemType].stackMod * prop->data.collectable.amount);
    }

    /// <summary>
    /// Returns true when disintegration took place, and false when the prop type is not handled or
    /// a required item is missing.
    /// </summary>
    public static unsafe bool tryDisintegrateJunk(World world, Prop* prop, AllocatorContext allocator)
    {
        switch (prop->prototypeId)
        {
            case PropPrototypeId.JunkObject or PropPrototypeId.PlaceableLamp:
                // With no needed item the disintegration is free; otherwise one needed item is
                // spent. A givenItem above zero adds one unit in either case.
                if (prop->data.junk.neededItem == InventoryItemPrototypeId.None)
                {
                    if (prop->data.junk.givenItem > 0)
                    {
                        world.data.inventory.adjustCount(prop->data.junk.givenItem, 1);
                    }

                    return true;
                }
                else if (world.data.inventory.getCount(prop->data.junk.neededItem) > 0)
                {
                    world.data.inventory.adjustCount(prop->data.junk.neededItem, -1);

                    if (prop->data.junk.givenItem > 0)
                    {
                        world.data.inventory.adjustCount(prop->data.junk.givenItem, 1);
                    }

                    return true;
                }
                break;

            case PropPrototypeId.CollectableObtainiumTank or PropPrototypeId.HabPanel1:
                // Costs one DisintegratorCharge and yields 60 Obtainium.
                if (world.data.inventory.getCount(InventoryItemPrototypeId.DisintegratorCharge) > 0)
                {
                    world.data.inventory.adjustCount(InventoryItemPrototypeId.DisintegratorCharge, -1);
                    world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 60);
                    return true;
                }

                break;

            case PropPrototypeId.ToolRack or PropPrototypeId.OverheadLocker or PropPrototypeId.OxyRack or PropPrototypeId.LootablePanel or PropPrototypeId.CanisterRack:
                // First pays out every waiting part and adds 30 Obtainium, then leaves a
                // SourceSmall at the same position, turned −90 degrees about x; setupProp gives it
                // its nodes.
                for (int i = 0; i < prop->data.refreshable.maxAmount; i++) tryCollectPart(world, prop, i);
                world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 30);
                Prop* sourceProp = world.get(world.props.allocate(allocator));
                var rot = prop->eulerRotation + new Vec3f(-90, 0, 0);
                sourceProp->prototypeId = PropPrototypeId.SourceSmall;
                sourceProp->position = prop->position;
                sourceProp->eulerRotation = rot;
                setupProp(world, sourceProp, allocator);
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns either 0 or 1: one substrate is available once the accumulated points reach
    /// juicePerSubstrate.
    /// </summary>
    public static int getAvailableSubstrates(World world) => world.data.goalData.researchPointsProduced >= Constants.juicePerSubstrate ? 1 : 0;

    /// <summary>
    /// Divides the points still missing by the current rate; the result turns negative once the
    /// points overshoot the target.
    /// </summary>
    public static double GetSecondsUntilNextSubstrate(World world)
    {
        float substratePointsLeft = Constants.juicePerSubstrate - world.data.goalData.researchPointsProduced;
        float pointsPerSecond = calculateResearchPointsProducedPerSecond(world);
        return substratePointsLeft / pointsPerSecond;
    }

    /// <summary>
    /// Fraction of the next substrate reached; it can slightly exceed 1 after the last per-second
    /// step overshoots.
    /// </summary>
    public static float GetNextSubstrateCompletion(World world)
    {
        return world.data.goalData.researchPointsProduced / Constants.juicePerSubstrate;
    }
}
