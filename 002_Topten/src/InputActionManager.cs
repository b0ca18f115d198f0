using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Queues the local player's actions. Each gets the next sequence number (from 1), which the
/// server acknowledges, and the sender's allocator state. apply carries out a list of actions on
/// a world.
/// </summary>
public unsafe class InputActionManager
{
    public List<BoxStruct<InputAction>> myInputActions = new();
    private int nextSequenceNumber = 1;

    public void add(InputAction action)
    {
        action.sequenceNumber = nextSequenceNumber++;
        var networkManager = PiperMain.p?.game?.networkManager;
        if (networkManager != null) action.allocatorContext = networkManager.allocatorContextData;
        myInputActions.Add(new BoxStruct<InputAction>(action));
    }

    /// <summary>
    /// Queues one pipe per segment: from the start point through a new sphere at every waypoint to
    /// the end. Returns the free point of the sphere made at the end, or the end point itself.
    /// </summary>
    public ConnectionPointNetworkIdentifier addMultiplePipes(ConnectionPoint* from, List<Vector3> interiorWaypoints, PipeTargetNetworkIdentifier end)
    {
        PipeTargetNetworkIdentifier current = from;
        foreach (var waypoint in interiorWaypoints)
        {
            add(new PlacePipeData { from = current, to = waypoint });
            current = new PipeTargetNetworkIdentifier { isExistingPoint = true, u = { connectionPoint = sphereExit((Vec3f)waypoint) } };
        }
        add(new PlacePipeData { from = current, to = end });
        return end.isExistingPoint ? end.u.connectionPoint : sphereExit(end.u.position);
    }

    /// <summary>
    /// A sphere made by a pipe to its position takes the pipe on point 0; point 1 is left free.
    /// </summary>
    private static ConnectionPointNetworkIdentifier sphereExit(Vec3f position)
    {
        return new ConnectionPointNetworkIdentifier
        {
            nodeNetworkIdentifier = new NodeNetworkIdentifier
            {
                propNetworkIdentifier = new PropNetworkIdentifier { propPrototypeId = PropPrototypeId.IntermediatePipeSphere, position = position },
                nodeIndex = 0
            },
            connectionIndex = 1
        };
    }

