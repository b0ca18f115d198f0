/*
 * Drives the game's simulation without the engine's player loop and checks the inventory, prop and
 * pipe state that each kind of player action leaves behind. Helpers build props at a given x and
 * z, change inventory counts directly, and look props up again after each run by prototype and
 * position through PropNetworkIdentifier rather than holding pointers. snapshot() turns the props
 * and their pipe links into sorted text, so that two factory states can be compared. The last two
 * tests start the game as a separate process with a scripted input list and check the save files
 * it writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Player actions as the game carries them out: queued with InputActionManager.add, applied by
/// InputActionManager.apply, then world.update ticks, on a world whose props the game sets up.
/// </summary>
public unsafe class ActionTests
{
    /// <summary>
    /// Replaced in aCutsceneFromASaveRebuildsTheSavedFactoryInTheGame by a world loaded from a
    /// save, so the helpers read this field each time rather than caching it.
    /// </summary>
    World world;
    /// <summary>
    /// Holds queued actions in myInputActions until run() applies and clears them; CutsceneBuilder
    /// also queues into it.
    /// </summary>
    InputActionManager actions = new();
    /// <summary>
    /// Allocation context shared by every prop that prop() creates.
    /// </summary>
    AllocatorContext scene = new() { data = { playerIndex = 31 } };

    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own fresh world, while the
    /// global init below is skipped once PropPrototypes.instance is set.
    /// </summary>
    public ActionTests()
    {
        // Set before init so that the engine looks for resources in the Resources folder beside
        // the test binaries.
        EngineHost.resourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        if (PropPrototypes.instance == null)
            SystemInit.init();
        world = GameWorld.fresh();
        world.update();
    }

    /// <summary>
    /// Creates a prop of the given prototype at (x, 0, z) directly, without an action, so no
    /// inventory is spent on it.
    /// </summary>
    Prop* prop(PropPrototypeId id, float x, float z = 0)
    {
        var prop = world.get(world.props.allocate(scene));
        prop->prototypeId = id;
        prop->position = new Vec3f(x, 0, z);
        // setupProp runs after prototypeId and position are written, so it works from the final
        // type and place; tests that need custom extra data overwrite prop->data after this call
        // returns.
        PropLogic.setupProp(world, prop, scene);
        return prop;
    }

    /// <summary>
    /// Tests keep these identifiers instead of Prop pointers and call tryGet after each run; tryGet
    /// yields null once the prop is gone, as the removal tests assert.
    /// </summary>
    static PropNetworkIdentifier id(Prop* prop) => new PropNetworkIdentifier(prop);

    /// <summary>
    /// Follows prop to node to connection point through two handle lookups; node is an index within
    /// the prop and index is an index within that node.
    /// </summary>
    ConnectionPoint* point(Prop* prop, int node, int index) =>
        world.get(world.get(prop->getNode(node))->getConnectionPoint(index));

    /// <summary>
    /// Applies every queued action once, clears the queue so the next run does not replay them,
    /// then ticks the world the given number of times; with the default of one, each call is one
    /// batch of actions plus a single update.
    /// </summary>
    void run(int ticks = 1)
    {
        InputActionManager.apply(world, actions.myInputActions);
        actions.myInputActions.Clear();
        for (int i = 0; i < ticks; i++)
            world.update();
    }

    int count(InventoryItemPrototypeId item) => world.data.inventory.getCount(item);
    /// <summary>
    /// Sets the count outright rather than adding, so give(x, n) leaves exactly n whatever was held
    /// before; the pipe cost test relies on this when it gives cost + 100 on top of an earlier
    /// amount and expects 100 left after paying.
    /// </summary>
    void give(InventoryItemPrototypeId item, int amount) => world.data.inventory.setCount(item, amount);

    /// <summary>
    /// A research node is placed at x = 50 + the research's enum value, so each research gets its
    /// own spot away from the test props at small x. One update then runs with debugTechCheat set,
    /// after which the tests expect the research to count as unlocked.
    /// </summary>
    void unlock(ResearchId research)
    {
        prop(PropPrototypeId.ResearchNode, 50 + (int)research)->data.researchNode.researchId = research;
        world.data.goalData.debugTechCheat = true;
        world.update();
    }

    /// <summary>
    /// Looks a prop up by prototype and position alone, so it also finds props the game placed
    /// itself, such as pipe spheres, a placed lamp or the source a rack leaves behind.
    /// </summary>
    bool exists(PropPrototypeId id, float x, float z = 0) =>
        new PropNetworkIdentifier { propPrototypeId = id, position = new Vec3f(x, 0, z) }.tryGet(world) != null;

    /// <summary>
    /// The first collectable needs only Base research and gives 2 power cells. The second needs
    /// LifeSupportUnlock, which a fresh world is expected to lack, so its 5 cells are not given and
    /// it stays in place, leaving a count of 2.
    /// </summary>
    [Fact]
    public void takingACollectableGivesItsItemsAndRemovesIt()
    {
        var slate = prop(PropPrototypeId.CollectablePowerCell, 1);
        slate->data.collectable = new CollectableExtraData { givenItem = InventoryItemPrototypeId.PowerCell, amount = 2, requiredId = ResearchId.Base };
        var locked = prop(PropPrototypeId.CollectablePowerCell, 2);
        locked->data.collectable = new CollectableExtraData { givenItem = InventoryItemPrototypeId.PowerCell, amount = 5, requiredId = ResearchId.LifeSupportUnlock };

        actions.add(new CollectCollectableData { prop = id(slate) });
        actions.add(new CollectCollectableData { prop = id(locked) });
        run();

        Assert.Equal(2, count(InventoryItemPrototypeId.PowerCell));
        Assert.False(exists(PropPrototypeId.CollectablePowerCell, 1));
        Assert.True(exists(PropPrototypeId.CollectablePowerCell, 2));
    }

    /// <summary>
    /// Part 0 is expected to come off at once for 30 Obtainium. Part 1 is refused first without
    /// AetherExtractionUnlock, then with the research but no HackSpike; once a spike is given it
    /// comes off, adding 10 for 40 in all and using up the spike. The None count check makes sure
    /// no item of the None kind was handed out.
    /// </summary>
    [Fact]
    public void aMultiPartPropComesApartPartByPartOnceItsResearchAndItemAreThere()
    {
        var source = prop(PropPrototypeId.SourceMultiOperations, 1);
        var identifier = id(source);

        actions.add(new CollectPartData { prop = identifier, partIndex = 0 });
        actions.add(new CollectPartData { prop = identifier, partIndex = 1 });
        run();
        Assert.Equal(30, count(InventoryItemPrototypeId.Obtainium));
        Assert.Equal(0, count(InventoryItemPrototypeId.None));
        Assert.False(identifier.tryGet(world)->data.multiPart.getCollected(1));

        unlock(ResearchId.AetherExtractionUnlock);
        actions.add(new CollectPartData { prop = identifier, partIndex = 1 });
        run();
        Assert.False(identifier.tryGet(world)->data.multiPart.getCollected(1));

        give(InventoryItemPrototypeId.HackSpike, 1);
        actions.add(new CollectPartData { prop = identifier, partIndex = 1 });
        run();
        Assert.True(identifier.tryGet(world)->data.multiPart.getCollected(1));
        Assert.Equal(40, count(InventoryItemPrototypeId.Obtainium));
        Assert.Equal(0, count(InventoryItemPrototypeId.HackSpike));
    }

    /// <summary>
    /// With two slots and 3 Obtainium per pull, 5400 ticks leave slot 0 empty and one more tick
    /// fills it, while slot 1 stays empty. Collecting both parts then yields only the filled slot's
    /// 3 and empties that slot again.
    /// </summary>
    [Fact]
    public void aRefreshableRackRefillsOneSlotPerIntervalAndIsEmptiedByTakingIt()
    {
        var rack = prop(PropPrototypeId.ToolRack, 1);
        rack->data.refreshable.maxAmount = 2;
        rack->data.refreshable.amountPerPull = 3;
        rack->data.refreshable.givenItem = InventoryItemPrototypeId.Obtainium;
        var identifier = id(rack);
        ulong start = world.data.currentTick;

        run(5400);
        Assert.False(identifier.tryGet(world)->data.refreshable.getCollected(0));
        run(1);
        // Confirms that each update advances currentTick by exactly one, which the fabricator
        // timing test also relies on.
        Assert.Equal(start + 5401, world.data.currentTick);
        Assert.True(identifier.tryGet(world)->data.refreshable.getCollected(0));
        Assert.False(identifier.tryGet(world)->data.refreshable.getCollected(1));

        actions.add(new CollectPartData { prop = identifier, partIndex = 0 });
        actions.add(new CollectPartData { prop = identifier, partIndex = 1 });
        run();
        Assert.Equal(3, count(InventoryItemPrototypeId.Obtainium));
        Assert.False(identifier.tryGet(world)->data.refreshable.getCollected(0));
    }

    /// <summary>
    /// The three first attempts fail for different reasons: the first door lacks its HackSpike, the
    /// second lacks StorageRoomAccess, and the third prop is no door at all. Giving a spike then
    /// opens the first door and uses the spike up; unlocking the research opens the second door
    /// with no item.
    /// </summary>
    [Fact]
    public void aDoorOpensWithItsAccessResearchAndUsesUpItsRequiredItem()
    {
        var door = prop(PropPrototypeId.DoorSingleItem, 1);
        door->data.door = new DoorExtraData { accessLevel = ResearchId.Base, requiredItem = InventoryItemPrototypeId.HackSpike };
        var locked = prop(PropPrototypeId.DoorMaint, 2);
        locked->data.door = new DoorExtraData { accessLevel = ResearchId.StorageRoomAccess };
        var notADoor = prop(PropPrototypeId.JunkObject, 3);

        actions.add(new OpenDoorData { prop = id(door) });
        actions.add(new OpenDoorData { prop = id(locked) });
        actions.add(new OpenDoorData { prop = id(notADoor) });
        run();
        Assert.False(id(door).tryGet(world)->data.door.doorOpen);
        Assert.False(id(locked).tryGet(world)->data.door.doorOpen);
        Assert.False(id(notADoor).tryGet(world)->data.door.doorOpen);

        give(InventoryItemPrototypeId.HackSpike, 1);
        actions.add(new OpenDoorData { prop = id(door) });
        run();
        Assert.True(id(door).tryGet(world)->data.door.doorOpen);
        Assert.Equal(0, count(InventoryItemPrototypeId.HackSpike));

        unlock(ResearchId.StorageRoomAccess);
        actions.add(new OpenDoorData { prop = id(locked) });
        run();
        Assert.True(id(locked).tryGet(world)->data.door.doorOpen);
    }

    /// <summary>
    /// From 7 Obtainium the first LightUnit leaves 2, so the price works out to 7 - 2 = 5, and the
    /// second purchase is refused because 2 is less than 5.
    /// </summary>
    [Fact]
    public void buyingAnItemCostsItsPriceInObtainium()
    {
        give(InventoryItemPrototypeId.Obtainium, 7);

        actions.add(new BuyItemData { itemToBuy = InventoryItemPrototypeId.LightUnit });
        actions.add(new BuyItemData { itemToBuy = InventoryItemPrototypeId.LightUnit });
        run();

        Assert.Equal(1, count(InventoryItemPrototypeId.LightUnit));
        Assert.Equal(2, count(InventoryItemPrototypeId.Obtainium));
    }

    /// <summary>
    /// A pipe laid from the refinery at x 5 to the free spot (5, 0, 4) ends in a pipe sphere there.
    /// A move onto the second refinery at x 10 is refused and the pipe stays attached. The move to
    /// x 20 with a 90 degree turn goes through and leaves the refinery's point unconnected, while
    /// the sphere remains at (5, 0, 4).
    /// </summary>
    [Fact]
    public void aMoveIsRefusedOntoAPropOfItsKindAndElseLeavesThePipesToIt()
    {
        var refinery = id(prop(PropPrototypeId.Refinery, 5));
        prop(PropPrototypeId.Refinery, 10);
        give(InventoryItemPrototypeId.Obtainium, 100);
        actions.add(new PlacePipeData { from = point(refinery.tryGet(world), 0, 0), to = new Vector3(5, 0, 4) });
        run();

        actions.add(new MovePropData { prop = refinery, position = new Vec3f(10, 0, 0) });
        run();
        Assert.True(point(refinery.tryGet(world), 0, 0)->connectedTo != null);

        actions.add(new MovePropData { prop = refinery, position = new Vec3f(20, 0, 0), eulerRotation = new Vec3f(0, 90, 0) });
        run();
        Assert.False(exists(PropPrototypeId.Refinery, 5));
        var moved = new PropNetworkIdentifier { propPrototypeId = PropPrototypeId.Refinery, position = new Vec3f(20, 0, 0) }.tryGet(world);
        Assert.Equal(90, moved->eulerRotation.y);
        Assert.True(point(moved, 0, 0)->connectedTo == null);
        Assert.True(exists(PropPrototypeId.IntermediatePipeSphere, 5, 4));
    }

    /// <summary>
    /// Upgrading the consolidator's slot 0 takes the one PowerCell, and the test expects its
    /// maxStored to read 300 afterwards. The substrate maker's request is refused and Obtainium
    /// stays at 100. Switching the slot off gives the cell back.
    /// </summary>
    [Fact]
    public void anUpgradeSlotIsBoughtWithItsItemAndRefundedWhenTakenOut()
    {
        var consolidator = prop(PropPrototypeId.Consolidator, 1);
        var substrateMaker = prop(PropPrototypeId.SubstrateMaker, 5);
        give(InventoryItemPrototypeId.PowerCell, 1);
        give(InventoryItemPrototypeId.Obtainium, 100);

        actions.add(new SetPropUpgradeSlotData { prop = id(consolidator), index = 0, upgraded = true });
        actions.add(new SetPropUpgradeSlotData { prop = id(substrateMaker), index = 0, upgraded = true });
        run();
        Assert.True(id(consolidator).tryGet(world)->getUpgraded(0));
        Assert.Equal(300, id(consolidator).tryGet(world)->data.itemMaker.maxStored);
        Assert.Equal(0, count(InventoryItemPrototypeId.PowerCell));
        Assert.False(id(substrateMaker).tryGet(world)->getUpgraded(0));
        Assert.Equal(100, count(InventoryItemPrototypeId.Obtainium));

        actions.add(new SetPropUpgradeSlotData { prop = id(consolidator), index = 0, upgraded = false });
        run();
        Assert.False(id(consolidator).tryGet(world)->getUpgraded(0));
        Assert.Equal(1, count(InventoryItemPrototypeId.PowerCell));
    }

    /// <summary>
    /// Obtainium traced from 100: filling slot 0 costs 20 (80 left), emptying it refunds the 20
    /// (100), the super slot action costs 60 (40), and changing the recipe to Socket returns those
    /// 60 (100) and leaves the crafter with one slot.
    /// </summary>
    [Fact]
    public void aCraftersSlotsTakeInputGiveItBackAndChangeRecipe()
    {
        var fabricator = id(prop(PropPrototypeId.Fabricator, 1));
        give(InventoryItemPrototypeId.Obtainium, 100);

        actions.add(new SlotCrafterSlotInteractionData { prop = fabricator, slotIndex = 0 });
        run();
        Assert.True(fabricator.tryGet(world)->data.slotCrafter.getInput(0));
        Assert.Equal(80, count(InventoryItemPrototypeId.Obtainium));

        actions.add(new SlotCrafterSlotInteractionData { prop = fabricator, slotIndex = 0 });
        run();
        Assert.False(fabricator.tryGet(world)->data.slotCrafter.getInput(0));
        Assert.Equal(100, count(InventoryItemPrototypeId.Obtainium));

        actions.add(new SlotCrafterSuperSlotInteractionData { prop = fabricator });
        run();
        Assert.Equal(40, count(InventoryItemPrototypeId.Obtainium));

        actions.add(new SlotCrafterChangeRecipeData { prop = fabricator, recipe = InventoryItemPrototypeId.Socket });
        run();
        Assert.Equal(100, count(InventoryItemPrototypeId.Obtainium));
        Assert.Equal(InventoryItemPrototypeId.Socket, fabricator.tryGet(world)->data.slotCrafter.recipe);
        Assert.Equal(1, fabricator.tryGet(world)->data.slotCrafter.slotCount);
    }

    /// <summary>
    /// The source is piped straight into the fabricator and slot 0 is filled in the same run, so
    /// the node becomes satisfied and the crafter is armed.
    /// </summary>
    [Fact]
    public void aFabricatorFedThroughAPlacedPipeCraftsOverItsRecipeTime()
    {
        var source = prop(PropPrototypeId.SourceMatter, 0);
        var fabricator = id(prop(PropPrototypeId.Fabricator, 4));
        give(InventoryItemPrototypeId.Obtainium, 100);
        actions.add(new PlacePipeData { from = point(source, 0, 0), to = point(fabricator.tryGet(world), 0, 0) });
        actions.add(new SlotCrafterSlotInteractionData { prop = fabricator, slotIndex = 0 });
        run();
        ulong armed = fabricator.tryGet(world)->data.slotCrafter.nextMakeTick;
        Assert.True(world.get(fabricator.tryGet(world)->getNode(0))->satisfied);
        // The expected arming tick is currentTick - 1, the tick of the one update run() made after
        // applying the actions; nextMakeTick is that tick plus the cycle time.
        Assert.Equal(world.data.currentTick - 1 + (ulong)Constants.fabricatorCycleTime, armed);

        // cycleTime - 1 further ticks still leave no output and the next tick produces it;
        // collecting slot 0 afterwards yields one HackSpike.
        run(Constants.fabricatorCycleTime - 1);
        Assert.False(fabricator.tryGet(world)->data.slotCrafter.getOutput(0));
        run(1);
        Assert.True(fabricator.tryGet(world)->data.slotCrafter.getOutput(0));

        actions.add(new SlotCrafterSlotInteractionData { prop = fabricator, slotIndex = 0 });
        run();
        Assert.Equal(1, count(InventoryItemPrototypeId.HackSpike));
    }

    /// <summary>
    /// Slot 0 is preset with both input and output, and slot 1 gets its input by an action. After
    /// one cycle plus a tick, slot 0 still holds its input because its output was never taken,
    /// while slot 1 has turned its input into output.
    /// </summary>
    [Fact]
    public void aCraftSkipsASlotWhoseOutputIsStillThere()
    {
        var source = prop(PropPrototypeId.SourceMatter, 0);
        var fabricator = id(prop(PropPrototypeId.Fabricator, 4));
        give(InventoryItemPrototypeId.Obtainium, 100);
        fabricator.tryGet(world)->data.slotCrafter.setInput(0, true);
        fabricator.tryGet(world)->data.slotCrafter.setOutput(0, true);
        actions.add(new PlacePipeData { from = point(source, 0, 0), to = point(fabricator.tryGet(world), 0, 0) });
        actions.add(new SlotCrafterSlotInteractionData { prop = fabricator, slotIndex = 1 });
        run(Constants.fabricatorCycleTime + 1);
        var crafter = fabricator.tryGet(world)->data.slotCrafter;
        Assert.True(crafter.getInput(0) && crafter.getOutput(0));
        Assert.True(!crafter.getInput(1) && crafter.getOutput(1));
    }

    /// <summary>
    /// The chain is wired with NodeLogic.connect rather than placed pipes, so no Obtainium is
    /// spent. The wait after the first run is (int)(1800 / 1 * 0.8f) = 1440 ticks: 1439 leave the
    /// consolidator empty and the 1440th stores one Obtainium, which collecting then moves into the
    /// inventory.
    /// </summary>
    [Fact]
    public void aConsolidatorMakesObtainiumFromFixerFoamAndGivesItUp()
    {
        var source = prop(PropPrototypeId.SourceFlux, 0);
        var foam = prop(PropPrototypeId.FoamGen, 3);
        var consolidator = id(prop(PropPrototypeId.Consolidator, 6));
        NodeLogic.connect(world, point(source, 0, 0), point(foam, 0, 0));
        NodeLogic.connect(world, point(foam, 0, 1), point(consolidator.tryGet(world), 0, 0));
        run();
        int ticks = (int)(1800 / 1 * 0.8f);

        run(ticks - 1);
        Assert.Equal(0, consolidator.tryGet(world)->data.itemMaker.storedCount);
        run(1);
        Assert.Equal(1, consolidator.tryGet(world)->data.itemMaker.storedCount);

        actions.add(new CollectMakerOutputData { prop = consolidator });
        run();
        Assert.Equal(1, count(InventoryItemPrototypeId.Obtainium));
        Assert.Equal(0, consolidator.tryGet(world)->data.itemMaker.storedCount);
    }

    /// <summary>
    /// With 15 Obtainium and maxInput 10, the first insert fills the machine with 10, the
    /// consolidator takes none, and the second insert into the full machine takes none, leaving 5.
    /// </summary>
    [Fact]
    public void aVendingMachineTakesInAsMuchObtainiumAsItHasRoomFor()
    {
        var machine = prop(PropPrototypeId.VendingMachine, 1);
        machine->data.itemMaker.maxInput = 10;
        var consolidator = prop(PropPrototypeId.Consolidator, 3);
        give(InventoryItemPrototypeId.Obtainium, 15);

        actions.add(new InsertMakerInputData { prop = id(machine) });
        actions.add(new InsertMakerInputData { prop = id(consolidator) });
        actions.add(new InsertMakerInputData { prop = id(machine) });
        run();

        Assert.Equal(10, id(machine).tryGet(world)->data.itemMaker.inputCount);
        Assert.Equal(0, id(consolidator).tryGet(world)->data.itemMaker.inputCount);
        Assert.Equal(5, count(InventoryItemPrototypeId.Obtainium));
    }

    /// <summary>
    /// First pass: the lamp is placed for its one LightUnit, but the junk needs a
    /// DisintegratorCharge and stays. Second pass with one charge: the junk gives its Socket and
    /// uses the charge, the lamp goes and refunds its LightUnit, and the rack goes, leaving a
    /// SourceSmall at its spot plus 30 Obtainium.
    /// </summary>
    [Fact]
    public void disintegratingJunkRacksAndLampsRemovesThemForWhatTheyGive()
    {
        var junk = prop(PropPrototypeId.JunkObject, 1);
        junk->data.junk = new JunkExtraData { neededItem = InventoryItemPrototypeId.DisintegratorCharge, givenItem = InventoryItemPrototypeId.Socket };
        var rack = prop(PropPrototypeId.ToolRack, 2);
        give(InventoryItemPrototypeId.LightUnit, 1);
        actions.add(new PlacePropWithCostData { propPrototypeId = PropPrototypeId.PlaceableLamp, position = new Vector3(3, 0, 0) });
        actions.add(new DisintegrateData { prop = id(junk) });
        run();
        Assert.True(exists(PropPrototypeId.JunkObject, 1));
        Assert.True(exists(PropPrototypeId.PlaceableLamp, 3));
        Assert.Equal(0, count(InventoryItemPrototypeId.LightUnit));

        give(InventoryItemPrototypeId.DisintegratorCharge, 1);
        actions.add(new DisintegrateData { prop = id(junk) });
        actions.add(new DisintegrateData { prop = new PropNetworkIdentifier { propPrototypeId = PropPrototypeId.PlaceableLamp, position = new Vec3f(3, 0, 0) } });
        actions.add(new DisintegrateData { prop = id(rack) });
        run();
        Assert.False(exists(PropPrototypeId.JunkObject, 1));
        Assert.Equal(1, count(InventoryItemPrototypeId.Socket));
        Assert.Equal(0, count(InventoryItemPrototypeId.DisintegratorCharge));
        Assert.False(exists(PropPrototypeId.PlaceableLamp, 3));
        Assert.Equal(1, count(InventoryItemPrototypeId.LightUnit));
        Assert.False(exists(PropPrototypeId.ToolRack, 2));
        Assert.True(exists(PropPrototypeId.SourceSmall, 2));
        Assert.Equal(30, count(InventoryItemPrototypeId.Obtainium));
    }

    /// <summary>
    /// Each cycle advances the input's index in goalSinkNodeFluidTypes by one and wraps around.
    /// With three fluids and a start at index 2, the first cycle expects index 0 and the second
    /// index 1, and after Length cycles the starting fluid is back.
    /// </summary>
    [Fact]
    public void cyclingAGoalSinkStepsItsInputThroughTheGoalFluids()
    {
        var sink = prop(PropPrototypeId.EndGoalSink, 1);
        var fluids = Constants.goalSinkNodeFluidTypes;
        var first = point(sink, 0, 0)->staticItemType;

        for (int i = 1; i <= fluids.Length; i++)
        {
            actions.add(new CycleGoalSinkInputData { goalSink = id(sink) });
            run();
            Assert.Equal(fluids[(Array.IndexOf(fluids, first) + i) % fluids.Length], point(id(sink).tryGet(world), 0, 0)->staticItemType);
        }
    }

    /// <summary>
    /// Calls apply directly with no tick, so only the effects of the actions are checked. At 999
    /// research points nothing is claimed; at 1000, two claim requests give one Substrate and one
    /// claim and reset the points to 0, so the second request finds none ready.
    /// </summary>
    [Fact]
    public void aSubstrateIsClaimedOnlyWhenOneIsReady()
    {
        world.data.goalData.researchPointsProduced = 999;
        actions.add(new CollectSubstrateData());
        actions.add(new RequestFishData());
        InputActionManager.apply(world, actions.myInputActions);
        actions.myInputActions.Clear();
        Assert.Equal(0, count(InventoryItemPrototypeId.Substrate));

        world.data.goalData.researchPointsProduced = 1000;
        actions.add(new CollectSubstrateData());
        actions.add(new CollectSubstrateData());
        InputActionManager.apply(world, actions.myInputActions);
        Assert.Equal(1, count(InventoryItemPrototypeId.Substrate));
        Assert.Equal(1, world.data.goalData.substratesClaimed);
        Assert.Equal(0, world.data.goalData.researchPointsProduced);
    }

    /// <summary>
    /// A respawn with wasted false leaves humansWasted at zero.
    /// </summary>
    [Fact]
    public void aRespawnNotWastedCountsNoHuman()
    {
        actions.add(new RespawnData { wasted = false });
        run();

        Assert.Equal(0UL, world.data.humansWasted);
    }

    /// <summary>
    /// With 60 Obtainium the first fabricator, turned 90 degrees, costs 50 and leaves 10, too
    /// little for the second. Placing adds exactly one node. Removing gives back the full 50 and
    /// frees the node and its connection points, restoring both counts.
    /// </summary>
    [Fact]
    public void aPropIsPlacedForItsCostAndRemovedForItsRefund()
    {
        give(InventoryItemPrototypeId.Obtainium, 60);
        int nodes = GameWorld.allocated(world.nodes), points = GameWorld.allocated(world.connectionPoints);

        actions.add(new PlacePropWithCostData { propPrototypeId = PropPrototypeId.Fabricator, position = new Vector3(1, 0, 0), eulerRotation = new Vector3(0, 90, 0) });
        actions.add(new PlacePropWithCostData { propPrototypeId = PropPrototypeId.Fabricator, position = new Vector3(2, 0, 0) });
        run();
        var placed = new PropNetworkIdentifier { propPrototypeId = PropPrototypeId.Fabricator, position = new Vec3f(1, 0, 0) };
        Assert.True(placed.tryGet(world) != null);
        Assert.Equal(90, placed.tryGet(world)->eulerRotation.y);
        Assert.Equal(nodes + 1, GameWorld.allocated(world.nodes));
        Assert.False(exists(PropPrototypeId.Fabricator, 2));
        Assert.Equal(10, count(InventoryItemPrototypeId.Obtainium));

        actions.add(new RemovePropWithCraftCostRefundData { prop = placed });
        run();
        Assert.True(placed.tryGet(world) == null);
        Assert.Equal(60, count(InventoryItemPrototypeId.Obtainium));
        Assert.Equal(nodes, GameWorld.allocated(world.nodes));
        Assert.Equal(points, GameWorld.allocated(world.connectionPoints));
    }

    /// <summary>
    /// Cost is summed per segment: from the source point to (3, 0, 0), then to (3, 0, 4), then to
    /// the free end (6, 0, 4). The check from zero to (3, 0, 4) expects 5, the length of that 3-4-5
    /// segment.
    /// </summary>
    [Fact]
    public void pipesArePaidPerSegmentAndFeedAMachineThroughTheirSpheres()
    {
        var source = prop(PropPrototypeId.SourceMatter, 0);
        var fabricator = id(prop(PropPrototypeId.Fabricator, 10));
        var start = source->getHandleToSelf();
        var waypoints = new List<Vector3> { new Vector3(3, 0, 0), new Vector3(3, 0, 4) };
        var end = new Vector3(6, 0, 4);
        int cost = InputActionManager.calculatePipeCost(point(source, 0, 0)->getPosition(world), waypoints[0])
            + InputActionManager.calculatePipeCost(waypoints[0], waypoints[1])
            + InputActionManager.calculatePipeCost(waypoints[1], end);
        Assert.Equal(5, InputActionManager.calculatePipeCost(Vector3.zero, new Vector3(3, 0, 4)));
        int first = InputActionManager.calculatePipeCost(point(source, 0, 0)->getPosition(world), waypoints[0]);
        // One short of the first segment's cost: the run builds nothing, not even the first
        // sphere, and spends nothing.
        give(InventoryItemPrototypeId.Obtainium, first - 1);

        actions.addMultiplePipes(point(source, 0, 0), waypoints, end);
        run();
        Assert.False(exists(PropPrototypeId.IntermediatePipeSphere, 3));
        Assert.Equal(first - 1, count(InventoryItemPrototypeId.Obtainium));

        give(InventoryItemPrototypeId.Obtainium, cost + 100);
        // The start point is reached again through the handle saved before the first run, not
        // through the earlier pointer. The returned identifier names the loose end at (6, 0, 4).
        var freeEnd = actions.addMultiplePipes(world.get(start)->getNode(0).p->getConnectionPoint(0).p, waypoints, end);
        run();
        Assert.True(exists(PropPrototypeId.IntermediatePipeSphere, 3));
        Assert.True(exists(PropPrototypeId.IntermediatePipeSphere, 3, 4));
        // give set the count to cost + 100, so exactly cost was spent on the three segments.
        Assert.Equal(100, count(InventoryItemPrototypeId.Obtainium));
        Assert.True(freeEnd.tryGet(world) != null && freeEnd.tryGet(world)->connectedTo == null);
        Assert.False(world.get(fabricator.tryGet(world)->getNode(0))->satisfied);

        var inlet = point(fabricator.tryGet(world), 0, 0);
        int last = InputActionManager.calculatePipeCost(end, inlet->getPosition(world));
        // Joins the loose end to the fabricator's inlet as an existing point, so only this last
        // segment is paid.
        actions.add(new PlacePipeData { from = new PipeTargetNetworkIdentifier { isExistingPoint = true, u = { connectionPoint = freeEnd } }, to = inlet });
        run();
        Assert.True(world.get(fabricator.tryGet(world)->getNode(0))->satisfied);
        Assert.Equal(100 - last, count(InventoryItemPrototypeId.Obtainium));
        // For the finished route the test expects 4 directed connections and a single pipe line of
        // 8 points.
        Assert.Equal(4, world.directedConnections.Count);
        Assert.Equal(8, world.pipeLines.Single().points.Count);
    }

    /// <summary>
    /// The route runs from the source to a sphere at (3, 0, 0) and on to the fabricator inlet.
    /// Cutting the inlet end stops the feed, but the sphere stays because it is still linked to the
    /// source; cutting the source end leaves the sphere loose, so it goes and no directed
    /// connections remain.
    /// </summary>
    [Fact]
    public void disconnectingAPipeStopsTheFlowAndRemovesASphereLeftLoose()
    {
        var source = prop(PropPrototypeId.SourceMatter, 0);
        var fabricator = id(prop(PropPrototypeId.Fabricator, 6));
        give(InventoryItemPrototypeId.Obtainium, 100);
        actions.addMultiplePipes(point(source, 0, 0), new List<Vector3> { new Vector3(3, 0, 0) }, point(fabricator.tryGet(world), 0, 0));
        run();
        Assert.True(world.get(fabricator.tryGet(world)->getNode(0))->satisfied);
        var inlet = new ConnectionPointNetworkIdentifier(point(fabricator.tryGet(world), 0, 0));
        var outlet = new ConnectionPointNetworkIdentifier(point(id(source).tryGet(world), 0, 0));

        actions.add(new DisconnectPipeData { point = inlet });
        run();
        Assert.False(world.get(fabricator.tryGet(world)->getNode(0))->satisfied);
        Assert.True(exists(PropPrototypeId.IntermediatePipeSphere, 3));

        actions.add(new DisconnectPipeData { point = outlet });
        run();
        Assert.False(exists(PropPrototypeId.IntermediatePipeSphere, 3));
        Assert.Empty(world.directedConnections);
    }

    /// <summary>
    /// Builds a small factory with a piped route, a changed recipe and an upgraded slot, then steps
    /// CutsceneBuilder, running the actions it queues after each step.
    /// </summary>
    [Fact]
    public void theCutsceneBuilderTearsDownAndRebuildsTheFactoryAsItWas()
    {
        var source = prop(PropPrototypeId.SourceMatter, 0);
        var fabricator = id(prop(PropPrototypeId.Fabricator, 8));
        var consolidator = prop(PropPrototypeId.Consolidator, 20);
        give(InventoryItemPrototypeId.Obtainium, 100);
        give(InventoryItemPrototypeId.PowerCell, 1);
        actions.addMultiplePipes(point(source, 0, 0), new List<Vector3> { new Vector3(3, 0, 0), new Vector3(3, 0, 2) }, point(fabricator.tryGet(world), 0, 0));
        actions.add(new SlotCrafterChangeRecipeData { prop = fabricator, recipe = InventoryItemPrototypeId.DisintegratorCharge });
        actions.add(new SetPropUpgradeSlotData { prop = id(consolidator), index = 0, upgraded = true });
        run();
        var before = snapshot();

        var builder = new CutsceneBuilder(1 / 60f);
        bool tornDown = false;
        // Capped at 1000 iterations so that a builder which never stops fails the asserts instead
        // of hanging; tornDown latches true on any iteration where the fabricator and the first
        // sphere are both gone.
        for (int tick = 0; builder.isRunning && tick < 1000; tick++)
        {
            builder.doUpdate(world, actions);
            run();
            tornDown |= fabricator.tryGet(world) == null && !exists(PropPrototypeId.IntermediatePipeSphere, 3);
        }
        // One more step and run after isRunning turns false, before the factory is compared with
        // the snapshot taken earlier.
        builder.doUpdate(world, actions);
        run();

        Assert.True(tornDown);
        Assert.False(builder.isRunning);
        Assert.Equal(before, snapshot());
        Assert.Equal(InventoryItemPrototypeId.DisintegratorCharge, fabricator.tryGet(world)->data.slotCrafter.recipe);
        Assert.True(world.get(fabricator.tryGet(world)->getNode(0))->satisfied);
    }

    /// <summary>
    /// The props sit near x 1000. The world is saved as save0001.bin under a new home folder, and
    /// the game is then run as a process from a script of clicks, keys and waits. The test expects
    /// the builder's log line and a new save0002.bin that, loaded into a fresh world, matches the
    /// earlier snapshot with the fabricator fed.
    /// </summary>
    [Fact]
    public void aCutsceneFromASaveRebuildsTheSavedFactoryInTheGame()
    {
        var source = prop(PropPrototypeId.SourceMatter, 1000);
        var fabricator = id(prop(PropPrototypeId.Fabricator, 1008));
        give(InventoryItemPrototypeId.Obtainium, 100);
        actions.addMultiplePipes(point(source, 0, 0), new List<Vector3> { new Vector3(1003, 0, 0) }, point(fabricator.tryGet(world), 0, 0));
        run();
        var before = snapshot();
        var home = PlayerProcess.newHome();
        var saves = Path.Combine(home, "Documents", "PipeGame", "Saves");
        Directory.CreateDirectory(saves);
        File.WriteAllBytes(Path.Combine(saves, "save0001.bin"), world.save());

        var played = PlayerProcess.run(home, "click New Game\nwait 20\nkey F1\nwait 2\nclick 0\nwait 200\nkey Escape\nwait 2\nclick Save Game\nwait 3\nquit\n");

        Assert.Contains("CutsceneBuilder: rebuild finished", played.output);
        // The field is replaced here, so snapshot, point and the other helpers now read the loaded
        // world.
        world = GameWorld.fresh();
        world.load(File.ReadAllBytes(Path.Combine(saves, "save0002.bin")));
        world.update();
        Assert.Equal(before, snapshot());
        Assert.True(world.get(fabricator.tryGet(world)->getNode(0))->satisfied);
        Assert.Equal("", played.errors);
    }

    /// <summary>
    /// Lists each allocated prop other than research nodes, which unlock() adds, with its
    /// prototype, x, z and upgrade bits. Under each prop it lists every connected point as
    /// node.point followed by the peer prop and the peer point's index. The peer prop is found by
    /// going from the peer point to its owning node and then to that node's owning prop. Sorting
    /// makes the text independent of slab order, so a rebuilt factory compares equal even if its
    /// props landed in other slots.
    /// </summary>
    string snapshot()
    {
        var lines = new List<string>();
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var p = world.props.slabs.get(i);
            if (!p->slabHeader.allocated || p->prototypeId == PropPrototypeId.ResearchNode) continue;
            lines.Add($"{p->prototypeId} {p->position.x},{p->position.z} upgrades {p->upgradedBits}");
            for (int n = 0; n < p->nodeCount; n++)
                for (int c = 0; c < world.get(p->getNode(n))->connectionPointCount; c++)
                {
                    var cp = point(p, n, c);
                    if (cp->connectedTo == null) continue;
                    var other = cp->connectedTo.p;
                    var owner = world.get(world.get(other->owner)->owner);
                    lines.Add($"  {n}.{c} -> {owner->prototypeId} {owner->position.x},{owner->position.z} {other->indexInOwner}");
                }
        }
        lines.Sort();
        return string.Join("\n", lines);
    }

    /// <summary>
    /// Starts a new game in a separate process, clicks Unstuck in the escape menu and saves. Single
    /// demands exactly one save file; the test expects the UInt64 at byte 16 of that file to be 1,
    /// no error output and exit code 0.
    /// </summary>
    [Fact]
    public void unstuckInTheEscapeMenuRespawnsAndCountsAWastedHuman()
    {
        var home = PlayerProcess.newHome();

        var run = PlayerProcess.run(home, "click New Game\nwait 20\nkey Escape\nwait 2\nclick Unstuck\nwait 3\nclick Save Game\nwait 3\nquit\n");

        var save = Directory.GetFiles(Path.Combine(home, "Documents", "PipeGame", "Saves"), "save*.bin").Single();
        Assert.Equal(1UL, BitConverter.ToUInt64(File.ReadAllBytes(save), 16));
        Assert.Equal("", run.errors);
        Assert.Equal(0, run.exitCode);
    }
}
