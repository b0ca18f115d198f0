/*
 * Tests the HUD, debug menu, cutscenes, tooltips, quest log and in-world screens at three levels.
 * The first tests run the Player as a separate process from a script of commands, then check its
 * UI dumps, log output and error text. The in-process HUD tests start a new game and switch off
 * PiperGame, so each test steps the HUD with hudFrames while it edits World data directly. The
 * screen tests install a bare World through GameWorld.fresh, place one ScreenController at a time
 * and compare its figures with voyage values worked out here from relativistic formulas. After
 * each test, Dispose leaves the game and restores HOME.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

public class HudTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this holds HOME as it was before that test;
    /// Dispose hands it back to InteractionTests.leaveGame.
    /// </summary>
    readonly string oldHome = Environment.GetEnvironmentVariable("HOME");

    public void Dispose() => InteractionTests.leaveGame(oldHome);

    // ---- through the Player, as the user plays ----

    [Fact]
    public void theHudShowsWhereThePlayerIsWhatTheyCarryAndTheirMode()
    {
        // Each "show" in the script adds one UI dump, read back in order by run.shown(0) to
        // shown(3). The first F1, Give Items, F1 sequence fills the inventory through the debug
        // menu and closes it again. The later F1, Clear Inv, placeAether sequence empties the
        // inventory and changes the mode.
        var run = PlayerProcess.run(PlayerProcess.newHome(),
            "click New Game\nwait 5\nshow\nhold W 40\nwait 2\nshow\nkey F1\nwait 2\nclick Give Items\nwait 2\nkey F1\nwait 2\nshow\n" +
            "wait 150\nkey F1\nwait 2\nclick Clear Inv\nwait 2\nclick placeAether\nwait 2\nshow\nquit\n");

        // At the start the location display still has its toast class, the first quest is shown,
        // and no inventory item exists yet.
        var start = run.shown(0);
        Assert.Contains("LocationDisplayElement .toast", start);
        Assert.Contains("Label #quest-heading .hudtext-large-bold \"WAKING UP\"", start);
        Assert.Contains("Label #mode-label .hudtext \"Super interaction mode\"", start);
        Assert.DoesNotContain("InventoryItemElement", start);

        var walked = run.shown(1);
        // The element's line ends straight after its type name, so after walking the toast class
        // is gone.
        Assert.Matches("LocationDisplayElement\n", walked);
        Assert.Contains("Label #location .hudtext-large \"HABITATION DECK\"", walked);
        Assert.Contains("Label #sub-location \"CRYOGENIC STORAGE\"", walked);

        var given = run.shown(2);
        Assert.Contains("Label .inventory-header \"INVENTORY\"", given);
        // Twelve items, each named "<id>-item" and each marked "up" because its count has just
        // risen.
        Assert.Equal(12, Regex.Matches(given, "InventoryItemElement #\\w+-item .up").Count);
        // The lazy group lets the count and title labels appear a few lines below the item's own
        // line, as long as they stay in that order.
        Assert.Matches("#Obtainium-item .up\n(.*\n)*? +Label #count \"9001\"\n +Label #title \"Obtainium\"", given);
        Assert.Matches("#Substrate-item .up\n(.*\n)*? +Label #count \"9001\"\n +Label #title \"Tech Substrate\"", given);

        var cleared = run.shown(3);
        Assert.Contains("LocationDisplayElement .toast", cleared);
        Assert.DoesNotContain("InventoryItemElement", cleared);
        Assert.Contains("Label #mode-label .hudtext \"Object Placer mode\"", cleared);
        // Any text the Player writes to its error stream fails the test.
        Assert.Equal("", run.errors);
    }

    [Fact]
    public void theDebugMenuOpensWithF1AndItsSwitchesTakeEffect()
    {
        var home = PlayerProcess.newHome();
        // The five switches are clicked in one frame. Then toggleUi hides the HUD, F1 closes the
        // debug menu and Escape opens the pause menu before the last dump.
        var run = PlayerProcess.run(home,
            "click New Game\nwait 5\nshow\nkey F1\nwait 2\nclick noclip\nclick unlockTechs\nclick debugHud\nclick vsync\nclick saveLoad\nwait 2\nshow\n" +
            "click toggleUi\nwait 2\nkey F1\nwait 2\nkey Escape\nwait 2\nshow\nquit\n");

        Assert.DoesNotContain(".menu .debug", run.shown(0));
        var menu = run.shown(1);
        Assert.Contains("Button #noclip \"Noclip: ON\"", menu);
        Assert.Contains("Button #unlockTechs \"Toggle All Techs True\"", menu);
        Assert.Contains("Button #debugHud \"Debug HUD: ON\"", menu);
        // The parentheses are escaped for the regex. The debug HUD panel only appears once its
        // switch is on.
        Assert.Matches("DebugHudPanelElement\n(.*\n)*? +Label \"Shadow request count: 0 \\(0\\)\"", menu);
        Assert.Contains("Toggle #vsync \"VSync\" value=\"false\"", menu);
        // The switches are also persisted to settings.json under the fresh home directory, not
        // only shown on screen.
        var settings = File.ReadAllText(Path.Combine(home, "Documents", "PipeGame", "settings.json"));
        Assert.Contains("\"debugHudPanelOpen\": true", settings);
        Assert.Contains("\"vsyncEnabled\": false", settings);

        var escape = run.shown(2);
        Assert.DoesNotContain(".menu .debug", escape);
        // Both HUD parts are gone because toggleUi hid them earlier, while the pause menu still
        // lists Save as disabled.
        Assert.DoesNotContain("#top-left", escape);
        Assert.DoesNotContain("#mode-label", escape);
        Assert.Contains("Button #save \"Save Game\" [disabled]", escape);
        Assert.Equal("", run.errors);
    }

    [Fact]
    public void aCutsceneFromSaveSlotRunsItsCameraPathAndLogsItsEnd()
    {
        // The game is saved from the pause menu first, so the debug menu has a save0001.bin to
        // list under Cutscene From Save.
        var run = PlayerProcess.run(PlayerProcess.newHome(),
            "click New Game\nwait 5\nkey Escape\nwait 2\nclick save\nwait 3\nkey Escape\nwait 2\nkey F1\nwait 2\nshow\nclick 1\nwait 90\nshow\nquit\n");

        Assert.Matches("Label #cutsceneheading .heading \"Cutscene From Save\"\n +VisualElement #save0001.bin .replay-item\n +Label \"save0001.bin\"\n +Button \"0\"", run.shown(0));
        // Only output after the echoed "> click 1" command is searched, so earlier log lines
        // cannot satisfy the pattern.
        var after = run.output.Substring(run.output.IndexOf("> click 1"));
        Assert.Matches("Setting Camera\n(.*\n)*Loading save file .*save0001.bin\n(.*\n)*Camera path complete after [\\d.]+s - recording would end here \\(recording off, cutscene finished\\)", after);
        Assert.DoesNotContain("#top-left", run.shown(1));
        Assert.Equal("", run.errors);
    }

    // ---- the HUD's parts in process, in the scene of a new game held still so that each test steps it ----

    static GameHud placeHud()
    {
        // InteractionTests.game builds the new game's scene. Disabling PiperGame stops its own
        // update, so only hudFrames steps the HUD.
        InteractionTests.game();
        PiperMain.p.game.enabled = false;
        return PiperMain.p.game.hud;
    }

    static VisualElement hudRoot(GameHud hud) => hud.GetComponent<UIDocument>().rootVisualElement;

    static void hudFrames(GameHud hud, int n)
    {
        for (int i = 0; i < n; i++)
        {
            // Each step is one HUD update followed by one engine frame.
            hud.doUpdate();
            EngineHost.RunFrame();
        }
    }

    /// <summary>
    /// Removes rich-text tags such as &lt;s&gt; and turns U+2002 en spaces into plain spaces, so an
    /// unchecked goal compares as "[  ]".
    /// </summary>
    static string plain(string text) => Regex.Replace(text, "<[^>]*>", "").Replace("\u2002", " ");

    [Fact]
    public void inventoryCountsMarkTheirRiseAndFallAndCrosshairAndPromptsFollowTheHudCalls()
    {
        var hud = placeHud();
        var world = PiperMain.p.game.world;
        // Adding 5 creates the Obtainium row with quantity 5 and the "up" mark. An item with no
        // count, such as HackSpike, gets no row.
        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 5);
        hudFrames(hud, 2);
        var item = hudRoot(hud).Q<InventoryItemElement>("Obtainium-item");
        Assert.Equal(5, item.quantity);
        Assert.Contains("up", item.GetClasses());
        Assert.Null(hudRoot(hud).Q<InventoryItemElement>("HackSpike-item"));

        // After 60 more frames the "up" mark has worn off. Taking 3 away then leaves 2 and marks
        // the row "down" only.
        hudFrames(hud, 60);
        Assert.DoesNotContain("up", item.GetClasses());
        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, -3);
        hudFrames(hud, 1);
        Assert.Equal(2, item.quantity);
        Assert.Contains("down", item.GetClasses());
        Assert.DoesNotContain("up", item.GetClasses());

        hud.ChangeLeftClickPrompt("Connect", true, "Too far", true);
        hud.SetCrosshairProgress(0.25f);
        var left = hudRoot(hud).Q<InteractionPromptElement>("prompt-left-click");
        // Only displayed, non-empty labels count, so the prompt shows exactly these three texts in
        // this order.
        Assert.Equal(new[] { "(Hold)", "Connect", "Too far" }, left.Query<Label>().ToList().Where(displayed).Select(l => l.text).Where(t => t != null && t != "").ToArray());
        // One displayed child of the crosshair is not counted, so the result is the extra
        // displayed elements: 1 while progress is set and 0 after it is cleared.
        Assert.Equal(1, hud.GetCrosshair().Children().Count(displayed) - 1);
        hud.ClearCrosshairProgress();
        Assert.Equal(0, hud.GetCrosshair().Children().Count(displayed) - 1);
    }

    /// <summary>
    /// Only allocates a prop and sets its prototype. It does not run PropLogic.setupProp, which is
    /// enough for the quest checks to see it.
    /// </summary>
    static unsafe PropHandle prop(World world, PropPrototypeId id)
    {
        var handle = world.props.allocate(GameWorld.allocator);
        world.get(handle)->prototypeId = id;
        return handle;
    }

    /// <summary>
    /// Adds a new door prop of the given type that is already open at the given access level,
    /// instead of opening an existing door.
    /// </summary>
    static unsafe void openDoor(World world, PropPrototypeId id, ResearchId access)
    {
        var door = world.get(prop(world, id));
        door->data.door.accessLevel = access;
        door->data.door.doorOpen = true;
    }

    [Fact]
    public unsafe void theQuestLogWalksItsGoalsInOrderAsTheWorldChanges()
    {
        var hud = placeHud();
        var world = PiperMain.p.game.world;
        var quests = hud.questLog;
        string heading() => hudRoot(hud).Q<Label>("quest-heading").text;
        string[] items() => quests.Query<QuestItemElement>().ToList().Where(displayed).Select(q => plain(q.Q<Label>().text).Trim()).ToArray();
        // Applies one change to the world, runs 120 HUD frames and then checks the quest heading.
        void step(Action change, string expected)
        {
            change();
            hudFrames(hud, 120);
            Assert.Equal(expected, heading());
        }

        hudFrames(hud, 2);
        Assert.Equal("WAKING UP", heading());
        Assert.Equal(new[] { "Leave the cryogenic storage room [  ]", "Pass through decontamination [  ]" }, items());
        Assert.DoesNotContain("offscreen", quests.GetClasses());
        // An open base-level hatch and an upgraded slot 0 on HabPanel5 each tick one of the two
        // goals.
        openDoor(world, PropPrototypeId.DoorHatch, ResearchId.Base);
        world.get(prop(world, PropPrototypeId.HabPanel5))->setUpgraded(0, true);
        hudFrames(hud, 1);
        Assert.Equal(new[] { "Leave the cryogenic storage room [✓]", "Pass through decontamination [✓]" }, items());
        // The raw label still carries the strike-through tag, which plain strips off in items().
        Assert.Contains("<s>", quests.Q<QuestItemElement>().Q<Label>().text);

        step(() => { openDoor(world, PropPrototypeId.DoorSingleItem, ResearchId.Base); openDoor(world, PropPrototypeId.DoorMaint, ResearchId.Base); }, "ESCAPE THE HAB");
        Assert.Equal(new[] { "Open service hatches (0/5) [  ]", "Build pipe connections (0/4) [  ]" }, items());
        var panel = prop(world, PropPrototypeId.HabPanel3);
        // Four sphere nodes on HabPanel3, where only the first three are satisfied, give 3/4.
        // Satisfying node 3 then completes the goal.
        for (int i = 0; i < 4; i++)
        {
            var node = GameWorld.sphere(world);
            world.get(panel)->addNode(node);
            world.get(node)->satisfied = i < 3;
        }
        hudFrames(hud, 1);
        Assert.Equal("Build pipe connections (3/4) [  ]", items()[1]);
        step(() => world.get(world.get(panel)->getNode(3))->satisfied = true, "UNLOCK TECH");
        hudFrames(hud, 1);
        // The substrate progress stays hidden until the substrate maker has been visited and
        // Substrate has been seen.
        Assert.False(quests.shouldShowSubstrateProgress);
        step(() => { world.data.goalData.hasBeenToSubstrateMaker = true; world.data.inventory.setSeen(InventoryItemPrototypeId.Substrate, true); }, "THE SECOND SUBSTRATE");
        Assert.True(quests.shouldShowSubstrateProgress);
        // The heading stays the same, but the goal list moves on to workshop access.
        step(() => openDoor(world, PropPrototypeId.DoorMaint, ResearchId.MaintenanceAccess), "THE SECOND SUBSTRATE");
        Assert.Equal("Research Workshop Access [  ]", items()[0]);
        step(() => openDoor(world, PropPrototypeId.DoorGarageItem, ResearchId.WorkbenchAccess), "TAKING INVENTORY");
        step(() => openDoor(world, PropPrototypeId.DoorHatch, ResearchId.StorageRoomAccess), "INDIE GAME FEST QUEST");
        step(() => world.data.researchData.setUnlocked(ResearchId.PowerCellMakerUnlock, true), "THANK YOU FOR PLAYING");
        Assert.Equal(new[] { "Ask for access to the public playtest [  ]" }, items());
    }

    /// <summary>
    /// Unlike prop, this gives the prop a position at z = 10 and runs setupProp. The props stand 20
    /// units apart along x, so aiming at one from 2 units away hits only that prop.
    /// </summary>
    static unsafe PropHandle built(World world, PropPrototypeId id, float x)
    {
        var handle = world.props.allocate(GameWorld.allocator);
        world.get(handle)->prototypeId = id;
        world.get(handle)->position = new Vec3f(x, 0, 10);
        PropLogic.setupProp(world, world.get(handle), GameWorld.allocator);
        return handle;
    }

    [Fact]
    public void aConnectionRowMadeNeutralTurnsIncorrectWhenToldSo()
    {
        // A row first set neutral still takes the incorrect class when it is told it is wrong.
        var row = new ConnectionPointStatusElement();
        row.SetNeutral();
        row.SetCorrectness(false);
        Assert.Contains("incorrect", row.Q<Label>("status").GetClasses());
    }

    [Fact]
    public unsafe void eachKindOfThingAimedAtGetsItsOwnTooltipWhichFollowsTheWorld()
    {
        var hud = placeHud();
        var world = PiperMain.p.game.world;
        var player = PiperMain.p.game.playerObject;
        var tooltips = hudRoot(hud).Q<TooltipManagerElement>();
        // The door's tooltip checks later move the tick to 120 and then 121 from this starting
        // value.
        world.data.currentTick = 100;
        // no substrate waiting, so that the substrate maker offers its upgrade
        world.data.goalData.researchPointsProduced = 0;
        var refineryHandle = built(world, PropPrototypeId.Refinery, 0);
        var fabricatorHandle = built(world, PropPrototypeId.Fabricator, 20);
        var doorHandle = built(world, PropPrototypeId.DoorHatch, -20);
        world.get(doorHandle)->data.door.accessLevel = ResearchId.MaintenanceAccess;
        world.get(doorHandle)->data.door.requiredItem = InventoryItemPrototypeId.HackSpike;
        var makerHandle = built(world, PropPrototypeId.SubstrateMaker, -40);
        var researchHandle = built(world, PropPrototypeId.ResearchNode, 40);
        world.get(researchHandle)->data.researchNode.researchId = ResearchId.MaintenanceAccess;
        var syncer = PiperMain.p.game.syncer.propSyncer;
        // Syncing creates the GameObjects for the new props, so tryGet can return their
        // behaviours.
        syncer.sync(true);

        void aim(Collider target)
        {
            // Only box and sphere colliders are handled. Any other collider would throw on the
            // cast.
            var centre = target is BoxCollider box ? box.center : ((SphereCollider)target).center;
            // Places the camera 2 units on the −z side of the collider's world-space centre,
            // facing +z with identity rotation, then raycasts and steps one frame so the tooltips
            // follow the new target.
            player.characterCamera.transform.position = target.transform.TransformPoint(centre) - new Vector3(0, 0, 2);
            player.characterCamera.transform.rotation = Quaternion.identity;
            player.updateRaycast();
            hudFrames(hud, 1);
        }
        string[] kinds() => tooltips.Children().Select(t => t.GetType().Name).ToArray();
        // The texts of the displayed labels of the i-th tooltip, in tree order.
        string[] labels(int i) => tooltips.Children().ElementAt(i).Query<Label>().ToList().Where(displayed).Select(l => l.text).ToArray();

        // a pipe: its mesh's collider passes on to the pipe body, which names the fluid of end a
        var refinery = syncer.tryGet(refineryHandle);
        var output = refinery.transform.Find("Node0/Out0/Point").GetComponent<ConnectionPointBody>().getConnectionPoint();
        var input = syncer.tryGet(fabricatorHandle).transform.Find("Node0/In0/Point").GetComponent<ConnectionPointBody>().getConnectionPoint();
        // Connects refinery output 0 to fabricator input 0 and sets both points to Matter, so the
        // pipe tooltip has a fluid to name.
        NodeLogic.connect(world, output->getHandleToSelf(), input->getHandleToSelf());
        output->currentItemType = input->currentItemType = FluidPrototypeId.Matter;
        var pipe = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("PipePrefabRealNormal")).GetComponent<PipeBody>();
        pipe.setup(new ConnectionPair(world, output->getHandleToSelf(), input->getHandleToSelf()), false);
        aim(pipe.pipeMesh.GetComponent<Collider>());
        Assert.Equal(new[] { "PipeTooltip" }, kinds());
        Assert.Equal(new[] { "Matter Pipe", "Fluid: Matter" }, labels(0));
        // Changing the fluid updates the open tooltip after one frame, without aiming again.
        output->currentItemType = input->currentItemType = FluidPrototypeId.Flux;
        hudFrames(hud, 1);
        Assert.Equal(new[] { "Flux Pipe", "Fluid: Flux" }, labels(0));

        // an input point with a fixed fluid: the point's own tooltip and the fluid's, with who makes it
        var point = refinery.transform.Find("Node0/In0/Point");
        var fluid = point.GetComponent<ConnectionPointBody>().getConnectionPoint()->staticItemType;
        aim(point.GetComponent<Collider>());
        Assert.Equal(new[] { "ConnectionPointTooltip", "FluidTooltip" }, kinds());
        Assert.Equal(FluidPrototypes.instance[fluid].englishName, labels(1)[0]);
        Assert.Equal("FLUID", labels(1)[1]);
        Assert.Equal("Produced by:", labels(1)[2]);
        // More than three labels means at least one producer is listed under "Produced by:".
        Assert.True(labels(1).Length > 3);

        // a closed door needing research and an item: its rows turn as the world grants them, and it
        // drops its tooltips once opened and marked dirty, 20 ticks on
        var door = syncer.tryGet(doorHandle);
        aim(door.transform.Find("Door").GetComponent<Collider>());
        Assert.Equal(new[] { "DoorTooltip", "ItemTooltip" }, kinds());
        var access = Constants.researchDescriptions[ResearchId.MaintenanceAccess].name;
        var spike = InventoryItemPrototypes.instance[InventoryItemPrototypeId.HackSpike].name;
        // The rows turn one at a time: the item row reads MISSING until one HackSpike is held, and
        // access is granted only after MaintenanceAccess is unlocked.
        Assert.Equal(new[] { "ACCESS DENIED", access, "LOCKED", "1x " + spike, "MISSING" }, labels(0));
        world.data.inventory.adjustCount(InventoryItemPrototypeId.HackSpike, 1);
        hudFrames(hud, 1);
        Assert.Equal(new[] { "ACCESS DENIED", access, "LOCKED", "1x " + spike, "OK" }, labels(0));
        world.data.researchData.setUnlocked(ResearchId.MaintenanceAccess, true);
        hudFrames(hud, 1);
        Assert.Equal(new[] { "ACCESS GRANTED", access, "UNLOCKED", "1x " + spike, "OK" }, labels(0));
        Assert.Contains("door-granted", tooltips.Children().First().GetClasses());
        world.get(doorHandle)->data.door.doorOpen = true;
        hud.MarkTooltipDirty();
        // At tick 120 the open door still shows both tooltips, and at 121 they are gone.
        world.data.currentTick = 120;
        hudFrames(hud, 1);
        Assert.Equal(new[] { "DoorTooltip", "ItemTooltip" }, kinds());
        world.data.currentTick = 121;
        hudFrames(hud, 1);
        Assert.Empty(kinds());

        // an upgrade slot of the substrate maker: needs, research pill and state follow the world
        var upgrade = syncer.tryGet(makerHandle).transform.Find("UpgradeAdder").GetComponent<UpgradeTTP>();
        aim(upgrade.GetComponent<Collider>());
        Assert.Equal(new[] { "UpgradeTooltip" }, kinds());
        var slot = tooltips.Q<UpgradeTooltip>();
        Assert.Equal(new[] { "Overclocker workshop", "UPGRADE FOR SUBSTRATE MAKER" }, labels(0).Take(2));
        // The need reads 0/20 with no Obtainium. After adding 20 Obtainium and unlocking
        // MachineModification it reads "Have 20" and the research pill is hidden, yet the slot
        // stays locked until slot 0 is upgraded.
        Assert.Equal("0/20", slot.Q<StatusElement>("upgradeNeed").status);
        Assert.Equal(DisplayStyle.Flex, slot.Q<Label>("upgradeResearchPill").style.display.value);
        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 20);
        world.data.researchData.setUnlocked(ResearchId.MachineModification, true);
        hudFrames(hud, 1);
        Assert.Equal("Have 20", slot.Q<StatusElement>("upgradeNeed").status);
        Assert.Equal(DisplayStyle.None, slot.Q<Label>("upgradeResearchPill").style.display.value);
        Assert.Contains("upgrade-locked", slot.GetClasses());
        world.get(makerHandle)->setUpgraded(0, true);
        hudFrames(hud, 1);
        Assert.Equal("Present", slot.Q<StatusElement>("upgradeNeed").status);
        Assert.Contains("upgrade-unlocked", slot.GetClasses());
        Assert.DoesNotContain("upgrade-locked", slot.GetClasses());

        // a research node: the substrate row and the unlock state follow the world
        var research = syncer.tryGet(researchHandle).GetComponentInChildren<ResearchNodeTTP>();
        // The door checks above unlocked MaintenanceAccess, so it is locked again here to show the
        // node's locked state.
        world.data.researchData.setUnlocked(ResearchId.MaintenanceAccess, false);
        aim(research.GetComponent<Collider>());
        Assert.Equal(new[] { "ResearchTooltip" }, kinds());
        var tech = tooltips.Q<ResearchTooltip>();
        Assert.Equal(new[] { access, "RESEARCH" }, labels(0).Take(2));
        Assert.Equal("Missing", tech.Q<StatusElement>("substrateNeed").status);
        Assert.Contains("research-node-locked", tech.GetClasses());
        // Upgrading slot 0 of the node gives "Present" for the substrate row, and unlocking the
        // research turns the node to unlocked.
        world.get(researchHandle)->setUpgraded(0, true);
        world.data.researchData.setUnlocked(ResearchId.MaintenanceAccess, true);
        hudFrames(hud, 1);
        Assert.Equal("Present", tech.Q<StatusElement>("substrateNeed").status);
        Assert.Contains("research-node-unlocked", tech.GetClasses());
        Assert.DoesNotContain("research-node-locked", tech.GetClasses());

        // the fabricator's current recipe, from either recipe provider
        var recipe = Constants.fabricatorRecipes[world.get(fabricatorHandle)->data.slotCrafter.recipe];
        var made = InventoryItemPrototypes.instance[recipe.outputId].name + " x" + recipe.outputAmount;
        var crafter = (SlotCrafterBehavior)syncer.tryGet(fabricatorHandle);
        var recipeTip = crafter.transform.Find("Recipes/" + world.get(fabricatorHandle)->data.slotCrafter.recipe).GetComponent<CrafterRecipeTTP>();
        aim(recipeTip.GetComponent<Collider>());
        Assert.Equal(new[] { "RecipeTooltip" }, kinds());
        Assert.Equal(new[] { made, "RECIPE" }, labels(0).Take(2));
        Assert.Contains("Craft time:", labels(0));
        // The crafter's Slot0 provider gives the same recipe tooltip as the recipe child.
        var slotTip = crafter.transform.Find("Slot0").GetComponent<SlotCrafterRecipeTooltipProvider>();
        aim(slotTip.GetComponent<Collider>());
        Assert.Equal(new[] { "RecipeTooltip" }, kinds());
        Assert.Equal(new[] { made, "RECIPE" }, labels(0).Take(2));

        // an item on its own, and nothing once it is beyond the tooltips' distance or nothing is aimed at
        var crate = new GameObject("Crate");
        crate.transform.position = new Vector3(60, 0, 10);
        crate.AddComponent<BoxCollider>();
        crate.AddComponent<ItemTooltipProvider>().itemToShow = InventoryItemPrototypeId.HackSpike;
        aim(crate.GetComponent<Collider>());
        Assert.Equal(new[] { "ItemTooltip" }, kinds());
        Assert.Equal(new[] { spike, "ITEM" }, labels(0).Take(2));
        // From 20 units in front the crate is still in line but too far away, so no tooltip is
        // shown.
        player.characterCamera.transform.position = new Vector3(60, 0, -10);
        player.updateRaycast();
        hudFrames(hud, 1);
        Assert.Empty(kinds());
        aim(crate.GetComponent<Collider>());
        // Raised to y = 50 and looking along +z, the ray misses the crate, so no tooltip is shown.
        player.characterCamera.transform.position = new Vector3(0, 50, -50);
        player.updateRaycast();
        hudFrames(hud, 1);
        Assert.Empty(kinds());
    }

    [Fact]
    public void theCutsceneCameraKeysCycleAndStopTheCamerasAndBTogglesPipeVision()
    {
        placeHud();
        var player = PiperMain.p.game.playerObject;
        // The cameras are sorted by name, so cameras[0] and cameras[1] stay the same across runs.
        var cameras = UnityEngine.Object.FindObjectsByType<CutsceneCamera>(FindObjectsSortMode.None).OrderBy(c => c.name).Select(c => c.GetComponent<Camera>()).ToArray();
        // the keys go by each camera's index, not by the scene's order
        cameras[0].GetComponent<CutsceneCamera>().index = 1;
        cameras[1].GetComponent<CutsceneCamera>().index = 0;
        // Init runs again so the switcher reads the swapped indexes.
        UnityEngine.Object.FindObjectOfType<CameraSwitcherPiperspace>().Init();
        var vision = cameras[0].GetComponent<PipeVision>();

        // Holds the key down for one frame and releases it the next, so each call is exactly one
        // press. Only engine frames run here, not hudFrames.
        void press(KeyCode key)
        {
            EngineHost.SetKey(key, true);
            frames(1);
            EngineHost.SetKey(key, false);
            frames(1);
        }

        // The first L turns on cameras[0], which has index 1, and turns off the character camera.
        // The second L moves to cameras[1], which has index 0, and K turns both cutscene cameras
        // off.
        press(KeyCode.L);
        Assert.Equal(new[] { true, false }, cameras.Select(cam => cam.enabled));
        Assert.False(player.characterCamera.enabled);
        press(KeyCode.L);
        Assert.Equal(new[] { false, true }, cameras.Select(cam => cam.enabled));
        press(KeyCode.K);
        Assert.Equal(new[] { false, false }, cameras.Select(cam => cam.enabled));

        // B toggles the PipeVision component on cameras[0].
        press(KeyCode.B);
        Assert.True(vision.enabled);
        press(KeyCode.B);
        Assert.False(vision.enabled);
    }

    // ---- in-world screens, placed in process on a world of their own ----

    static T place<T>() where T : ScreenController
    {
        PiperMain.p.enabled = false;
        PiperMain.p.game.enabled = false;
        var go = new GameObject(typeof(T).Name);
        go.AddComponent<UIDocument>();
        var screen = go.AddComponent<T>();
        frames(1);
        return screen;
    }

    static void frames(int n)
    {
        for (int i = 0; i < n; i++)
            EngineHost.RunFrame();
    }

    static VisualElement root(Component screen) => screen.GetComponent<UIDocument>().rootVisualElement;

    static string[] texts(Component screen) =>
        root(screen).Query<Label>().ToList().Where(l => displayed(l)).Select(l => l.text).ToArray();

    /// <summary>
    /// Walks from the element up to the root. Any ancestor whose inline style display is None hides
    /// it. Only inline styles are read, so a stylesheet that hides an element is not detected.
    /// </summary>
    static bool displayed(VisualElement e)
    {
        for (; e != null; e = e.parent)
            if (e.style.display == DisplayStyle.None)
                return false;
        return true;
    }

    static string label(Component screen, string name) => root(screen).Q<Label>(name).text;

    // "1y 2d 3h 4m 5s" back to seconds
    static double seconds(string formatted)
    {
        double total = 0;
        foreach (Match m in Regex.Matches(formatted, @"(-?[\d.]+)([ydhms])"))
            total += double.Parse(m.Groups[1].Value) * m.Groups[2].Value switch
            {
                "y" => 31536000, "d" => 86400, "h" => 3600, "m" => 60, _ => 1,
            };
        return total;
    }

    // The voyage by hand: from rest at 0.005 g to a 0.5 c cap over 163 ly, cruise, and the same braking; the
    // captive 3405997728 s lie inside the first burn (sinh(rapidity) = a·t/c there).
    const double c = 299792458, a = 0.005 * 9.80665, captive = 3405997728, metres = 163 * 9.4607304725808e15;
    /// <summary>
    /// The cap rapidity is atanh(0.5) ≈ 0.549, so cosh − 1 ≈ 0.155 and c²/a ≈ 1.83e18 m. Each burn
    /// therefore covers about 2.84e17 m, roughly 30 ly, which leaves about 103 ly to cruise.
    /// </summary>
    static readonly double capRapidity = Math.Atanh(0.5);
    static readonly double burnDistance = c * c / a * (Math.Cosh(capRapidity) - 1);
    static readonly double cruiseDistance = metres - 2 * burnDistance;
    /// <summary>
    /// The trip in outside time is two burns of c/a·sinh each, about 3.53e9 s apiece, plus the
    /// cruise distance at 0.5 c.
    /// </summary>
    static readonly double wholeTrip = 2 * c / a * Math.Sinh(capRapidity) + cruiseDistance / (0.5 * c);
    /// <summary>
    /// The ship's own time uses c/a times the rapidity for each burn, and the cruise time scaled by
    /// √(1 − 0.25) = √0.75.
    /// </summary>
    static readonly double wholeShipTime = 2 * c / a * capRapidity + cruiseDistance / (0.5 * c) * Math.Sqrt(0.75);
    /// <summary>
    /// With sinh(rapidity) = a·t/c, the ship's time after the captive seconds is
    /// c/a·asinh(a·captive/c).
    /// </summary>
    static readonly double captiveShipTime = c / a * Math.Asinh(a * captive / c);

    [Fact]
    public void theJourneyAndLifeSupportScreensCountDownToTheHandComputedArrival()
    {
        var world = GameWorld.fresh();
        // Tick 6000 appears as 100 s taken off the expected times, so these checks assume 60 ticks
        // per second. The ±3600 s range allows for rounding in the displayed times.
        world.data.currentTick = 6000;
        foreach (var screen in new ScreenController[] { place<JourneyScreen>(), place<LifeSupportScreen>() })
        {
            frames(1);

            Assert.InRange(seconds(label(screen, "arrivalTime")), wholeTrip - captive - 100 - 3600, wholeTrip - captive - 100 + 3600);
            Assert.InRange(seconds(label(screen, "shipTime")), wholeShipTime - captiveShipTime - 100 - 3600, wholeShipTime - captiveShipTime - 100 + 3600);
            // The "prior" bar is the captive share of the whole trip as a percentage, and the four
            // phase bars add up to 100 to within two decimals.
            Assert.Equal(captive / wholeTrip * 100, root(screen).Q("prior").style.width.value.value, 2);
            var phases = new[] { "prior", "accel", "cruise", "decel" }.Sum(p => root(screen).Q(p).style.width.value.value);
            Assert.Equal(100, phases, 2);
            UnityEngine.Object.DestroyImmediate(screen.gameObject);
        }
    }

    [Fact]
    public void theDistanceFlownGrowsWhileBrakingAndIsTheWholeTripAtArrival()
    {
        double cap = 0.5 * c;
        // The arguments are distance, starting speed, acceleration and speed cap, starting here
        // from rest.
        var plan = RelativisticVoyage.Calculate(metres, 0, a, cap);
        double brakingStarts = plan.AccelDuration + plan.CruiseDuration;

        double before = RelativisticVoyage.GetDistanceAtTime(metres, 0, a, cap, brakingStarts);
        double during = RelativisticVoyage.GetDistanceAtTime(metres, 0, a, cap, brakingStarts + plan.DecelDuration / 2);
        double atArrival = RelativisticVoyage.GetDistanceAtTime(metres, 0, a, cap, plan.TimeUntilArrival);

        Assert.Equal(wholeTrip, plan.TimeUntilArrival, 1e-6 * wholeTrip);
        // The distance keeps growing during the braking phase and reaches the whole 163 ly exactly
        // at arrival.
        Assert.True(before < during && during < atArrival);
        Assert.Equal(metres, atArrival, 1e-9 * metres);

        // too close to speed up: the ship only brakes, and still covers the distance it needs to stop
        var braking = RelativisticVoyage.Calculate(burnDistance / 2, cap, a, 0.9 * c);
        Assert.True(braking.ImmediateBraking);
        Assert.Equal(burnDistance, RelativisticVoyage.GetDistanceAtTime(burnDistance / 2, cap, a, 0.9 * c, braking.TimeUntilArrival), 1e-9 * burnDistance);
    }

    [Fact]
    public void aShipFasterThanTheCapBrakesToItBeforeItCruises()
    {
        double cap = 0.5 * c, start = 0.8 * c;
        var plan = RelativisticVoyage.Calculate(metres, start, a, cap);
        // At 0.8 c the value of γ·v/c is 0.8/0.6 ≈ 1.333, and at the cap it is ≈ 0.577. Braking
        // therefore takes c/a·0.756 s, which the plan reports as AccelDuration.
        double braking = c / a * (Math.Sinh(Math.Atanh(0.8)) - Math.Sinh(capRapidity));

        Assert.Equal(braking, plan.AccelDuration, 1e-6 * braking);
        Assert.Equal(0.5, RelativisticVoyage.GetSpeedAtTime(metres, start, a, cap, plan.AccelDuration).SpeedFraction, 6);
        Assert.Equal(metres, RelativisticVoyage.GetDistanceAtTime(metres, start, a, cap, plan.TimeUntilArrival), 1e-9 * metres);
    }

    [Fact]
    public void theEngineCryogenicsSubstrateCrewAndWelcomeScreensShowTheWorld()
    {
        var world = GameWorld.fresh();
        world.data.currentTick = 600;
        // Tick 600 is 10 s. The expected cruise ETA is the first burn's c/a·sinh, minus the
        // captive seconds, minus those 10 s.
        world.data.humansWasted = 1000;

        var engine = place<EngineScreen>();
        // 0.005 × 9.80665 = 0.04903 m/s², displayed with four decimals.
        Assert.Equal("0.0490 m/s/s", label(engine, "accelRate"));
        Assert.InRange(seconds(label(engine, "cruiseETA")), c / a * Math.Sinh(capRapidity) - captive - 10 - 3600, c / a * Math.Sinh(capRapidity) - captive - 10 + 3600);

        var cryo = place<CryogenicsScreen>();
        // Skip(2) passes the first two labels. With 1000 humans wasted, 4,999,999,000 are in
        // storage, and raising the wasted count by 1000 lowers the stored count by the same
        // amount.
        Assert.Equal(new[] { "4,999,999,000", "Humans in storage", "0", "Humans active" }, texts(cryo).Skip(2).Take(4));
        world.data.humansWasted = 2000;
        frames(1);
        Assert.Equal("4,999,998,000", texts(cryo)[2]);

        world.data.goalData.researchPointsProduced = 250;
        var substrate = place<SubstrateMakerScreen>();
        // 250 points read 25%, so 1000 points fill the bar and bring up the collection message.
        Assert.Equal("25%", label(substrate, "percent"));
        Assert.DoesNotContain("SUBSTRATE READY FOR COLLECTION", texts(substrate));
        world.data.goalData.researchPointsProduced = 1000;
        frames(1);
        Assert.Contains("SUBSTRATE READY FOR COLLECTION", texts(substrate));

        var crew = place<CrewScreen>();
        Assert.Equal(19, texts(crew).Count(t => t == "[stored]"));

        var welcome = place<WelcomeScreen>();
        Assert.Contains("1 / 6", texts(welcome));
        Assert.Equal("Change View", welcome.LeftClickVerb);
        // A left click moves the welcome pages from 1 / 6 to 2 / 6.
        welcome.BasicInteraction(null, SCInputButton.Left);
        frames(1);
        Assert.Contains("2 / 6", texts(welcome));

        foreach (var screen in new Component[] { engine, cryo, substrate, crew, welcome })
            UnityEngine.Object.DestroyImmediate(screen.gameObject);
    }

    [Fact]
    public void decontaminationFailsAfterItsRunUnlessTheWorldOverridesIt()
    {
        var world = GameWorld.fresh();
        var screen = place<DecontamScreen>();
        Assert.Contains("Begin Decontamination", texts(screen));
        Assert.Equal("Begin", screen.LeftClickVerb);

        screen.BasicInteraction(null, SCInputButton.Left);
        // After 150 frames the run shows 50%, which makes the whole run 300 frames, and left click
        // is disabled meanwhile. After 151 more frames the result reads FAILED.
        frames(150);
        Assert.Contains("Decontaminating...", texts(screen));
        Assert.Equal("50%", label(screen, "decontam-percent-label"));
        Assert.False(screen.LeftClickEnabled);
        frames(151);
        Assert.Contains("DECONTAMINATION\nFAILED", texts(screen));
        Assert.Equal("Dismiss", screen.LeftClickVerb);

        screen.BasicInteraction(null, SCInputButton.Left);
        frames(1);
        Assert.Contains("Begin Decontamination", texts(screen));

        // With the override set, the next frame shows only the success text and left click stays
        // disabled.
        world.data.goalData.decontaminationOverridden = true;
        frames(1);
        Assert.Equal(new[] { "DECONTAMINATION\nSUCCESS" }, texts(screen).Where(t => t.StartsWith("DECONTAMINATION")));
        Assert.False(screen.LeftClickEnabled);
        UnityEngine.Object.DestroyImmediate(screen.gameObject);
    }
}
