/*
 * Runs the in-process game world and checks the scene objects that stand for props, then tests
 * standalone indicator, audio, decoration and maze code. game() starts a new game under a fresh
 * HOME whose settings file sets musicVolume to 0.5. prop() then allocates and sets up world props,
 * whose scene objects are looked up through the prop syncer once frames have run. Dispose destroys
 * every object made by make(); only for tests that started a game does it also end the game and
 * restore HOME. frames() marks log entries raised while the world advances, so the spawn test can
 * tell them apart from the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The scene objects that stand for world props: spawned and pooled by PropSyncer, set up by resetVisualisation,
/// kept up by updateVisualisation and their indicators over frames; music and sound; the self-running components.
/// </summary>
public unsafe class PropVisualTests : IDisposable
{
    World world;
    PropSyncer syncer;
    readonly List<GameObject> made = new();
    /// <summary>
    /// Read when the test instance is constructed, before game() replaces it, so Dispose can put it
    /// back.
    /// </summary>
    readonly string oldHome = Environment.GetEnvironmentVariable("HOME");
    /// <summary>
    /// Tests that never call game() leave this false, so Dispose skips ending a game and restoring
    /// HOME.
    /// </summary>
    bool inGame;

    // a new game as the Player starts it, with half the music volume in its settings
    void game()
    {
        // Set first, so Dispose still ends the game and restores HOME if a later step throws.
        inGame = true;
        var home = PlayerProcess.newHome();
        // The settings file lives under Documents/PipeGame in the new HOME. The music test expects
        // its 0.5 as the starting ambient volume.
        Directory.CreateDirectory(Path.Combine(home, "Documents", "PipeGame"));
        File.WriteAllText(Path.Combine(home, "Documents", "PipeGame", "settings.json"), "{ \"musicVolume\": 0.5 }");
        // HOME is set for the whole process before newGame, so the new game reads the settings
        // written above.
        Environment.SetEnvironmentVariable("HOME", home);
        world = GameWorld.newGame();
        syncer = PiperMain.p.game.syncer.propSyncer;
    }

    public void Dispose()
    {
        // Objects from make() are destroyed before the game ends, whether or not a game was
        // started.
        foreach (var o in made)
            UnityEngine.Object.DestroyImmediate(o);
        if (!inGame)
            return;
        GameWorld.endGame();
        Environment.SetEnvironmentVariable("HOME", oldHome);
    }

    GameObject make(string name, bool active = true)
    {
        var o = new GameObject(name);
        o.SetActive(active);
        made.Add(o);
        return o;
    }

    /// <summary>
    /// The prop's y is always 0. Its scene object appears only after frames have run.
    /// </summary>
    Prop* prop(PropPrototypeId id, float x, float z = 0)
    {
        var prop = world.get(world.props.allocate(GameWorld.allocator));
        prop->prototypeId = id;
        prop->position = new Vec3f(x, 0, z);
        PropLogic.setupProp(world, prop, GameWorld.allocator);
        return prop;
    }

    PropBehaviour shown(Prop* prop) => syncer.tryGet(prop->getHandleToSelf());

    /// <summary>
    /// Find returns null for a missing child, so reading gameObject on it throws and fails the
    /// test.
    /// </summary>
    static bool active(PropBehaviour behaviour, string child) => behaviour.transform.Find(child).gameObject.activeSelf;

    /// <summary>
    /// True only while frames() is advancing the world; the spawn test tags each log entry with it.
    /// </summary>
    bool inFrame;

    void frames(int n)
    {
        inFrame = true;
        GameWorld.frames(n);
        inFrame = false;
    }

    /// <summary>
    /// The float "motion" on the Door child's Animator, which the tests expect to be 0 when shut
    /// and 1 when open.
    /// </summary>
    static float motion(PropBehaviour door) => door.transform.Find("Door").GetComponent<Animator>().GetFloat("motion");

    [Fact]
    public void everyPrototypeSpawnsFromItsPrefabWithoutErrors()
    {
        game();
        var logged = new List<(string text, string trace, bool inFrame)>();
        // Every non-Log entry is kept, with the current stack appended to its trace and a flag for
        // whether it arrived during frames().
        Application.LogCallback record = (text, trace, type) => { if (type != LogType.Log) logged.Add((text, trace + Environment.StackTrace, inFrame)); };
        Application.logMessageReceivedThreaded += record;
        var ids = PropPrototypes.instance.prototypes.Where(p => p != null).Select(p => p.id).ToList();
        try
        {
            // Lays the props on a grid of 10 per row, 4 units apart; for example, prototype index
            // 13 stands at x 12, z 4.
            for (int i = 0; i < ids.Count; i++)
                prop(ids[i], i % 10 * 4, i / 10 * 4);
            frames(5);
        }
        finally { Application.logMessageReceivedThreaded -= record; }

        // what the engine's frame logs counts only when it comes from a component of these props
        var ours = PiperMain.p.game.liveListObject.GetComponentsInChildren<MonoBehaviour>(true)
            .SelectMany(c => { var t = new List<string>(); for (var b = c.GetType(); b != typeof(MonoBehaviour); b = b.BaseType) t.Add(b.FullName); return t; })
            .Distinct().ToList();
        // Entries logged outside frames() always count. A frame-time entry counts only when its
        // combined trace contains " T." for one of the collected type names T.
        Assert.Empty(logged.Where(e => !e.inFrame || ours.Any(t => e.trace.Contains(" " + t + "."))).Select(e => e.text));
        // Each prototype is expected to yield exactly one live object.
        Assert.Equal(ids.Count, syncer.liveObjects.Count);
    }

    [Fact]
    public void aPropShowsAsItsPrefabWhereItStandsWithPartsDoorsAndOutputsAsTheWorldHasThem()
    {
        game();
        var locker = prop(PropPrototypeId.CollectableLocker, 1);
        locker->eulerRotation = new Vec3f(0, 90, 0);
        locker->data.multiPart.setCollected(1, true);
        locker->data.multiPart.setCollected(3, true);
        var panel = prop(PropPrototypeId.HabPanel1, 4);
        panel->data.multiPart.setCollected(1, true);
        var open = prop(PropPrototypeId.DoorMaint, 8);
        open->data.door.doorOpen = true;
        var shut = prop(PropPrototypeId.DoorMaint, 12);
        var source = prop(PropPrototypeId.SourceSpark, 16);
        source->setUpgraded(1, true);
        source->data.multiPart.setCollected(0, true);
        var pipe = prop(PropPrototypeId.BrokenPipe, 20);
        pipe->data.junk.meshIndex = 2;
        frames(2);

        var shownLocker = shown(locker);
        Assert.Equal("CollectableLocker(Clone)", shownLocker.name);
        Assert.Equal(new Vector3(1, 0, 0), shownLocker.transform.position);
        Assert.Equal(90, shownLocker.transform.eulerAngles.y, 3);
        // Collected parts 1 and 3 are hidden while Part0, Part2 and Part4 stay shown.
        Assert.Equal(new[] { true, false, true, false, true }, Enumerable.Range(0, 5).Select(i => active(shownLocker, "Part" + i)));
        Assert.False(active(shown(panel), "Part1"));
        Assert.True(shown(panel).transform.Find("TerminalRemoved").GetComponent<MeshRenderer>().enabled);
        Assert.Equal(1, motion(shown(open)));
        Assert.Equal(0, motion(shown(shut)));
        // With upgrade 1 set and part 0 collected, Out1 and Cover1 are expected shown and Out0 and
        // Cover0 hidden.
        Assert.Equal(new[] { false, true, false, true }, new[] { "Node0/Out0", "Node0/Out1", "Cover0", "Cover1" }.Select(c => active(shown(source), c)));
        // meshIndex 2 shows only Pipe2.
        Assert.Equal(new[] { false, false, true }, new[] { "Pipe0", "Pipe1", "Pipe2" }.Select(c => active(shown(pipe), c)));
    }

    [Fact]
    public void removedPropsGoBackToThePoolAndComeBackWithTheNewPropsLook()
    {
        game();
        var item = prop(PropPrototypeId.CollectableGeneric, 2);
        item->data.collectable.givenItem = InventoryItemPrototypeId.HackSpike;
        var pad = prop(PropPrototypeId.TeleportPad, 6);
        pad->data.telepad.group = 1;
        frames(2);
        var itemObject = shown(item);
        var padObject = shown(pad);
        Assert.True(active(itemObject, "HackSpike"));
        Assert.Equal("Materials/TeleportGroup1", padObject.transform.Find("Pad").GetComponent<MeshRenderer>().material.name);

        // Freeing both props and running one frame parks their objects, inactive, under the
        // free-list object and empties the live list.
        world.free(item->getHandleToSelf());
        world.free(pad->getHandleToSelf());
        frames(1);
        Assert.False(itemObject.gameObject.activeSelf);
        Assert.Same(PiperMain.p.game.freeListObject.transform, itemObject.transform.parent);
        Assert.Empty(syncer.liveObjects);

        // New props of the same prototypes take back the same pooled objects. These must be reset
        // to the new look: only PowerCell active (HackSpike off) and the group-3 material.
        var newItem = prop(PropPrototypeId.CollectableGeneric, 10, 3);
        newItem->data.collectable.givenItem = InventoryItemPrototypeId.PowerCell;
        var newPad = prop(PropPrototypeId.TeleportPad, 14, 3);
        newPad->data.telepad.group = 3;
        frames(2);
        Assert.Same(itemObject, shown(newItem));
        Assert.Same(padObject, shown(newPad));
        Assert.Equal(new Vector3(10, 0, 3), itemObject.transform.position);
        Assert.Equal(new[] { "PowerCell" }, Enumerable.Range(0, itemObject.transform.childCount)
            .Select(i => itemObject.transform.GetChild(i).gameObject).Where(c => c.activeSelf).Select(c => c.name));
        Assert.Equal("Materials/TeleportGroup3", padObject.transform.Find("Pad").GetComponent<MeshRenderer>().material.name);
    }

    [Fact]
    public void aDoorOpensOverItsTweenAndAShutterScalesBeforeItsChildrenChange()
    {
        game();
        var door = prop(PropPrototypeId.DoorMaint, 2);
        frames(2);
        door->data.door.doorOpen = true;
        // Thirty frames land mid-tween (0.4–0.6) and 40 more finish it; closing then runs the same
        // way back to 0.
        frames(30);
        Assert.InRange(motion(shown(door)), 0.4f, 0.6f);
        frames(40);
        Assert.Equal(1, motion(shown(door)));
        door->data.door.doorOpen = false;
        frames(30);
        Assert.InRange(motion(shown(door)), 0.4f, 0.6f);
        frames(40);
        Assert.Equal(0, motion(shown(door)));
        // After a deactivate and reactivate cycle, the door must still tween fully open within 70
        // frames.
        shown(door).gameObject.SetActive(false);
        shown(door).gameObject.SetActive(true);
        door->data.door.doorOpen = true;
        frames(70);
        Assert.Equal(1, motion(shown(door)));

        // Created inactive and wired up before activation; Init and SetState run only after both
        // objects are active.
        var shutter = make("Shutter", false);
        var light = make("Light", false);
        light.transform.SetParent(shutter.transform);
        var lamp = light.AddComponent<MeshEnableIndicator>();
        lamp.target = light.AddComponent<MeshRenderer>();
        var scaler = shutter.AddComponent<ScaleTweenIndicator>();
        (scaler.controlledTransform, scaler.onScale, scaler.scaleTime, scaler.ease, scaler.childIndicators) = (shutter.transform, 2, 1, DG.Tweening.Ease.Linear, new BaseIndicator[] { lamp });
        light.SetActive(true);
        shutter.SetActive(true);
        scaler.Init();
        scaler.SetState(true);
        frames(30);
        Assert.InRange(shutter.transform.localScale.x, 1.4f, 1.6f);
        Assert.False(lamp.target.enabled);
        frames(40);
        Assert.Equal(new Vector3(2, 2, 2), shutter.transform.localScale);
        Assert.True(lamp.target.enabled);
    }

    [Fact]
    public void musicFollowsItsStateAndTheMusicVolume()
    {
        game();
        var music = PiperMain.p.game.musicManager;
        var ambient = PiperMain.p.game.liveListObject.transform.Find("AmbientAudioSource").GetComponent<AudioSource>();
        var track = PiperMain.p.game.liveListObject.transform.Find("MusicAudioSource").GetComponent<AudioSource>();
        // The ambient volume starts at the 0.5 from the settings file and follows each
        // SetMusicVolume after doUpdate.
        music.doUpdate();
        Assert.Equal(0.5f, ambient.volume, 3);
        music.SetMusicVolume(0.25f);
        music.doUpdate();
        Assert.Equal(0.25f, ambient.volume, 3);
        music.SetMusicVolume(0);
        music.doUpdate();
        Assert.Equal(0, ambient.volume);

        music.SetMusicVolume(1);
        // At music volume 1, the first track plays at the linear level of -7 dB.
        music.setState(MusicState.PlayFirstTrack);
        Assert.Equal("Sound/Music/MyVeryOwnDeadShip", track.clip.name);
        Assert.Equal(SoundEffect.decibelToLinear(-7), track.volume, 4);
    }

    [Fact]
    public void soundEffectsPlayOnPooledSourcesWhereTheirCodeSays()
    {
        game();
        var sounds = PiperMain.p.game.soundEffectManager;
        // A sound played at a point is fully 3D (spatialBlend 1), placed there, at volume 1.
        sounds.playOnce("PlacePipe", new Vector3(1, 2, 3));
        var source = PiperMain.p.game.liveListObject.GetComponentsInChildren<AudioSource>().Last();
        Assert.Equal("Sound/PlacePipe", source.clip.name);
        Assert.Equal((1f, new Vector3(1, 2, 3), 1f), (source.spatialBlend, source.transform.position, source.volume));

        // After doUpdate the used source is inactive. The next sound reuses that same source, this
        // time 2D at the origin at the linear level of -18 dB.
        sounds.doUpdate();
        Assert.False(source.gameObject.activeSelf);
        sounds.playOnce("Ping");
        Assert.Same(source, PiperMain.p.game.liveListObject.GetComponentsInChildren<AudioSource>().Last());
        Assert.Equal("Sound/Ping", source.clip.name);
        Assert.Equal((0f, Vector3.zero), (source.spatialBlend, source.transform.position));
        Assert.Equal(SoundEffect.decibelToLinear(-18), source.volume, 4);
        // An unknown sound name throws KeyNotFoundException.
        Assert.Throws<KeyNotFoundException>(() => sounds.playOnce("NoSuchSound"));
    }

    [Fact]
    public void placedComponentsWorkByThemselvesMeshIndicatorTestControllerAndDecorations()
    {
        // Created inactive so the components are configured before the objects wake.
        var screen = make("Screen", false);
        var light = make("Light", false);
        var lamp = light.AddComponent<MeshEnableIndicator>();
        lamp.target = light.AddComponent<MeshRenderer>();
        var changer = screen.AddComponent<MeshChangeIndicator>();
        var offMesh = new Mesh();
        (changer.target, changer.onMesh, changer.childIndicators) = (screen.AddComponent<MeshFilter>(), new Mesh(), new BaseIndicator[] { lamp });
        changer.target.mesh = offMesh;
        light.SetActive(true);
        screen.SetActive(true);
        changer.Init();
        changer.SetState(true);
        // State true shows onMesh and enables the child lamp; false brings back the mesh the
        // filter held before Init.
        Assert.Same(changer.onMesh, changer.target.mesh);
        Assert.True(lamp.target.enabled);
        changer.SetState(false);
        Assert.Same(offMesh, changer.target.mesh);

        var machine = make("Machine", false);
        var animator = machine.AddComponent<Animator>();
        machine.AddComponent<AnimationTestController>();
        machine.SetActive(true);
        // Holds a key for one frame and releases it for one. It then encodes constructed,
        // connected and satisfied as digits, followed by constructionDirection; for example,
        // "100-1" means constructed with direction -1.
        string press(KeyCode key)
        {
            EngineHost.SetKey(key, true);
            EngineHost.RunFrame();
            EngineHost.SetKey(key, false);
            EngineHost.RunFrame();
            return string.Concat(new[] { "constructed", "connected", "satisfied" }.Select(p => animator.GetBool(p) ? "1" : "0")) + animator.GetFloat("constructionDirection");
        }
        Assert.Equal("1001", press(KeyCode.E));
        Assert.Equal("1101", press(KeyCode.E));
        Assert.Equal("100-1", press(KeyCode.Q));

        var deck = make("Deck");
        for (int i = 0; i < 5; i++)
            new GameObject("Decoration" + i).transform.SetParent(deck.transform);
        // Exactly one of the five decoration children is expected to remain active.
        deck.AddComponent<RandomDecoration>().MakeRandomSelection();
        Assert.Single(Enumerable.Range(0, 5), i => deck.transform.GetChild(i).gameObject.activeSelf);
    }

    [Fact]
    public void aRotatorTurnsOnPastUprightAndAGaugeOnHardRewindDropsAtOnce()
    {
        var fan = make("Fan");
        fan.AddComponent<ConstantRotateOnAxis>().axis = new Vector3(90, 0, 0);
        var gauge = make("Gauge");
        gauge.AddComponent<MeshRenderer>();
        var fill = gauge.AddComponent<MaterialPropertyContinuousIndicator>();
        (fill.hardRewind, fill.propertyName) = (true, "_Fill");
        // The gauge is set to 1 and the frames run alongside the fan's. With hardRewind on,
        // dropping to 0.25 must reach the private progress field within a single frame.
        fill.SetState(1);
        for (int i = 0; i < 120; i++)
            EngineHost.RunFrame();
        // After 120 frames the fan's local up must point straight down (y = -1).
        Assert.Equal(-1, (fan.transform.localRotation * Vector3.up).y, 3);

        fill.SetState(0.25f);
        EngineHost.RunFrame();
        Assert.Equal(0.25f, (float)typeof(MaterialPropertyContinuousIndicator).GetField("progress", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(fill), 3);
    }

    [Fact]
    public void aHologramShowsThePrefabWithoutRunningItsComponents()
    {
        // No game runs in this test, so the resource path is pointed at the Resources folder next
        // to the test assembly.
        EngineHost.resourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        var hologram = make("Hologram").AddComponent<HologramProp>();
        hologram.SpawnHologram(PropPrototypeId.DoorMaint);
        Assert.True(hologram.lastHologram.transform.Find("AccessLight").GetComponent<MeshRenderer>().enabled);
    }

    [Fact]
    public void aStackSlotShowsTheLargestIndicatorItsMaximumReaches()
    {
        var machine = make("Machine");
        var slot = new GameObject("Slot");
        slot.transform.SetParent(machine.transform);
        // Children sized 1, 5 and 10, in that order. A maximum of 7 is expected to show only "5",
        // the largest size not above 7.
        foreach (var size in new[] { 1, 5, 10 })
            new GameObject(size.ToString()).AddComponent<BaseStepIndicator>().transform.SetParent(slot.transform);
        var output = slot.AddComponent<StackOutputSlot>();
        output.owner = machine;
        output.resetVisualization();
        output.SetSlotMaxSize(7);
        Assert.Equal(new[] { false, true, false }, Enumerable.Range(0, 3).Select(i => slot.transform.GetChild(i).gameObject.activeSelf));
    }

    [Fact]
    public void aSocketWithoutAFilledIndicatorStillTakesItsSlotsState()
    {
        game();
        var crate = prop(PropPrototypeId.BoxCrate, 2);
        frames(1);
        var socket = shown(crate).GetComponentInChildren<ItemSocket>();
        // With no filled indicator, UpdateVisuals must not throw, and the latching socket on the
        // upgraded crate must report that it cannot be interacted with.
        socket.filledIndicator = null;
        socket.latching = true;
        crate->setUpgraded(0, true);
        socket.UpdateVisuals();
        Assert.False(socket.IsInteractable(null));
    }

    [Theory]
    [InlineData(1, 1)]
    [InlineData(13, 7)]
    public void theGeneratedMazeConnectsEveryCell(int width, int height)
    {
        var maze = new LevelGeneratorSystem();
        maze.generate(width, height);

        // Breadth-first search from (0, 0) through open walls; the maze is connected when every
        // cell is reached, e.g. 91 cells for 13×7.
        var reached = new HashSet<(int, int)> { (0, 0) };
        var open = new Queue<(int x, int y)>(reached);
        // Up decreases y and Down increases it.
        var steps = new[] { (Direction.Up, 0, -1), (Direction.Down, 0, 1), (Direction.Left, -1, 0), (Direction.Right, 1, 0) };
        while (open.Count > 0)
        {
            var (x, y) = open.Dequeue();
            foreach (var (d, dx, dy) in steps)
                if (maze.getOpen(x, y, d) && reached.Add((x + dx, y + dy)))
                    open.Enqueue((x + dx, y + dy));
        }
        Assert.Equal(width * height, reached.Count);
    }
}
