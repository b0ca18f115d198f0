/*
 * Tests player interaction in three ways. Some tests script a separate Player process through a
 * new game and read the text its `show` command prints. Others drive a FirstPersonController and
 * physics directly, one EngineHost frame at a time. The rest start a whole game in process with
 * game() and feed it keys, mouse deltas and queued input actions. The helpers shows and prompts
 * split the output on "> show\n" and skip the text before the first show, so entry i is the
 * (i+1)-th show. In-process games point HOME at a fresh directory, and Dispose puts it back and
 * ends the game.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit creates one instance per test and calls Dispose after it, so oldHome is read before any
/// game() in that test changes HOME.
/// </summary>
public class InteractionTests : System.IDisposable
{
    // ---- through the Player, in a new game ----

    static string newGame(string commands) =>
        PlayerProcess.run(PlayerProcess.newHome(), "click New Game\nwait 5\n" + commands + "quit\n").output;

    // each `show` in order: the compass letters displayed, the mode label, the selected toolbar icon
    static List<(string compass, string mode, string selected)> shows(string output) =>
        output.Split("> show\n").Skip(1).Select(s => (
            string.Concat(Regex.Matches(s, @"\.compass-dir ""(\w)""").Select(m => m.Groups[1].Value)),
            Regex.Match(s, @"#mode-label \.hudtext ""([^""]*)""").Groups[1].Value,
            Regex.Match(s, @"#icon-([\w-]+) \.square-icon \.selected").Groups[1].Value)).ToList();

    [Fact]
    public void theMouseTurnsTheViewAndTheCompassFollows()
    {
        // Every script string ends in a newline because newGame appends "quit\n" straight after
        // it. The two looks add up: 20 then 70 make 90, which the sensitivity doubles to the 180°
        // of the third show.
        var output = newGame("show\nlook 20 0\nwait 1\nshow\nlook 70 0\nwait 1\nshow\n");

        // sensitivity 2: 40° shows fore and starboard, 180° aft
        Assert.Equal(new[] { "F", "FS", "A" }, shows(output).Select(s => s.compass));
    }

    [Fact]
    public void numberKeysAndVSelectModesAndLockedModesStayHidden()
    {
        // Six shows give s indexes 0 to 5: the start, then after Alpha2, Alpha7, Alpha0, the first
        // V and the second V.
        var output = newGame("show\nkey Alpha2\nwait 1\nshow\nkey Alpha7\nwait 1\nshow\nkey Alpha0\nwait 1\nshow\nkey V\nwait 2\nshow\nkey V\nwait 2\nshow\n");
        var s = shows(output);

        // Split index 1 is the text of the first show, taken before any key, so these checks see
        // the toolbar of a fresh game.
        var toolbar = output.Split("> show\n")[1];
        foreach (var shown in new[] { "super-mode", "finger-mode", "pipe-mode", "move-mode" })
            Assert.Contains("#icon-" + shown, toolbar);
        foreach (var locked in new[] { "light-mode", "disintegrator-mode", "platform-mode", "placer-mode", "pipevision-mode" })
            Assert.DoesNotContain("#icon-" + locked, toolbar);
        // The regex needs the "10" label on the line right after the move icon, matching Alpha0 as
        // the tenth mode.
        Assert.Matches(@"#icon-move-mode \.square-icon\n\s+Label ""10""", toolbar);

        // Comparing tuples makes a failure report the mode label and the selected icon together.
        Assert.Equal(("Super interaction mode", "super-mode"), (s[0].mode, s[0].selected));
        Assert.Equal(("Interaction mode", "finger-mode"), (s[1].mode, s[1].selected));
        // Alpha7 is the light placer, locked until its research
        Assert.Equal(("Interaction mode", "finger-mode"), (s[2].mode, s[2].selected));
        // Alpha0 is the tenth mode; hidden modes before it do not shift the highlight
        Assert.Equal(("Move Machine mode", "move-mode"), (s[3].mode, s[3].selected));
        // Only the label is compared here; pipevision-mode is among the icons the first show
        // lacks.
        Assert.Equal("Pipe-Vision mode", s[4].mode);
        // The second V leads to super mode, not back to the move mode that was active before the
        // first V.
        Assert.Equal(("Super interaction mode", "super-mode"), (s[5].mode, s[5].selected));
        // Any exception text printed by the Player fails the test, even when every display check
        // passed.
        Assert.DoesNotContain("Exception", output);
    }

    // ---- on the scene's floor, with props placed through the debug menu (F1) ----

    // each `show` in order: the Obtainium count and the left click prompt with its error
    static List<(string obtainium, string left)> prompts(string output) =>
        output.Split("> show\n").Skip(1).Select(s => (
            Regex.Match(s, @"#Obtainium-item(?:.*\n)*?\s+Label #count ""(\d+)""").Groups[1].Value,
            Regex.Match(s, @"#prompt-left-click\n(?:\s+(?:VisualElement|Label #hold) .*\n)*\s+Label #action \.prompttext ""([^""]*)""(?:\n\s+Label #error [^""\n]*""([^""]*)"")?") is var m && m.Success
                ? (m.Groups[2].Value == "" ? m.Groups[1].Value : m.Groups[1].Value + ": " + m.Groups[2].Value) : "")).ToList();

    [Fact]
    public void thePlacerPutsAPropOnTheFloorAndIsBlockedByIt()
    {
        // F1 opens the debug menu and F1 again closes it. Looking 15 down aims at the floor, and
        // the shows come before and after the Mouse0 click.
        var output = newGame("key F1\nwait 2\nclick Place Spark\nkey F1\nwait 2\nlook 0 -15\nwait 2\nshow\nkey Mouse0\nwait 3\nshow\n");

        // prompts yields the action alone when no #error label follows it, and "action: error"
        // when one does. So after the click, the same Place prompt carries the block error.
        Assert.Equal(new[] { "Place", "Place: Placement blocked" }, prompts(output).Select(p => p.left));
        // Split index 2 is the second show, after the spark exists.
        Assert.Contains("Gives 10x Obtainium when removed", output.Split("> show\n")[2]);
        Assert.DoesNotContain("Exception", output);
    }

    [Fact]
    public void theSuperToolHandsAPartToTheFingerWhichTakesItAfterTheHold()
    {
        // Each show follows a separate hold of Mouse0: the first for 10, the second for 20.
        var output = newGame("key F1\nwait 2\nclick Give Items\nclick Place Spark\nkey F1\nwait 2\nlook 0 -15\nwait 2\nkey Mouse0\nwait 3\nkey Mouse1\nwait 2\n"
            + "show\nhold Mouse0 10\nwait 2\nshow\nhold Mouse0 20\nwait 3\nshow\n");
        var p = prompts(output);

        // The first show is taken before any hold, with the spark under the view.
        Assert.Equal(("9001", "Remove"), p[0]);
        Assert.Contains("#mode-label .hudtext \"Super interaction mode\"", output.Split("> show\n")[1]);
        // a hold shorter than the part's 0.25 s takes nothing; a longer one takes the cover and its Obtainium
        Assert.Equal("9001", p[1].obtainium);
        // The difference 9011 − 9001 = 10 is the Obtainium the spark's tooltip promised in the
        // test above.
        Assert.Equal("9011", p[2].obtainium);
    }

    [Fact]
    public void pipesRunFromAPointToTheFloorAndOnPayingPerSegmentAndComeApartWithTheRightButton()
    {
        // The script has six shows. They fall after aiming at a point, after aiming back down
        // without Obtainium, after Give Items, after the first pipe and a look, after the second
        // pipe and Mouse1, and after another Mouse1.
        var output = newGame("key F1\nwait 2\nclick Place Aether\nkey F1\nwait 2\nlook 0 -15\nwait 2\nkey Mouse0\nwait 3\nkey Mouse1\nwait 2\nkey Alpha3\nwait 2\n"
            + "look 10.1 2.3\nwait 1\nshow\nkey Mouse0\nwait 2\nlook -20 -2.3\nwait 1\nshow\nkey F1\nwait 2\nclick Give Items\nkey F1\nwait 2\nshow\nkey Mouse0\nwait 3\n"
            + "look 0 -5\nwait 1\nshow\nkey Mouse0\nwait 3\nkey Mouse1\nwait 2\nshow\nkey Mouse1\nwait 3\nshow\n");
        var p = prompts(output);

        // An empty Obtainium value means that show had no Obtainium count in the inventory, before
        // Give Items.
        Assert.Equal(("", "Start pipe"), p[0]);
        // With no Obtainium the pipe still shows its prompt, and the error carries the full cost
        // of 2.
        Assert.Equal(("", "Place pipe: Need 2 more Obtainium"), p[1]);
        Assert.Equal(("9001", "Place pipe"), p[2]);
        // the free end paid 2; building goes on from it, around the bend in two segments
        Assert.Equal(("8999", "Place pipe (2 segments)"), p[3]);
        // Two segments cost 2 together, taking 8999 to 8997. The empty left prompt means no
        // left-click prompt matched in the fifth show.
        Assert.Equal(("8997", ""), p[4]);
        // Split index 5 is the fifth show, the same moment as p[4]. Its left prompt is gone, but
        // Disconnect pipe is still offered in text that prompts does not read.
        Assert.Contains("Label #action .prompttext \"Disconnect pipe\"", output.Split("> show\n")[5]);
        // the disconnected end sphere is gone with its segment
        Assert.DoesNotContain("Disconnect pipe", output.Split("> show\n")[6]);
        Assert.DoesNotContain("Exception", output);
    }

    // ---- the controller, in process ----

    static FirstPersonController player(Vector3 at)
    {
        // Builds a bare body at the given point with a child camera, with no scene or prefab.
        var body = new GameObject("TestPlayer");
        body.transform.position = at;
        var camera = new GameObject("TestCamera");
        // worldPositionStays false keeps the camera at the body's local origin, so it starts
        // exactly at the body's position.
        camera.transform.SetParent(body.transform, false);
        var controller = body.AddComponent<FirstPersonController>();
        // The controller is wired to its camera by hand before any frame runs.
        controller.characterCamera = camera.AddComponent<Camera>();
        return controller;
    }

    /// <summary>
    /// Keeps a key down for the given number of frames, then releases it and runs one more frame.
    /// hold(W, 60) therefore runs 61 frames, and the release is handled before any assert.
    /// </summary>
    static void hold(KeyCode key, int frames)
    {
        EngineHost.SetKey(key, true);
        for (int i = 0; i < frames; i++)
            EngineHost.RunFrame();
        EngineHost.SetKey(key, false);
        EngineHost.RunFrame();
    }

    [Fact]
    public void keysWalkAlongTheBodyNoclipFliesAlongTheViewAndMenusStopBoth()
    {
        var controller = player(new Vector3(0, 500, 0));
        controller.moveSpeed = 6f;
        EngineHost.RunFrame();

        EngineHost.mouseDelta = new Vector2(45, 15); // yaw right 90°, pitch up 30°
        EngineHost.RunFrame();
        hold(KeyCode.W, 60);
        // Walking follows the body's yaw and ignores the 30° pitch. The 6 units assume 60 frames
        // make one second at moveSpeed 6, and a yaw of 90° turns forward onto +x.
        Assert.Equal(new Vector3(6, 500, 0), controller.transform.position, new Vec3Comparer());

        controller.noclip = true;
        hold(KeyCode.W, 60);
        // Noclip follows the view, pitched up 30°. It adds 6·cos30° ≈ 5.196 to x and 6·sin30° = 3
        // to y, giving about (11.196, 503, 0).
        Assert.Equal(new Vector3(6 + 6 * (float)System.Math.Cos(System.Math.PI / 6), 503, 0), controller.transform.position, new Vec3Comparer());

        // With the menu open, a further 45 of mouse x would turn the body another 90°. The asserts
        // below show neither the turn nor the 30 frames of S take effect.
        controller.SetMenuState(true);
        var before = controller.transform.position;
        EngineHost.mouseDelta = new Vector2(45, 0);
        EngineHost.RunFrame();
        hold(KeyCode.S, 30);
        Assert.Equal(before, controller.transform.position);
        // The third argument is the number of decimal places compared.
        Assert.Equal(90f, controller.transform.eulerAngles.y, 3);
        // Object.Destroy takes effect at the end of a frame, so the RunFrame clears the body
        // before the next test.
        Object.Destroy(controller.gameObject);
        EngineHost.RunFrame();
    }

    [Fact]
    public void theViewRayListsEveryColliderWithinItsReach()
    {
        // Boxes at z 4, 12, 20 and 40 stand in front of the camera. Only the first three are
        // expected, so the reach lies between 20 and 40.
        var controller = player(new Vector3(2000, 0, 0));
        var boxes = new[] { 20f, 4f, 40f, 12f }.Select(z =>
        {
            var box = new GameObject("Box" + z);
            box.transform.position = new Vector3(2000, 0, z);
            box.AddComponent<BoxCollider>();
            return box;
        }).ToArray();

        controller.updateRaycast();

        // Only the first raycastHitsCount entries of raycastHits are valid. Order() sorts the
        // names as strings, which puts "Box4" last, so the hit order does not matter.
        Assert.Equal(new[] { "Box12", "Box20", "Box4" }, controller.raycastHits.Take(controller.raycastHitsCount).Select(h => h.collider.name).Order());
        foreach (var box in boxes)
            Object.Destroy(box);
        Object.Destroy(controller.gameObject);
        EngineHost.RunFrame();
    }

    [Fact]
    public void everyConnectionPointOfAPropCanBeAimedAt()
    {
        // Resources.Load reads prefabs from the Resources folder beside the test binaries.
        EngineHost.resourcesPath = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources");
        foreach (var id in System.Enum.GetValues<PropPrototypeId>())
        {
            var prefab = Resources.Load<GameObject>("PropPrefabs/" + id);
            // Passing true includes inactive children, so points on disabled parts are checked
            // too.
            foreach (var point in prefab.GetComponentsInChildren<ConnectionPointBody>(true))
            {
                var aim = point.GetComponent<ConnectionInteractionCollider>();
                // The message names the prop and the point, so a failure shows which prefab broke
                // the rule.
                Assert.True(aim != null && aim.body == point && point.GetComponent<SphereCollider>() != null, id + " " + point.name);
            }
            if (id == PropPrototypeId.IntermediatePipeSphere)
                Assert.NotNull(prefab.GetComponent<SphereCollider>());
        }
    }

    // ---- the pipe auto-route, in process, against walls on the wall layer ----

    class Vec3Comparer : IEqualityComparer<Vector3>
    {
        /// <summary>
        /// Vectors within a millimetre count as equal.
        /// </summary>
        public bool Equals(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-3f;
        /// <summary>
        /// A constant hash puts every vector in one bucket, so Equals alone decides. Near-equal
        /// vectors with different hashes would otherwise never be compared.
        /// </summary>
        public int GetHashCode(Vector3 v) => 0;
    }

    static GameObject box(Vector3 centre, Vector3 size, int layer)
    {
        var go = new GameObject("Wall");
        go.layer = layer;
        go.transform.position = centre;
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    // the scene's pipe mode, from a new game
    static unsafe (bool found, List<Vector3> waypoints, string failReason) route(Vector3 start, Vector3 end, Vector3 endNormal)
    {
        // TryFindAltPath is private, so it is found and invoked by reflection. It needs the
        // PipeInteraction of a running game, so call game() first.
        var method = typeof(PipeInteraction).GetMethod("TryFindAltPath", BindingFlags.NonPublic | BindingFlags.Instance);
        object result = method.Invoke(Object.FindObjectOfType<PipeInteraction>(), new object[] { start, end, endNormal, 0.5f, 1f, null, 0.25f, null, null, null });
        // The result's type is read by reflection too, and its found, waypoints and failReason
        // fields are fetched by name.
        var type = result.GetType();
        return ((bool)type.GetField("found").GetValue(result), (List<Vector3>)type.GetField("waypoints").GetValue(result),
            (string)type.GetField("failReason").GetValue(result));
    }

    [Fact]
    public void theAutoRouteBendsWhereTwoWallsMeet()
    {
        // Each auto-route test builds its walls at its own x offset: 1000, 1100 and 1200.
        game();
        var o = new Vector3(1000, 0, 0);
        // The floor's top is at y 0, since its centre is −0.5 and its height 1. The side wall
        // spans x 5 to 6, so its face is at x 5.
        var walls = new[] { box(o + new Vector3(0, -0.5f, 0), new Vector3(20, 1, 20), 6), box(o + new Vector3(5.5f, 5, 0), new Vector3(1, 10, 20), 15) };

        // The route starts 0.5 above the floor. It ends half a unit off the wall's face, with a
        // normal pointing out of the wall.
        var r = route(o + new Vector3(0, 0.5f, 0), o + new Vector3(4.5f, 2, 0), Vector3.left);

        Assert.True(r.found, r.failReason);
        // The path runs along the floor at height 0.5 to x 4.5, then straight up the wall to y 2,
        // with a single bend at (4.5, 0.5).
        Assert.Equal(new[] { o + new Vector3(0, 0.5f, 0), o + new Vector3(4.5f, 0.5f, 0), o + new Vector3(4.5f, 2, 0) }, r.waypoints, new Vec3Comparer());
        foreach (var wall in walls)
            Object.Destroy(wall);
        EngineHost.RunFrame();
    }

    [Fact]
    public void theAutoRouteGoesAroundWhatBlocksItsWallAndNeedsAWall()
    {
        game();
        var o = new Vector3(1100, 0, 0);
        var floor = box(o + new Vector3(0, -0.5f, 0), new Vector3(20, 1, 20), 6);
        // The crate fills x 2.5 to 3.5, y 0 to 1 and z −0.5 to 0.5. That is squarely on the
        // straight line at height 0.5 from x 0 to 6.
        var crate = box(o + new Vector3(3, 0.5f, 0), new Vector3(1, 1, 1), 0);

        var r = route(o + new Vector3(0, 0.5f, 0), o + new Vector3(6, 0.5f, 0), Vector3.up);

        Assert.True(r.found, r.failReason);
        Assert.Equal(3, r.waypoints.Count);
        var bend = r.waypoints[1] - o;
        // A bend off the crate's sides needs |z| above 0.5, and one above it needs y above 1.
        Assert.True(Mathf.Abs(bend.z) > 0.5f || bend.y > 1f, "the bend passes beside or over the crate: " + bend);
        for (int i = 0; i < 2; i++)
        {
            var d = r.waypoints[i + 1] - r.waypoints[i];
            // A sphere of radius 0.125 is swept along each of the two legs, and neither may touch
            // the crate.
            Assert.DoesNotContain(Physics.SphereCastAll(r.waypoints[i], 0.125f, d.normalized, d.magnitude), h => h.collider.gameObject == crate);
        }

        // At y 50, with no box anywhere near, the route has nothing to follow.
        var nowhere = route(new Vector3(1200, 50, 0), new Vector3(1203, 50, 0), Vector3.up);
        Assert.False(nowhere.found);
        Assert.Equal("No wall to route along", nowhere.failReason);
        Object.Destroy(floor);
        Object.Destroy(crate);
        EngineHost.RunFrame();
    }

    // ---- the whole game in process (SceneBuilder's scene, New Game), where a test sets what a new game can't reach ----

    readonly string oldHome = System.Environment.GetEnvironmentVariable("HOME");

    public void Dispose() => leaveGame(oldHome);

    // after a test: the scene of a game() goes, and HOME is back
    internal static void leaveGame(string home)
    {
        // HOME is restored first, so it comes back even if endGame throws.
        System.Environment.SetEnvironmentVariable("HOME", home);
        // Tests that never built a scene leave sceneBuilder null and skip endGame.
        if (EngineHost.sceneBuilder != null)
            GameWorld.endGame();
    }

    internal static World game()
    {
        // Each in-process game gets a fresh HOME from PlayerProcess.newHome.
        System.Environment.SetEnvironmentVariable("HOME", PlayerProcess.newHome());
        return GameWorld.newGame();
    }

    /// <summary>
    /// Presses and releases a key, then runs two frames through GameWorld so the release and its
    /// results are handled before asserts.
    /// </summary>
    static void press(KeyCode key)
    {
        EngineHost.SetKey(key, true);
        EngineHost.RunFrame();
        EngineHost.SetKey(key, false);
        GameWorld.frames(2);
    }

    // turns the player's view to look at a point
    static void aim(Vector3 at)
    {
        // Turns the view by the yaw and pitch between the camera's current angles and the
        // direction to the target. DeltaAngle keeps each in −180..180, and halving gives mouse
        // units at a sensitivity of 2. Example: facing yaw 0, a target straight to the right has
        // look.y 90, so mouse x is 45.
        var camera = PiperMain.p.game.playerObject.characterCamera.transform;
        var d = at - camera.position;
        var look = Quaternion.LookRotation(at - camera.position).eulerAngles;
        // The pitch arguments are swapped because eulerAngles.x grows when looking down, while a
        // positive mouse y looks up.
        EngineHost.mouseDelta = new Vector2(Mathf.DeltaAngle(camera.eulerAngles.y, look.y) * 0.5f, Mathf.DeltaAngle(look.x, camera.eulerAngles.x) * 0.5f);
        GameWorld.frames(2);
    }

    /// <summary>
    /// Finds every PropBehaviour in the scene with that prototype id, in no order.
    /// </summary>
    static PropBehaviour[] props(PropPrototypeId id) =>
        Object.FindObjectsByType<PropBehaviour>(FindObjectsSortMode.None).Where(p => p.PropPrototypeId == id).ToArray();

    static int count(World world, PropPrototypeId id) => props(id).Length;

    /// <summary>
    /// Queues a placement through the input action manager and runs three frames. Assert.Single
    /// fails unless exactly one new prop of that id appeared.
    /// </summary>
    static PropBehaviour place(PropPrototypeId id, Vector3 at, float yaw = 0)
    {
        var before = props(id);
        PiperMain.p.game.inputActionManager.add(new PlacePropData { propPrototypeId = id, position = (Vec3f)at, eulerRotation = (Vec3f)new Vector3(0, yaw, 0) });
        GameWorld.frames(3);
        return Assert.Single(props(id).Except(before));
    }

    // research is rebuilt each tick from the research nodes: a node far off, switched on by the debug cheat, unlocks it
    static unsafe void unlock(World world, ResearchId id)
    {
        var node = place(PropPrototypeId.ResearchNode, new Vector3(-40, 0, -40));
        // Writes the research id through a raw pointer into the placed node's data.
        world.get(node.propHandle)->data.researchNode.researchId = id;
        world.data.goalData.debugTechCheat = true;
        GameWorld.frames(2);
    }

    [Fact]
    public void lampsArePlacedForALightUnitAndComeOffWithTheRightButton()
    {
        var world = game();
        // The light placer needs this unlock, or Alpha7 selects nothing.
        unlock(world, ResearchId.LightMakerUnlock);
        world.data.inventory.adjustCount(InventoryItemPrototypeId.LightUnit, 1);
        press(KeyCode.Alpha7);
        aim(new Vector3(0, 0, 3));
        press(KeyCode.Mouse0);
        Assert.Equal(1, count(world, PropPrototypeId.PlaceableLamp));
        Assert.Equal(0, world.data.inventory.getCount(InventoryItemPrototypeId.LightUnit));
        // With the only LightUnit spent, a second click places no lamp.
        press(KeyCode.Mouse0);
        Assert.Equal(1, count(world, PropPrototypeId.PlaceableLamp));

        press(KeyCode.Mouse1);
        Assert.Equal(0, count(world, PropPrototypeId.PlaceableLamp));
    }

    /// <summary>
    /// The "&gt; show\n" prefix makes the UI dump the one entry that prompts keeps after its
    /// Skip(1).
    /// </summary>
    static string leftPrompt() => prompts("> show\n" + UnityEngine.UIElements.UIDevice.Show())[0].left;

    [Fact]
    public void theDisintegratorRecyclesWhatItIsAimedAt()
    {
        var world = game();
        unlock(world, ResearchId.DisintegrationToolUnlock);
        place(PropPrototypeId.PlaceableLamp, new Vector3(0, 0, 3));
        press(KeyCode.Alpha8);
        // Aiming 0.2 above the floor hits the lamp rather than the ground.
        aim(new Vector3(0, 0.2f, 3));
        Assert.Equal("Recycle", leftPrompt());

        press(KeyCode.Mouse0);
        Assert.Equal(0, count(world, PropPrototypeId.PlaceableLamp));
        Assert.Equal("", leftPrompt());
    }

    [Fact]
    public void theDistancePlacerKeepsOverclockersNearASubstrateMakerApartAndRefusesWhatCantBePaid()
    {
        var world = game();
        var placer = Object.FindObjectOfType<DistanceBasedOPI>();
        // The placer's prop is set directly, and SkipToMode switches to it without a number key.
        placer.currentlyPlacing = PropPrototypeId.EndGoalSink;
        Object.FindObjectOfType<InteractionModeSelector>().SkipToMode(placer);
        aim(new Vector3(0, 0, 4));
        // With no Obtainium and no Substrate Maker, the cost is reported rather than the distance.
        Assert.Equal("Place: Can't afford", leftPrompt());
        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 50);
        GameWorld.frames(2);
        Assert.Equal("Place: Too far from Substrate Maker", leftPrompt());

        // The maker at z 20 is 16 units from the aimed point at z 4, close enough to place.
        place(PropPrototypeId.SubstrateMaker, new Vector3(0, 0, 20));
        Assert.Equal("Place", leftPrompt());
        // 49 fails and 50 places, leaving 0, so the sink costs exactly 50 Obtainium.
        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, -1);
        GameWorld.frames(2);
        Assert.Equal("Place: Can't afford", leftPrompt());
        press(KeyCode.Mouse0);
        Assert.Equal(0, count(world, PropPrototypeId.EndGoalSink));
        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 1);
        GameWorld.frames(2);
        Assert.Equal("Place", leftPrompt());
        press(KeyCode.Mouse0);
        Assert.Equal(1, count(world, PropPrototypeId.EndGoalSink));
        Assert.Equal(0, world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium));

        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 50);
        // The point (2, 0, 5) is √5 ≈ 2.24 from the sink placed at (0, 0, 4).
        aim(new Vector3(2, 0, 5));
        Assert.Equal("Place: Too close to Overclocker", leftPrompt());
    }

    /// <summary>
    /// Single throws unless exactly one platform lies within 0.2 of the point. The returned pointer
    /// comes from that prop's handle.
    /// </summary>
    static unsafe Prop* platformAt(World world, Vector3 at) =>
        props(PropPrototypeId.Platform).Single(p => Vector3.Distance(p.transform.position, at) < 0.2f).propHandle.p;

    [Fact]
    public unsafe void platformSegmentsLinkTheirEndsAreExtendedFromTheLastAndDeletedByAimingAtOne()
    {
        var world = game();
        // Platform mode (Alpha9) needs this unlock.
        unlock(world, ResearchId.FixFoamHarvestingUnlock);
        press(KeyCode.Alpha9);
        aim(new Vector3(0, 0, 3));
        press(KeyCode.Mouse0);
        aim(new Vector3(3, 0, 3));
        press(KeyCode.Mouse0);
        // Each Mouse0 places a segment at the aimed point.
        press(KeyCode.Mouse1);
        Prop* first = platformAt(world, new Vector3(0, 0, 3)), second = platformAt(world, new Vector3(3, 0, 3));
        Assert.Equal(second->getHandleToSelf(), first->data.platform.next);
        Assert.Equal(first->getHandleToSelf(), second->data.platform.previous);
        // Strips ordered by x: the first segment's strip is hidden. The second's strip is shown
        // and faces −x, toward the first segment.
        var strips = props(PropPrototypeId.Platform).Cast<PlatformBehaviour>().OrderBy(p => p.transform.position.x).Select(p => p.strip).ToArray();
        Assert.Equal(new[] { false, true }, strips.Select(strip => strip.activeSelf));
        Assert.Equal(Vector3.left, strips[1].transform.forward, new Vec3Comparer());

        // Aiming at the top of the last segment offers to extend the chain from it.
        aim(new Vector3(3, 0.2f, 3));
        Assert.Equal("LMB: extend platform", leftPrompt());
        press(KeyCode.Mouse0);
        aim(new Vector3(3, 0, 6));
        Assert.Equal("LMB: place platform", leftPrompt());
        press(KeyCode.Mouse0);
        press(KeyCode.Mouse1);
        Prop* third = platformAt(world, new Vector3(3, 0, 6));
        // The new segment links back to the second one, not to the first.
        Assert.Equal(platformAt(world, new Vector3(3, 0, 3))->getHandleToSelf(), third->data.platform.previous);

        aim(new Vector3(3, 0.2f, 6));
        // Aiming at the third segment and pressing Mouse1 deletes only that segment.
        press(KeyCode.Mouse1);
        Assert.Equal(2, count(world, PropPrototypeId.Platform));
        // its edge is within reach but the platform itself is not
        place(PropPrototypeId.Platform, new Vector3(0, 0.1f, 15.5f));
        aim(new Vector3(0, 0.15f, 14.5f));
        // An empty string means no left-click prompt was found at all.
        Assert.Equal("", leftPrompt());
    }

    static string modeLabel() => Regex.Match(UnityEngine.UIElements.UIDevice.Show(), @"#mode-label \.hudtext ""([^""]*)""").Groups[1].Value;

    [Fact]
    public unsafe void theMoveModeCarriesAMachineWithItsUpgradeTurnedByTheWheelAndDeletesItOnAHeldRightButton()
    {
        var world = game();
        var consolidator = place(PropPrototypeId.Consolidator, new Vector3(0, 0, 3));
        world.data.inventory.adjustCount(InventoryItemPrototypeId.PowerCell, 1);
        // The queued action upgrades slot 0 of the consolidator, using up the PowerCell.
        PiperMain.p.game.inputActionManager.add(new SetPropUpgradeSlotData { prop = new PropNetworkIdentifier(consolidator), index = 0, upgraded = true });
        GameWorld.frames(2);
        // The allocated count is checked again after the move to show the machine was moved, not
        // replaced by a new allocation.
        int propCount = GameWorld.allocated(world.props);
        press(KeyCode.Alpha0);
        aim(new Vector3(0, 1.5f, 3));
        Assert.Equal("Move", leftPrompt());
        press(KeyCode.Mouse0);
        aim(new Vector3(2, 0, 4));
        // One notch of scroll is set for a single frame and then cleared. It leaves the carried
        // machine at a yaw of 43°, checked to two decimals.
        EngineHost.mouseScrollDelta = new Vector2(0, 1);
        GameWorld.frames(1);
        EngineHost.mouseScrollDelta = Vector2.zero;
        Assert.Equal("Place", leftPrompt());
        press(KeyCode.Mouse0);

        var moved = Assert.Single(props(PropPrototypeId.Consolidator));
        Assert.Equal(new Vector3(2, 0, 4), moved.transform.position, new Vec3Comparer());
        Assert.Equal(43f, moved.transform.eulerAngles.y, 2);
        Assert.True(moved.propHandle.p->getUpgraded(0));
        // A maxStored of 300 with the flag still set shows the upgrade travelled with the machine.
        Assert.Equal(300, moved.propHandle.p->data.itemMaker.maxStored);
        Assert.Equal(propCount, GameWorld.allocated(world.props));

        aim(new Vector3(2, 1.5f, 4));
        // These are two separate holds. The machine survives 80 frames and is gone after a further
        // 95.
        hold(KeyCode.Mouse1, 80);
        Assert.Single(props(PropPrototypeId.Consolidator));
        hold(KeyCode.Mouse1, 95);
        Assert.Empty(props(PropPrototypeId.Consolidator));
    }

    [Fact]
    public void theRemoveModeTakesADecorationOnAFullHoldAndLeavesOtherProps()
    {
        game();
        place(PropPrototypeId.PROP_CHAIR, new Vector3(0, 0, 3));
        place(PropPrototypeId.Refinery, new Vector3(-3, 0, 3));
        // the level's sign that hands the super tool to Remove mode
        var sign = new GameObject("RemoveSign");
        sign.AddComponent<BoxCollider>();
        sign.AddComponent<RemoveModeTrigger>();
        sign.transform.position = new Vector3(3, 0.5f, 3);
        aim(sign.transform.position);
        Assert.Equal("Remove", leftPrompt());
        press(KeyCode.Mouse0);
        Assert.Equal("Remove Mode", modeLabel());

        aim(new Vector3(-3, 1.5f, 3));
        // The refinery gets no Remove prompt, and a full 95-frame hold leaves it in place.
        Assert.Equal("", leftPrompt());
        hold(KeyCode.Mouse0, 95);
        Assert.Single(props(PropPrototypeId.Refinery));

        aim(new Vector3(0, 0.5f, 3));
        Assert.Equal("Remove Chair", leftPrompt());
        // As with moving, 80 frames are not enough and 95 take the chair.
        hold(KeyCode.Mouse0, 80);
        Assert.Single(props(PropPrototypeId.PROP_CHAIR));
        hold(KeyCode.Mouse0, 95);
        Assert.Empty(props(PropPrototypeId.PROP_CHAIR));

        // Mouse1 leaves Remove mode for super mode.
        press(KeyCode.Mouse1);
        Assert.Equal("Super interaction mode", modeLabel());
    }

    [Fact]
    public unsafe void aPipeConnectsTwoPointsPayingForItsLength()
    {
        var world = game();
        place(PropPrototypeId.SourceSingle, new Vector3(-2, 0, 3.5f));
        var refinery = place(PropPrototypeId.Refinery, new Vector3(2, 0, 3.5f));
        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 10);
        press(KeyCode.Alpha3);
        aim(new Vector3(-1, 0.5f, 3.5f));
        Assert.Equal("Start pipe", leftPrompt());
        press(KeyCode.Mouse0);
        // The points at x −1 and x 1 are 2 units apart, and the pipe costs 2, taking 10 to 8.
        aim(new Vector3(1, 0.5f, 3.5f));
        Assert.Equal("Connect pipe", leftPrompt());
        press(KeyCode.Mouse0);

        Assert.Equal(8, world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium));
        Assert.Single(Object.FindObjectsByType<PipeBody>(FindObjectsSortMode.None));
        // The refinery's input point Node0/In0/Point is now linked to something.
        Assert.NotEqual(ConnectionPointHandle.Null, refinery.transform.Find("Node0/In0/Point").GetComponent<ConnectionPointBody>().getConnectionPoint()->connectedTo);
    }

    [Fact]
    public void theSuperToolHandsAPointToThePipeModeAndAMachineToTheMoveMode()
    {
        game();
        place(PropPrototypeId.Refinery, new Vector3(0, 0, 3));
        aim(new Vector3(-1, 0.5f, 3));
        Assert.Equal("Start pipe", leftPrompt());
        press(KeyCode.Mouse0);
        Assert.Equal("Pipe manipulation mode", modeLabel());
        // Two Mouse1 presses are needed to get from pipe mode back to super mode.
        press(KeyCode.Mouse1);
        press(KeyCode.Mouse1);
        Assert.Equal("Super interaction mode", modeLabel());

        aim(new Vector3(0, 1.5f, 3));
        Assert.Equal("Move", leftPrompt());
        press(KeyCode.Mouse0);
        Assert.Equal("Move Machine mode", modeLabel());
    }

    [Fact]
    public void theSuperToolRunsOnlyTheFirstModeWithSomethingUnderTheCursor()
    {
        game();
        // the finger can use it and the move mode could carry it: the finger comes first
        var both = new GameObject("Both");
        both.AddComponent<BoxCollider>();
        both.AddComponent<InteractionTestBody>();
        both.AddComponent<SuperGrabZone>();
        both.AddComponent<Animator>();
        both.transform.position = new Vector3(3, 0.5f, 3);
        aim(both.transform.position);
        // "Action one" is the test body's finger action, so the finger mode won over the move
        // mode.
        Assert.Equal("Action one", leftPrompt());
    }

    [Fact]
    public void theToolbarSelectsAgainAfterItIsClearedAndRefilledWithFewerItems()
    {
        // The toolbar is built on its own, with no game.
        var toolbar = new VisualElements.ToolbarElement();
        foreach (var name in new[] { "a", "b", "c" })
            toolbar.AddSelectableElementToArray(new UnityEngine.UIElements.VisualElement { name = name });
        // Selecting "c", index 2, and then refilling with a single item checks that the old
        // selection does not block a new one.
        toolbar.SelectByElementName("c");
        toolbar.ClearArray();
        toolbar.AddSelectableElementToArray(new UnityEngine.UIElements.VisualElement { name = "a" });
        toolbar.SelectByElementName("a");
        Assert.Contains("selected", toolbar.Q("a").GetClasses());
    }

    [Fact]
    public void pipeVisionShowsTheTooltipOfThePropItsReadbackPicks()
    {
        game();
        var refinery = place(PropPrototypeId.Refinery, new Vector3(0, 0, 30));
        press(KeyCode.V);
        var pass = Object.FindFirstObjectByType<PipeVision>(FindObjectsInactive.Include).renderPass;
        var target = ((UnityEngine.Rendering.RTHandle)typeof(PipeVisionRenderPass).GetField("renderBufferRTHandle", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pass)).rt;

        // what the shader writes: handle index, player and generation, pick type 2 (a prop) at the screen's centre
        var pixels = new uint[target.width * target.height * 4];
        // Four uint channels per pixel, and the centre pixel is row height/2, column width/2. For
        // an 8×4 target this gives (2·8 + 4)·4 = 80.
        int centre = (target.height / 2 * target.width + target.width / 2) * 4;
        pixels[centre] = (uint)refinery.propHandle.real.v;
        pixels[centre + 1] = refinery.propHandle.real._playerIndexAndGeneration;
        pixels[centre + 3] = 2;
        var bytes = new byte[pixels.Length * 4];
        // Four bytes per uint, so bytes is four times the length of pixels.
        System.Buffer.BlockCopy(pixels, 0, bytes, 0, bytes.Length);
        // The tooltip must be absent before the readback data is written, or the final check would
        // prove nothing.
        Assert.DoesNotContain("PropTooltip", UnityEngine.UIElements.UIDevice.Show());
        // The private cpuData field of the texture is replaced by reflection, so the pass reads
        // these bytes as its readback.
        typeof(Texture).GetField("cpuData", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, bytes);
        GameWorld.frames(3);

        // After three frames the pass has picked the refinery's handle, and its tooltip heading
        // shows "Refinery".
        Assert.Equal(refinery.propHandle, pass.lookingAtProp);
        Assert.Contains("PropTooltip\n          VisualElement .tooltip-heading-row\n            Label #heading .hudtext-large \"Refinery\"", UnityEngine.UIElements.UIDevice.Show());
    }
}