    /// <summary>
    /// Obtainium for one straight segment: one per started metre, at least one.
    /// </summary>
    public static int calculatePipeCost(Vector3 a, Vector3 b)
    {
        return Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(a, b)));
    }

    /// <summary>
    /// Actions on a prop that no longer exists, or on a prop of the wrong type, are dropped; so are
    /// actions the inventory cannot pay for.
    /// </summary>
    public static void apply(World world, List<BoxStruct<InputAction>> actions)
    {
        foreach (var box in actions)
        {
            var action = box.v;
            Prop* prop;
            switch (action.type)
            {
                case InputActionType.Invalid:
                    break;
                case InputActionType.BuyItem:
                    PropLogic.tryBuyItem(world, action.u.buyItem.itemToBuy);
                    break;
                case InputActionType.Disintegrate:
                    prop = action.u.disintegrate.prop.tryGet(world);
                    if (prop != null && PropLogic.tryDisintegrateJunk(world, prop, allocatorFor(world, action))) removeProp(world, action.u.disintegrate.prop.tryGet(world));
                    break;
                case InputActionType.PlacePropWithCost:
                    var placeWithCost = action.u.placePropWithCost;
                    placementCost(placeWithCost.propPrototypeId, out var costItem, out var cost);
                    if (world.data.inventory.getCount(costItem) < cost) break;
                    if (placeProp(world, placeWithCost.propPrototypeId, (Vec3f)placeWithCost.position, (Vec3f)placeWithCost.eulerRotation, allocatorFor(world, action)))
                        world.data.inventory.adjustCount(costItem, -cost);
                    break;
                case InputActionType.PlaceProp:
                    placeProp(world, action.u.placeProp.propPrototypeId, action.u.placeProp.position, action.u.placeProp.eulerRotation, allocatorFor(world, action));
                    break;
                case InputActionType.RemovePropWithCraftCostRefund:
                    prop = action.u.removePropWithCraftCostRefund.prop.tryGet(world);
                    if (prop == null) break;
                    placementCost(prop->prototypeId, out var refundItem, out var refund);
                    removeProp(world, prop);
                    world.data.inventory.adjustCount(refundItem, refund);
                    break;
                case InputActionType.DeleteProp:
                    prop = action.u.deleteProp.prop.tryGet(world);
                    if (prop != null) removeProp(world, prop);
                    break;
                case InputActionType.OpenDoor:
                    prop = action.u.openDoor.prop.tryGet(world);
                    if (prop != null) tryOpenDoor(world, prop);
                    break;
                case InputActionType.CollectPart:
                    prop = action.u.collectPart.prop.tryGet(world);
                    if (prop != null) PropLogic.tryCollectPart(world, prop, action.u.collectPart.partIndex);
                    break;
                case InputActionType.SetPropUpgradeSlot:
                    prop = action.u.setPropUpgradeSlot.prop.tryGet(world);
                    if (prop != null) PropLogic.trySetUpgradeSlot(world, prop, action.u.setPropUpgradeSlot.index, action.u.setPropUpgradeSlot.upgraded);
                    break;
                case InputActionType.SlotCrafterSlotInteraction:
                    prop = action.u.slotCrafterSlotInteraction.prop.tryGet(world);
                    if (prop != null) slotCrafterSlotInteraction(world, prop, action.u.slotCrafterSlotInteraction.slotIndex);
                    break;
                case InputActionType.SlotCrafterSuperSlotInteraction:
                    prop = action.u.slotCrafterSuperSlotInteraction.prop.tryGet(world);
                    if (prop == null) break;
                    for (int i = 0; i < prop->data.slotCrafter.slotCount; i++)
                    {
                        PropLogic.tryCollectSlotCrafterOutput(world, prop, i);
                        PropLogic.trySetSlotCrafterInput(world, prop, i, true);
                    }
                    break;
                case InputActionType.SlotCrafterChangeRecipe:
                    prop = action.u.slotCrafterChangeRecipe.prop.tryGet(world);
                    if (prop != null) PropLogic.trySetSlotCrafterRecipe(world, prop, action.u.slotCrafterChangeRecipe.recipe);
                    break;
                case InputActionType.CollectMakerOutput:
                    prop = action.u.collectMakerOutput.prop.tryGet(world);
                    if (prop != null) PropLogic.tryCollectItems(world, prop);
                    break;
                case InputActionType.InsertMakerInput:
                    prop = action.u.insertMakerInput.prop.tryGet(world);
                    if (prop != null) tryInsertMakerInput(world, prop);
                    break;
                case InputActionType.CollectCollectable:
                    prop = action.u.collectCollectable.prop.tryGet(world);
                    if (prop == null || !world.data.researchData.getUnlocked(prop->data.collectable.requiredId)) break;
                    PropLogic.CollectCollectable(world, prop);
                    removeProp(world, prop);
                    break;
                case InputActionType.CycleGoalSinkInput:
                    prop = action.u.cycleGoalSinkInput.goalSink.tryGet(world);
                    if (prop != null) tryCycleGoalSinkInput(world, prop);
                    break;
                case InputActionType.CollectSubstrate:
                    if (PropLogic.getAvailableSubstrates(world) <= 0) break;
                    world.data.goalData.researchPointsProduced -= 1000;
                    world.data.goalData.substratesClaimed++;
                    world.data.inventory.adjustCount(InventoryItemPrototypeId.Substrate, 1);
                    break;
                case InputActionType.RequestFish:
                    // The fish is the dispenser's own animation; nothing in the world holds it.
                    break;
                case InputActionType.Respawn:
                    respawn(world, action.allocatorContext.playerIndex, action.u.respawn);
                    break;
                case InputActionType.DisconnectPipe:
                    disconnectPipe(world, action.u.disconnectPipe.point);
                    break;
                case InputActionType.PlacePipe:
                    placePipe(world, action.u.placePipe, allocatorFor(world, action));
                    break;
                case InputActionType.PlacePlatform:
                    placePlatform(world, action.u.placePlatform, allocatorFor(world, action));
                    break;
                case InputActionType.MoveProp:
                    prop = action.u.moveProp.prop.tryGet(world);
                    if (prop != null) moveProp(world, prop, action.u.moveProp.position, action.u.moveProp.eulerRotation);
                    break;
                default:
                    throw new Exception("unknown input action type " + action.type);
            }
        }
    }

    /// <summary>
    /// Things an action creates belong to its sender and take the ids after the highest that
    /// sender holds in this world, so every machine applying the same actions allocates the same.
    /// </summary>
    private static AllocatorContext allocatorFor(World world, InputAction action)
    {
        var context = new AllocatorContext();
        context.data.playerIndex = action.allocatorContext.playerIndex;
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var header = &world.props.slabs.get(i)->slabHeader;
            if (header->allocated && header->playerIndex == context.data.playerIndex)
                context.data.nextPropId = Math.Max(context.data.nextPropId, header->perPlayerGeneration);
        }
        for (int i = 0; i < world.nodes.slabs.size; i++)
        {
            var header = &world.nodes.slabs.get(i)->slabHeader;
            if (header->allocated && header->playerIndex == context.data.playerIndex)
                context.data.nextNodeId = Math.Max(context.data.nextNodeId, header->perPlayerGeneration);
        }
        for (int i = 0; i < world.connectionPoints.slabs.size; i++)
        {
            var header = &world.connectionPoints.slabs.get(i)->slabHeader;
            if (header->allocated && header->playerIndex == context.data.playerIndex)
                context.data.nextConnectionPointId = Math.Max(context.data.nextConnectionPointId, header->perPlayerGeneration);
        }
        context.data.nextPropId++;
        context.data.nextNodeId++;
        context.data.nextConnectionPointId++;
        return context;
    }

    /// <summary>
    /// A lamp is placed from a Light Unit in the inventory; every other prop is built from its
    /// craft cost in Obtainium. Removing with a refund gives the same back.
    /// </summary>
    private static void placementCost(PropPrototypeId id, out InventoryItemPrototypeId item, out int amount)
    {
        if (id == PropPrototypeId.PlaceableLamp)
        {
            item = InventoryItemPrototypeId.LightUnit;
            amount = 1;
            return;
        }
        item = InventoryItemPrototypeId.Obtainium;
        amount = PropPrototypes.instance[id].craftCost;
    }

    /// <summary>
    /// Refused when a prop of the same type already stands at exactly that position, since the
    /// two could not be told apart by their network identifier.
    /// </summary>
    private static bool placeProp(World world, PropPrototypeId id, Vec3f position, Vec3f eulerRotation, AllocatorContext allocator)
    {
        if (new PropNetworkIdentifier { propPrototypeId = id, position = position }.tryGet(world) != null) return false;
        var prop = world.get(world.props.allocate(allocator));
        prop->prototypeId = id;
        prop->position = position;
        prop->eulerRotation = eulerRotation;
        PropLogic.setupProp(world, prop, allocator);
        world.data.dirty = true;
        return true;
    }

    /// <summary>
    /// Frees the prop with its nodes and their points; pipes to them are disconnected first.
    /// </summary>
    private static void removeProp(World world, Prop* prop)
    {
        var handle = prop->getHandleToSelf();
        for (int i = 0; i < prop->nodeCount; i++)
            NodeLogic.removeNode(world, world.get(handle)->getNode(i));
        world.free(handle);
        world.data.dirty = true;
    }

    /// <summary>
    /// The prop keeps its own data; pipes to it are disconnected, as when it is removed. Refused when
    /// another prop of its type stands at exactly that position.
    /// </summary>
    private static void moveProp(World world, Prop* prop, Vec3f position, Vec3f eulerRotation)
    {
        var there = new PropNetworkIdentifier { propPrototypeId = prop->prototypeId, position = position }.tryGet(world);
        if (there != null && there != prop) return;
        for (int i = 0; i < prop->nodeCount; i++)
        {
            var node = world.get(prop->getNode(i));
            for (int j = 0; j < node->connectionPointCount; j++)
                NodeLogic.disconnect(world, node->getConnectionPoint(j));
        }
        prop->position = position;
        prop->eulerRotation = eulerRotation;
        world.data.dirty = true;
    }

    /// <summary>
    /// An end that is not a platform yet gets a new one; then the end's platform follows the
    /// start's, and the end's strip leads back to the start.
    /// </summary>
    private static void placePlatform(World world, PlacePlatformData data, AllocatorContext allocator)
    {
        if (!data.start.isPlatform) placeProp(world, PropPrototypeId.Platform, data.start.position, default, allocator);
        if (!data.end.isPlatform) placeProp(world, PropPrototypeId.Platform, data.end.position, default, allocator);
        var start = new PropNetworkIdentifier { propPrototypeId = PropPrototypeId.Platform, position = data.start.position }.tryGet(world);
        var end = new PropNetworkIdentifier { propPrototypeId = PropPrototypeId.Platform, position = data.end.position }.tryGet(world);
        if (start == null || end == null) return;
        start->data.platform.next = end->getHandleToSelf();
        end->data.platform.previous = start->getHandleToSelf();
        world.data.dirty = true;
    }

    private static bool isDoor(Prop* prop)
    {
        return PropPrototypes.instance[prop->prototypeId].prefab is DoorBehaviour;
    }

    /// <summary>
    /// The same checks the door shows: its access research, then one of its required item, which
    /// opening uses up.
    /// </summary>
    private static void tryOpenDoor(World world, Prop* prop)
    {
        if (!isDoor(prop) || prop->data.door.doorOpen) return;
        if (!world.data.researchData.getUnlocked(prop->data.door.accessLevel)) return;
        var requiredItem = prop->data.door.requiredItem;
        if (requiredItem != InventoryItemPrototypeId.None)
        {
            if (world.data.inventory.getCount(requiredItem) == 0) return;
            world.data.inventory.adjustCount(requiredItem, -1);
        }
        prop->data.door.doorOpen = true;
    }

    /// <summary>
    /// A ready output is taken first; otherwise a filled slot is emptied, or an empty one filled.
    /// </summary>
    private static void slotCrafterSlotInteraction(World world, Prop* prop, int slotIndex)
    {
        if (slotIndex < 0 || slotIndex >= prop->data.slotCrafter.slotCount) return;
        if (prop->data.slotCrafter.getOutput(slotIndex))
            PropLogic.tryCollectSlotCrafterOutput(world, prop, slotIndex);
        else
            PropLogic.trySetSlotCrafterInput(world, prop, slotIndex, !prop->data.slotCrafter.getInput(slotIndex));
    }

    /// <summary>
    /// Moves as much Obtainium into a vending machine as it has room for.
    /// </summary>
    private static void tryInsertMakerInput(World world, Prop* prop)
    {
        if (prop->prototypeId != PropPrototypeId.VendingMachine) return;
        int amount = Math.Min(prop->data.itemMaker.maxInput - prop->data.itemMaker.inputCount, world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium));
        if (amount <= 0) return;
        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, -amount);
        prop->data.itemMaker.inputCount += amount;
    }

    /// <summary>
    /// Steps the sink's input to the next goal fluid, in the order of goalSinkNodeFluidTypes.
    /// </summary>
    private static void tryCycleGoalSinkInput(World world, Prop* prop)
    {
        if (prop->prototypeId != PropPrototypeId.EndGoalSink) return;
        var point = world.get(world.get(prop->getNode(0))->getConnectionPoint(0));
        var fluids = Constants.goalSinkNodeFluidTypes;
        int index = Array.IndexOf(fluids, point->staticItemType);
        point->setStaticItemType(world, fluids[(index + 1) % fluids.Length]);
    }

    /// <summary>
    /// A wasted respawn counts one more human used up. The sender, if it is this machine's player,
    /// is moved to the respawn point.
    /// </summary>
    private static void respawn(World world, int playerIndex, RespawnData data)
    {
        if (data.wasted) world.data.humansWasted++;
        var game = PiperMain.p?.game;
        if (game == null || game.networkManager == null || game.playerObject == null) return;
        if (game.world == world && game.networkManager.allocatorContextData.playerIndex == playerIndex)
            game.playerObject.setPosition(data.respawnPosition, data.respawnRotation);
    }

    /// <summary>
    /// Unlinks the point from its partner. A pipe sphere left with nothing linked is removed, so
    /// taking every segment of a run apart removes the run.
    /// </summary>
    private static void disconnectPipe(World world, ConnectionPointNetworkIdentifier identifier)
    {
        var point = identifier.tryGet(world);
        if (point == null || point->connectedTo == null) return;
        var a = point->getHandleToSelf();
        var b = point->connectedTo;
        NodeLogic.disconnect(world, point);
        removeIfLooseSphere(world, a);
        removeIfLooseSphere(world, b);
    }

    private static void removeIfLooseSphere(World world, ConnectionPointHandle handle)
    {
        var point = world.tryGet(handle);
        if (point == null) return;
        var node = world.get(point->owner);
        var prop = world.tryGet(node->owner);
        if (prop == null || prop->prototypeId != PropPrototypeId.IntermediatePipeSphere) return;
        for (int i = 0; i < node->connectionPointCount; i++)
            if (world.get(node->getConnectionPoint(i))->connectedTo != null) return;
        removeProp(world, prop);
    }

    /// <summary>
    /// Joins two ends with one straight segment, paid in Obtainium by its length. An end given as a
    /// position gets a new pipe sphere there, joined on its point 0. Refused when an existing end
    /// is missing or already linked, or when the Obtainium is short.
    /// </summary>
    private static void placePipe(World world, PlacePipeData data, AllocatorContext allocator)
    {
        ConnectionPoint* from = null;
        ConnectionPoint* to = null;
        if (data.from.isExistingPoint && ((from = data.from.u.connectionPoint.tryGet(world)) == null || from->connectedTo != null)) return;
        if (data.to.isExistingPoint && ((to = data.to.u.connectionPoint.tryGet(world)) == null || to->connectedTo != null)) return;
        if (from != null && from == to) return;
        if (!data.from.isExistingPoint && !data.to.isExistingPoint && data.from.u.position.Equals(data.to.u.position)) return;
        if (!data.from.isExistingPoint && sphereAt(world, data.from.u.position)) return;
        if (!data.to.isExistingPoint && sphereAt(world, data.to.u.position)) return;

        Vector3 fromPosition = from != null ? from->getPosition(world) : (Vector3)data.from.u.position;
        Vector3 toPosition = to != null ? to->getPosition(world) : (Vector3)data.to.u.position;
        int cost = calculatePipeCost(fromPosition, toPosition);
        if (world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium) < cost) return;
        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, -cost);

        var pipeType = from != null ? from->pipeType : to != null ? to->pipeType : default;
        var a = from != null ? from->getHandleToSelf() : ConnectionPointHandle.Null;
        var b = to != null ? to->getHandleToSelf() : ConnectionPointHandle.Null;
        if (from == null) a = newSphere(world, data.from.u.position, pipeType, allocator);
        if (to == null) b = newSphere(world, data.to.u.position, pipeType, allocator);
        NodeLogic.connect(world, a, b);
    }

    private static bool sphereAt(World world, Vec3f position)
    {
        return new PropNetworkIdentifier { propPrototypeId = PropPrototypeId.IntermediatePipeSphere, position = position }.tryGet(world) != null;
    }

    /// <summary>
    /// Returns the new sphere's point 0.
    /// </summary>
    private static ConnectionPointHandle newSphere(World world, Vec3f position, PipeType pipeType, AllocatorContext allocator)
    {
        placeProp(world, PropPrototypeId.IntermediatePipeSphere, position, default, allocator);
        var node = world.get(new PropNetworkIdentifier { propPrototypeId = PropPrototypeId.IntermediatePipeSphere, position = position }.tryGet(world)->getNode(0));
        for (int i = 0; i < node->connectionPointCount; i++)
            world.get(node->getConnectionPoint(i))->pipeType = pipeType;
        return node->getConnectionPoint(0);
    }
}
