/*
 * Drives the simulation tick by tick to check research unlocks, goal sinks, substrate production
 * and life-support decay. Worlds come from the prototype loader, and props are placed by handle on
 * the ground plane. Pipes run through a pipe sphere at the midpoint, so each connection in these
 * tests is two links. Assertions read world data after a counted number of world.update calls,
 * where 60 ticks are one second of game time: 120 ticks take two seconds off life support.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Research, goals, substrates, life support and machines on a world the game builds from its prop prefabs.
/// </summary>
public unsafe class ResearchGoalTests
{
    /// <summary>
    /// Prototypes load once per process, but every call still returns a new world.
    /// </summary>
    static World newWorld()
    {
        if (PropPrototypes.instance == null)
        {
            EngineHost.resourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
            SystemInit.init();
        }
        return GameWorld.fresh();
    }

    /// <summary>
    /// Sets the prototype and a position with y = 0 before setupProp runs. After setupProp the
    /// prop's nodes and points can be resolved.
    /// </summary>
    static PropHandle place(World world, PropPrototypeId id, float x, float z = 0)
    {
        var handle = world.props.allocate(GameWorld.allocator);
        var prop = world.get(handle);
        prop->prototypeId = id;
        prop->position = new Vec3f(x, 0, z);
        PropLogic.setupProp(world, prop, GameWorld.allocator);
        return handle;
    }

    /// <summary>
    /// Follows prop handle to node to connection point; both indices count from 0.
    /// </summary>
    static ConnectionPoint* point(World world, PropHandle prop, int node, int index) =>
        world.get(world.get(world.get(prop)->getNode(node))->getConnectionPoint(index));

    /// <summary>
    /// A pipe from one point to another through a pipe sphere halfway, as the level's pipes are built.
    /// </summary>
    static void pipe(World world, ConnectionPoint* from, ConnectionPoint* to)
    {
        // The sphere sits at the midpoint in x and z. from connects to the sphere's point 0 and
        // the sphere's point 1 connects to the destination, so argument order decides which sphere
        // point faces which end.
        var a = from->getHandleToSelf();
        var b = to->getHandleToSelf();
        var middle = (world.get(a)->getPosition(world) + world.get(b)->getPosition(world)) / 2;
        var sphere = place(world, PropPrototypeId.IntermediatePipeSphere, middle.x, middle.z);
        NodeLogic.connect(world, a, point(world, sphere, 0, 0)->getHandleToSelf());
        NodeLogic.connect(world, point(world, sphere, 0, 1)->getHandleToSelf(), b);
    }

    /// <summary>
    /// One world.update is one tick.
    /// </summary>
    static void run(World world, int ticks)
    {
        for (int i = 0; i < ticks; i++)
            world.update();
    }

    static void apply(World world, InputAction action) =>
        InputActionManager.apply(world, new List<BoxStruct<InputAction>> { new BoxStruct<InputAction>(action) });

    /// <summary>
    /// A matter sink beside the substrate maker, fed from a matter source.
    /// </summary>
    static PropHandle fedSink(World world, float x, FluidPrototypeId fluid = FluidPrototypeId.Matter)
    {
        // The source sits 4 m from the sink in z, and the sink's point is fixed to the given fluid
        // before the pipe is laid.
        var sink = place(world, PropPrototypeId.EndGoalSink, x);
        var source = place(world, PropPrototypeId.SourceMatter, x, 4);
        point(world, sink, 0, 0)->setStaticItemType(world, fluid);
        pipe(world, point(world, source, 0, 0), point(world, sink, 0, 0));
        return sink;
    }

    [Fact]
    public void aResearchNodeOfTheLevelFedWithItsFluidsAndASubstrateUnlocksItsResearch()
    {
        var world = newWorld();
        // The research node comes from its prefab so its editor-only research id and port fluids
        // can be set. It is then moved into the world as the first prop in the slabs.
        var body = UnityEngine.Object.Instantiate(PropPrototypes.instance[PropPrototypeId.ResearchNode].prefab);
        ((ResearchNodeBehaviour)body).editorOnly_startingResearchId = ResearchId.VendingMachinesFluid;
        var ports = body.GetComponent<NodeBody>().myConnectionPointBodies;
        ports[0].editorOnly_fluidType = FluidPrototypeId.Spark;
        ports[1].editorOnly_fluidType = FluidPrototypeId.Flux;
        new SystemSync(world).movePropsFromSceneToSystem(world);
        var research = world.props.slabs.get(0)->getHandleToSelf();
        var spark = place(world, PropPrototypeId.SourceSingle, -5, 2);
        var flux = place(world, PropPrototypeId.SourceFlux, -5, -2);
        world.data.inventory.setCount(InventoryItemPrototypeId.Substrate, 1);

        // Only the spark is piped at first, and the node stays locked.
        pipe(world, point(world, spark, 0, 0), point(world, research, 0, 0));
        run(world, 1);
        Assert.False(world.data.researchData.getUnlocked(ResearchId.VendingMachinesFluid));

        // Upgrading slot 0 through an input action spends the one substrate, yet the research
        // stays locked while the flux port is unfed.
        apply(world, new SetPropUpgradeSlotData { prop = new PropNetworkIdentifier(world.get(research)), index = 0, upgraded = true });
        run(world, 1);
        Assert.Equal(0, world.data.inventory.getCount(InventoryItemPrototypeId.Substrate));
        Assert.False(world.data.researchData.getUnlocked(ResearchId.VendingMachinesFluid));

        // With both fluids and the upgrade in place the research unlocks, pipes count as unlocked
        // and the flux port consumes.
        pipe(world, point(world, flux, 0, 0), point(world, research, 0, 1));
        run(world, 1);
        Assert.True(world.data.researchData.getUnlocked(ResearchId.VendingMachinesFluid));
        Assert.True(world.data.goalData.hasEverUnlockedPipes);
        Assert.True(point(world, research, 0, 1)->consuming);
    }

    [Fact]
    public void anOverclockerBesideTheSubstrateMakerMakesASubstrateOnceAPlayerHasBeenNear()
    {
        var world = newWorld();
        place(world, PropPrototypeId.SubstrateMaker, 0);
        fedSink(world, 5);
        // The player starts 60 m from the substrate maker at x = 0.
        var player = new PlayerData { id = new NetUid(Guid.NewGuid()), position = new Vec3f(60, 0, 0) };
        world.data.players.set(0, player);

        // After 61 ticks the goal has 2 × (150 + 5e-05) research points but no substrate, and the
        // maker is not marked as visited.
        run(world, 61);
        Assert.Equal(2 * (150 + 5e-05f), world.data.goalData.researchPointsProduced, 3);
        Assert.False(world.data.goalData.hasBeenToSubstrateMaker);
        Assert.Equal(0, PropLogic.getAvailableSubstrates(world));

        player.position = new Vec3f(10, 0, 0);
        world.data.players.set(0, player);
        // With the player 10 m from the maker, 360 ticks mark the maker as visited and yield one
        // substrate.
        run(world, 6 * 60);
        Assert.True(world.data.goalData.hasBeenToSubstrateMaker);
        Assert.Equal(1, PropLogic.getAvailableSubstrates(world));
    }

    [Fact]
    public void prefabLayoutsGiveTheNodesAndPointsTheRulesReadFromThem()
    {
        var world = newWorld();
        // The sphere prefab gives one node with two intermediate points, and HabPanel3 gives four
        // nodes.
        var sphere = PropPrototypes.instance[PropPrototypeId.IntermediatePipeSphere].nodes;
        Assert.Single(sphere);
        Assert.All(sphere[0].connections, c => Assert.Equal(ConnectionPointType.IntermediateConnection, c.connectionType));
        Assert.Equal(2, sphere[0].connections.Count);
        Assert.Equal(4, PropPrototypes.instance[PropPrototypeId.HabPanel3].nodes.Count);

        var spark = place(world, PropPrototypeId.SourceSpark, 0);
        var vat = place(world, PropPrototypeId.BioVat, 6);
        var matter = place(world, PropPrototypeId.SourceMatter, 6, 6);
        pipe(world, point(world, spark, 0, 1), point(world, vat, 0, 1));
        run(world, 1);
        // The spark's point 1 stays unsatisfied until its upgrade slot 1 is set; the world's dirty
        // flag is raised along with it.
        Assert.False(point(world, spark, 0, 1)->satisfied);

        world.get(spark)->setUpgraded(1, true);
        world.data.dirty = true;
        run(world, 1);
        // Fed from the spark, the vat's point 3 is satisfied and faces away from the vat's
        // position. Point 2 stays unsatisfied until matter reaches point 0, and then it carries
        // sludge.
        Assert.True(point(world, vat, 0, 3)->satisfied);
        Assert.False(point(world, vat, 0, 2)->satisfied);
        var output = point(world, vat, 0, 3)->getPosition(world) - world.get(vat)->position;
        Assert.True(Vector3.Dot(point(world, vat, 0, 3)->getForwardsDirection(world), output) > 0);

        pipe(world, point(world, matter, 0, 0), point(world, vat, 0, 0));
        run(world, 1);
        Assert.Equal(FluidPrototypeId.Sludge, point(world, vat, 0, 2)->currentItemType);
    }

    [Fact]
    public void researchIsRebuiltEachTickFromTheNodesAndTheDebugCheat()
    {
        var world = newWorld();
        var research = place(world, PropPrototypeId.ResearchNode, 0);
        world.get(research)->data.researchNode.researchId = ResearchId.MaintenanceAccess;

        // Base is unlocked with nothing fed. A node's research id on its own unlocks nothing.
        run(world, 1);
        Assert.True(world.data.researchData.getUnlocked(ResearchId.Base));
        Assert.False(world.data.researchData.getUnlocked(ResearchId.MaintenanceAccess));

        // The debug cheat unlocks the research, and clearing it takes the unlock back on the next
        // tick, so unlocks are rebuilt every tick rather than kept.
        world.data.goalData.debugTechCheat = true;
        run(world, 1);
        Assert.True(world.data.researchData.getUnlocked(ResearchId.MaintenanceAccess));
        Assert.True(point(world, research, 0, 0)->connectionType == ConnectionPointType.Input);

        world.data.goalData.debugTechCheat = false;
        run(world, 1);
        Assert.False(world.data.researchData.getUnlocked(ResearchId.MaintenanceAccess));

        // Upgrade slot 0 behaves the same way: set, the research unlocks; cleared, it locks again.
        world.get(research)->setUpgraded(0, true);
        run(world, 1);
        Assert.True(world.data.researchData.getUnlocked(ResearchId.MaintenanceAccess));
        world.get(research)->setUpgraded(0, false);
        run(world, 1);
        Assert.False(world.data.researchData.getUnlocked(ResearchId.MaintenanceAccess));
    }

    [Fact]
    public void eachSinkFeedsTheNearestGoalDoubledPerUpgradeAndDividedBySixPerClaim()
    {
        var world = newWorld();
        var sink = fedSink(world, 5);
        run(world, 1);
        // With no substrate maker or life support there is no goal, and the map from sinks to
        // goals stays empty.
        Assert.Empty(world.goalSinkToGoalMap);

        var maker = place(world, PropPrototypeId.SubstrateMaker, 0);
        var lifeSupport = place(world, PropPrototypeId.LifeSupport, 20);
        var farSink = fedSink(world, 30);
        run(world, 1);
        // Each sink maps to the nearer goal. The sink at x = 5 is 5 m from the maker and 15 m from
        // life support; the sink at x = 30 is 10 m from life support.
        Assert.Equal(maker, world.goalSinkToGoalMap[sink]);
        Assert.Equal(lifeSupport, world.goalSinkToGoalMap[farSink]);
        // One fed sink gives 150 effort, and two upgrades double it twice to 600.
        Assert.Equal(150, PropLogic.calculateEffortProvided(world, maker));

        world.get(sink)->setUpgraded(0, true);
        world.get(sink)->setUpgraded(1, true);
        Assert.Equal(600, PropLogic.calculateEffortProvided(world, maker));
        world.data.goalData.substratesClaimed = 2;
        // Two claimed substrates divide by 6 twice: 600 / 36 is about 16.67, plus 5e-05. The
        // effort itself stays 600.
        Assert.Equal(600 / 36f + 5e-05f, PropLogic.calculateGoalJuicePerSecond(world, maker), 3);
        Assert.Equal(600, PropLogic.calculateEffortProvided(world, maker));
    }

    [Fact]
    public void lifeSupportLosesASecondEachSecondLessWithTheJuiceItGetsAndTheFirstThresholdLatches()
    {
        var world = newWorld();
        Assert.Equal(Constants.lifeSupportInitialTimeRemaining, world.data.goalData.lifeSupportPointsRemaining);

        place(world, PropPrototypeId.LifeSupport, 0);
        run(world, 120);
        // 120 ticks with no juice take 2 off the remaining time, one per second.
        Assert.Equal(Constants.lifeSupportInitialTimeRemaining - 2, world.data.goalData.lifeSupportPointsRemaining, 3);

        for (int i = 0; i < 5; i++)
            fedSink(world, 3 + i);
        run(world, 1);
        // The expected decay falls linearly from 1 with no juice toward the slowest rate as juice
        // rises; here five sinks give 5 × 150 + 5e-05.
        double slowest = Constants.lifeSupportInitialTimeRemaining / Constants.lifeSupportMaxPossibleTime;
        double decay = 1 - (5 * 150 + 5e-05) / Constants.lifeSupportMaxRequiredGoalJuice * (1 - slowest);
        Assert.Equal(decay, PropLogic.calculateLifeSupportDecayPerSecond(world), 9);

        world.data.goalData.lifeSupportPointsRemaining = Constants.lifeSupportFirstThresholdTime * decay;
        run(world, 60);
        Assert.False(world.data.goalData.lifeSupportHasBeenOverFirstThreshold);

        // At exactly the threshold times decay, 60 ticks do not cross the first threshold. One
        // second more plus one second's decay does cross it, and dropping to 100 afterwards leaves
        // the flag set.
        world.data.goalData.lifeSupportPointsRemaining = (Constants.lifeSupportFirstThresholdTime + 1) * decay + decay;
        run(world, 60);
        Assert.True(world.data.goalData.lifeSupportHasBeenOverFirstThreshold);

        world.data.goalData.lifeSupportPointsRemaining = 100;
        run(world, 60);
        Assert.True(world.data.goalData.lifeSupportHasBeenOverFirstThreshold);
    }
}
