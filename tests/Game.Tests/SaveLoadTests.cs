/*
 * Checks saving, loading, autosaving and replays in two ways: scripted runs of the Player process,
 * which clicks through menus and prints the UI, and in-process checks on a scene the test starts.
 * Each test instance gets its own HOME, set in the constructor and restored in Dispose, so every
 * save and replay lands in a fresh folder. Saves are built directly from world data and players.
 * They are read back into a fresh world to check ticks, inventory, players and pipe connections.
 * Dispose ends the game only when a test has started a scene, which inScene records.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public unsafe class SaveLoadTests : IDisposable
{
    /// <summary>
    /// Two fixed player ids. me is written into settings.json so the Player process plays as that
    /// player.
    /// </summary>
    static readonly NetUid me = new NetUid("11111111-2222-3333-4444-555555555555");
    static readonly NetUid someoneElse = new NetUid("99999999-8888-7777-6666-555555555555");

    readonly string oldHome = Environment.GetEnvironmentVariable("HOME");
    /// <summary>
    /// A new home directory per test instance; xUnit builds one instance for each test.
    /// </summary>
    readonly string home = PlayerProcess.newHome();
    string saves => Path.Combine(home, "Documents", "PipeGame", "Saves");
    string replays => Path.Combine(home, "Documents", "PipeGame", "Replays");

    /// <summary>
    /// HOME is switched at construction so in-process code under test writes beneath the fresh
    /// home.
    /// </summary>
    public SaveLoadTests() => Environment.SetEnvironmentVariable("HOME", home);
    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", oldHome);
        if (inScene)
            GameWorld.endGame();
    }

    static PlayerData player(NetUid id, float x, float y, float z)
    {
        // Every player gets the same rotation and name; only the id and position differ between
        // tests.
        var data = new PlayerData { id = id, position = new Vec3f(x, y, z), rotation = new Vec3f(10, 90, 0) };
        data.setName("P");
        return data;
    }

    /// <summary>
    /// Each player tuple is stored at its slot index.
    /// </summary>
    static World savedWorld(ulong tick, int obtainium, params (int slot, PlayerData data)[] players)
    {
        var world = GameWorld.fresh();
        world.data.currentTick = tick;
        world.data.inventory.setCount(InventoryItemPrototypeId.Obtainium, obtainium);
        foreach (var p in players)
            world.data.players.set(p.slot, p.data);
        return world;
    }

    /// <summary>
    /// Props in these saves are allocated through this context, whose playerIndex is 31.
    /// </summary>
    readonly AllocatorContext scene = new() { data = { playerIndex = 31 } };

    PropHandle prop(World world, PropPrototypeId id, Vec3f position)
    {
        // Loads prototypes once per process before the prop is set up.
        EngineHost.resourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        if (PropPrototypes.instance == null)
            SystemInit.init();
        var handle = world.props.allocate(scene);
        world.get(handle)->prototypeId = id;
        world.get(handle)->position = position;
        PropLogic.setupProp(world, world.get(handle), scene);
        return handle;
    }

    /// <summary>
    /// The last write time is set explicitly, so a test decides which save counts as newest
    /// whatever order the files were written in.
    /// </summary>
    void writeSave(string name, byte[] bytes, DateTime written)
    {
        Directory.CreateDirectory(saves);
        File.WriteAllBytes(Path.Combine(saves, name), bytes);
        File.SetLastWriteTime(Path.Combine(saves, name), written);
    }

    void writeSave(string name, World world, DateTime written) => writeSave(name, world.save(), written);

    /// <summary>
    /// Loads a file into a fresh world, so nothing from the test's own world carries over.
    /// </summary>
    static World loaded(string path)
    {
        var world = GameWorld.fresh();
        world.load(File.ReadAllBytes(path));
        return world;
    }

    /// <summary>
    /// Searches the 32 player slots; First throws when the id is in none of them.
    /// </summary>
    static int slotOf(World world, NetUid id) =>
        Enumerable.Range(0, 32).First(i => world.data.players.get(i).id == id);

    /// <summary>
    /// Returns the output from the first echoed "&gt; command" onward. Substring throws if the
    /// command never appears.
    /// </summary>
    static string after(string output, string command) => output.Substring(output.IndexOf("> " + command));

    // Jobs, through the Player.

    [Fact]
    public void saveGameWritesTheNextNumberedFileAndShowsGameSavedFor3Seconds()
    {
        var run = PlayerProcess.run(home,
            "click New Game\nwait 10\nkey Escape\nwait 2\nclick load\nwait 2\nshow\nclick load\nwait 2\n" +
            "click Save Game\nwait 2\nshow\nclick Save Game\nwait 200\nshow\nquit\n");

        Assert.True(run.errors == "", run.errors);
        Assert.Contains("\"No save files found.\"", run.output);
        Assert.Equal(new[] { "save0001.bin", "save0002.bin" }, Directory.GetFiles(saves).Select(Path.GetFileName).OrderBy(n => n));
        // The first save holds between 10 and 40 ticks, the time spent in the game before it.
        Assert.InRange(loaded(Path.Combine(saves, "save0001.bin")).data.currentTick, 10UL, 40UL);
        // Splitting on the show echoes puts the first show in index 1. Index 2 comes 2 frames
        // after the first save and shows the notice visible; index 3 comes 200 frames after the
        // second save and shows it without .visible.
        var shown = run.output.Split("> show");
        Assert.Contains(".escape-menu-save-notice .visible \"Game Saved\"", shown[2]);
        Assert.Contains(".escape-menu-save-notice \"Game Saved\"", shown[3]);
    }

    [Fact]
    public void continueLoadsTheNewestSaveWithThePlayerWhereTheyWere()
    {
        Directory.CreateDirectory(Path.Combine(home, "Documents", "PipeGame"));
        // settings.json names me as the local player, so the game finds that player in slot 2 of
        // the loaded save.
        File.WriteAllText(Path.Combine(home, "Documents", "PipeGame", "settings.json"), "{ \"playerId\": \"" + me + "\" }");
        writeSave("save0001.bin", savedWorld(90, 1, (0, player(me, 0, 0, 0))), DateTime.Now.AddHours(-2));
        var saved = savedWorld(7260, 42, (0, player(someoneElse, 5, 0, 5)), (2, player(me, 12, 3, -40)));
        // A spark and a pipe sphere joined by one connection are saved, so the load can be checked
        // for props and links.
        var source = prop(saved, PropPrototypeId.SourceSpark, new Vec3f(12, 0, -36));
        var sphere = prop(saved, PropPrototypeId.IntermediatePipeSphere, new Vec3f(12, 0, -33));
        var sourcePoint = saved.get(saved.get(source)->getNode(0))->getConnectionPoint(0);
        var spherePoint = saved.get(saved.get(sphere)->getNode(0))->getConnectionPoint(0);
        NodeLogic.connect(saved, sourcePoint, spherePoint);
        // save0003 is both the newest by write time and the highest number; save0001 beside it is
        // an hour older.
        writeSave("save0003.bin", saved, DateTime.Now.AddHours(-1));

        var run = PlayerProcess.run(home, "click Continue\nwait 10\nkey Escape\nwait 2\nclick Save Game\nwait 2\nquit\n");

        Assert.True(run.errors == "", run.errors);
        Assert.Contains("Loading save file " + Path.Combine(saves, "save0003.bin"), run.output);
        // 7260 ticks show as 2m 1s, which is 121 s at 60 ticks a second.
        Assert.Contains("Current playtime on save: 2m 1s", run.output);
        // Saving after the load writes save0004, one above the highest existing number.
        var world = loaded(Path.Combine(saves, "save0004.bin"));
        Assert.InRange(world.data.currentTick, 7260UL, 7280UL);
        Assert.Equal(42, world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium));
        // The local player keeps slot 2 and its saved position, and the other player in slot 0 is
        // untouched.
        Assert.Equal(2, slotOf(world, me));
        Assert.Equal(new Vec3f(12, 3, -40), world.data.players.get(2).position);
        Assert.Equal(new Vec3f(5, 0, 5), world.data.players.get(0).position);
        Assert.Equal(PropPrototypeId.SourceSpark, world.get(source)->prototypeId);
        Assert.Equal(PropPrototypeId.IntermediatePipeSphere, world.get(sphere)->prototypeId);
        Assert.Equal(spherePoint, world.get(sourcePoint)->connectedTo);
        Assert.Equal(sourcePoint, world.get(spherePoint)->connectedTo);
    }

    [Fact]
    public void theLoadGamePanelListsSavesNewestFirstAndLoadsTheChosenOne()
    {
        // save12.bin holds four zero bytes rather than a world.
        writeSave("save12.bin", new byte[4], new DateTime(2024, 5, 1, 8, 0, 0));
        writeSave("save0001.bin", savedWorld(7260, 0), new DateTime(2024, 5, 1, 10, 0, 0));
        writeSave("save0002.bin", savedWorld(90, 0), new DateTime(2024, 5, 2, 11, 30, 0));

        var run = PlayerProcess.run(home, "click Load Game\nwait 2\nshow\nclick save0001\nwait 2\nshow\nclick Load\nwait 10\nquit\n");

        Assert.True(run.errors == "", run.errors);
        var list = run.output.Split("> show")[1];
        // Saves are listed newest first by write time. 90 ticks show as 1s (1.5 s cut down), and
        // the unreadable save12 shows a dash for its playtime.
        Assert.Matches("\"save0002\"\\s+.*\\s+.*\"1s\"\\s+.*\"2024-05-02  11:30\"", list);
        Assert.Matches("\"save0001\"\\s+.*\\s+.*\"2m 1s\"\\s+.*\"2024-05-01  10:00\"", list);
        Assert.Matches("\"save12\"\\s+.*\\s+.*\"—\"", list);
        Assert.True(list.IndexOf("\"save0002\"") < list.IndexOf("\"save0001\"") && list.IndexOf("\"save0001\"") < list.IndexOf("\"save12\""));
        // Load stays disabled until a save is selected and is enabled afterwards; the final click
        // loads the chosen save0001.
        Assert.Contains("Button \"Load\" [disabled]", list);
        var selected = run.output.Split("> show")[2];
        Assert.Contains(".load-game-item .selected", selected);
        Assert.DoesNotContain("Button \"Load\" [disabled]", selected.Substring(0, selected.IndexOf("> click")));
        Assert.Contains("Loading save file " + Path.Combine(saves, "save0001.bin"), after(run.output, "click Load"));
    }

    [Fact]
    public void aReplayRecordedFromTheDebugMenuPlaysBackAsTheSpectatorAtTheChosenSpeedUntilItsEnd()
    {
        var run = PlayerProcess.run(home,
            "click New Game\nwait 5\nkey F1\nwait 2\nclick Record Replay\nwait 60\nclick Record Replay\nwait 2\n" +
            "type speed 2\nclick 0\nwait 25\nwait 25\nwait 25\nquit\n");

        Assert.True(run.errors == "", run.errors);
        var file = Directory.GetFiles(replays).Single();
        Assert.Matches(@"^\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d\.bin$", Path.GetFileName(file));
        var bytes = File.ReadAllBytes(file);
        int worldLength = BitConverter.ToInt32(bytes, 0);
        // The assertions fix the replay layout: a 4-byte world length, the world bytes, then
        // records of sizeof(PlayerDataList) + 4 bytes each. The remainder divides evenly, and 60
        // frames of recording give 60 to 64 records.
        long frames = (bytes.Length - 4 - worldLength) / (sizeof(PlayerDataList) + 4);
        Assert.Equal(0, (bytes.Length - 4 - worldLength) % (sizeof(PlayerDataList) + 4));
        Assert.InRange(frames, 60, 64);
        var playback = after(run.output, "click 0");
        Assert.Contains("player id: " + Constants.spectatorGuid, playback);
        Assert.Contains("Loading save from replay file " + file, playback);
        // At speed 2, 60 to 64 recorded ticks play in 30 to 32 frames. Playback therefore stops
        // during the second 25-frame wait and not during the first or third.
        var waits = playback.Split("> wait 25");
        Assert.Contains("stopping replay", waits[2]);
        Assert.DoesNotContain("stopping replay", waits[1] + waits[3]);
    }

    [Fact]
    [Trait("Duration", "3 minutes")]
    public void aGameAutosavesAfterThreeMinutesOfPlay()
    {
        // Starts Player.dll directly with HOME and PLAYER_UNPACED=0 set on the child process.
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = home };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
        start.Environment["HOME"] = home;
        start.Environment["PLAYER_UNPACED"] = "0";
        using var process = Process.Start(start);
        process.StandardInput.Write("click New Game\nwait 11100\nquit\n");
        process.StandardInput.Close();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();

        Assert.Contains("Autosaving to " + Path.Combine(saves, "autosave0.bin"), output);
        Assert.Equal(new[] { "autosave0.bin" }, Directory.GetFiles(saves).Select(Path.GetFileName));
        // The wait is 11100 frames, and the autosave's tick must fall between 9000, three minutes
        // at 60 ticks a second, and 11100.
        Assert.InRange(loaded(Path.Combine(saves, "autosave0.bin")).data.currentTick, 9000UL, 11100UL);
    }

    // Rules under the jobs, in process.

    bool inScene;

    World game()
    {
        // Starting a scene sets inScene, so Dispose ends the game.
        inScene = true;
        return GameWorld.newGame();
    }

    [Fact]
    public void aSaveIsNumberedOneAboveTheHighestSaveNNNNFile()
    {
        var world = game();
        // Only four-digit saveNNNN.bin names count. save12, save99999, saveabcd, the .bak file and
        // the autosave are ignored, so the highest is 0007 and the next save is save0008.
        foreach (var name in new[] { "save0007.bin", "save0002.bin", "save12.bin", "save99999.bin", "saveabcd.bin", "save0050.bak", "autosave4.bin" })
            writeSave(name, new byte[0], DateTime.Now);
        byte[] saved = null;
        // The callback captures the world's bytes; the deferred save runs within the next frame.
        PiperMain.p.game.SaveGameDeferred(() => saved = world.save());
        GameWorld.frames(1);

        Assert.Equal(saved, File.ReadAllBytes(Path.Combine(saves, "save0008.bin")));
    }

    // the last autosave 3 minutes before the play clock started: due as soon as that clock moves
    static void threeMinutesSinceTheLastAutosave()
    {
        // Sets the private field to minus 180000 ms. The 5 ms sleep lets the play clock move
        // before the next frame checks it.
        typeof(PiperGame).GetField("lastAutosaveTimeMs", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(PiperMain.p.game, -3 * 60 * 1000L);
        System.Threading.Thread.Sleep(5);
    }

    /// <summary>
    /// Returns an empty array while no save folder exists, so the early assertions need no folder.
    /// </summary>
    string[] autosaves() => Directory.Exists(saves) ? Directory.GetFiles(saves).Select(Path.GetFileName).OrderBy(n => n).ToArray() : new string[0];

    [Fact]
    public void autosavesRotateThroughFiveSlotsButNotInTheMainMenuOrDuringACutscene()
    {
        inScene = true;
        GameWorld.mainMenu();
        // In the main menu a due autosave is skipped.
        threeMinutesSinceTheLastAutosave();
        GameWorld.frames(3);
        Assert.Empty(autosaves());

        UnityEngine.UIElements.UIDevice.Click(UnityEngine.UIElements.UIDevice.FindClickable("New Game"));
        GameWorld.frames(5);
        // A running cutscene also holds the autosave back.
        PiperMain.p.game.cutsceneBuilder = new CutsceneBuilder(0.5f);
        threeMinutesSinceTheLastAutosave();
        GameWorld.frames(3);
        Assert.Empty(autosaves());

        PiperMain.p.game.cutsceneBuilder = null;
        var expected = new List<string>();
        // The autosave is still due from before the cutscene, so the first round saves at once.
        // Rounds 1 to 4 reset the timer and add autosave1 to autosave4, and the sixth round wraps
        // over autosave0 without adding a file.
        for (int i = 0; i < 6; i++)
        {
            if (i > 0)
                threeMinutesSinceTheLastAutosave();
            GameWorld.frames(2);
            if (i < 5)
                expected.Add("autosave" + i + ".bin");
            Assert.Equal(expected, autosaves());
        }
        // Read in the order 1, 2, 3, 4, 0, the ticks must rise strictly, which shows autosave0 was
        // written last.
        var ticks = new[] { 1, 2, 3, 4, 0 }.Select(i => loaded(Path.Combine(saves, "autosave" + i + ".bin")).data.currentTick).ToArray();
        Assert.Equal(ticks.OrderBy(t => t).Distinct(), ticks);
    }

    [Fact]
    public void aLoadWithNoSaveFileLoadsNothing()
    {
        inScene = true;
        GameWorld.mainMenu();
        var logged = new List<string>();
        Application.LogCallback record = (text, trace, type) => logged.Add(text);
        // The threaded log event captures messages from any thread, and the handler is removed
        // before asserting.
        Application.logMessageReceivedThreaded += record;
        PiperMain.p.goToLoadGame();
        GameWorld.frames(3);
        Application.logMessageReceivedThreaded -= record;

        Assert.Contains("Cannot load save file, no saves available", logged);
    }

    [Fact]
    public void aLoadedPlayerNotInTheSaveStandsInSlot0sElseStaysPut()
    {
        // When the other player stands in slot 0, the local body moves to that player's position
        // (5, 0, 5). With the other player in slot 1, the body stays where it was teleported.
        foreach (var (slot, expected) in new[] { (0, new Vector3(5, 0, 5)), (1, new Vector3(7, 7, 7)) })
        {
            writeSave("save0001.bin", savedWorld(1, 0, (slot, player(someoneElse, 5, 0, 5))), DateTime.Now);
            game();
            var body = PiperMain.p.game.playerObject;
            body.teleport(new Vector3(7, 7, 7));
            // saveFileOverride picks the save by name for LoadGameDeferred, which completes within
            // the next frame.
            PiperMain.p.saveFileOverride = "save0001.bin";
            PiperMain.p.game.LoadGameDeferred();
            GameWorld.frames(1);
            Assert.Equal(expected, body.transform.position);
        }
    }

    [Fact]
    public void aReplayGivesBackItsWorldThenEachTicksPlayersAndActionsThenEnds()
    {
        var world = GameWorld.fresh();
        world.data.inventory.setCount(InventoryItemPrototypeId.Obtainium, 5);
        world.data.players.set(0, player(someoneElse, 1, 2, 3));
        // The spectator sits in slot 31 of the recorded world.
        world.data.players.set(31, player(Constants.spectatorGuid, 50, 50, 50));
        world.data.dirty = true;
        var recorder = new ReplayRecorder(world);
        // The world's bytes taken right after the recorder is created are what playback must
        // rebuild.
        var startWorld = world.save();
        var action = new InputAction { type = InputActionType.OpenDoor, sequenceNumber = 9 };
        // The first tick records two identical actions and the second records none; Dispose
        // finishes the file.
        recorder.update(world, new List<BoxStruct<InputAction>> { new(action), new(action) });
        world.data.players.set(0, player(someoneElse, 4, 5, 6));
        recorder.update(world, new List<BoxStruct<InputAction>>());
        recorder.Dispose();
        var file = Directory.GetFiles(replays).Single();

        var played = GameWorld.fresh();
        using (var replay = new ReplayPlayer(file))
        {
            replay.readInitialWorld(played);
            Assert.Equal(startWorld, played.save());
            // Slot 31 is reset before playback. Updates restore the recorded players but leave
            // this slot at the origin.
            played.data.players.set(31, player(Constants.spectatorGuid, 0, 0, 0));

            var actions = new List<BoxStruct<InputAction>>();
            Assert.True(replay.update(played, actions));
            Assert.Equal(new Vec3f(1, 2, 3), played.data.players.get(0).position);
            Assert.Equal(new Vec3f(0, 0, 0), played.data.players.get(31).position);
            Assert.Equal(2, actions.Count);
            Assert.All(actions, a => Assert.True(a.v.type == InputActionType.OpenDoor && a.v.sequenceNumber == 9));

            actions.Clear();
            Assert.True(replay.update(played, actions));
            Assert.Equal(new Vec3f(4, 5, 6), played.data.players.get(0).position);
            Assert.Empty(actions);
            // Each update returns true while a tick is read and false once the file is exhausted.
            Assert.False(replay.update(played, actions));
        }

        var bytes = File.ReadAllBytes(file);
        // Cutting two bytes off the end breaks the last tick: the first tick still reads and the
        // second throws.
        File.WriteAllBytes(file, bytes.Take(bytes.Length - 2).ToArray());
        using (var truncated = new ReplayPlayer(file))
        {
            truncated.readInitialWorld(played);
            Assert.True(truncated.update(played, new List<BoxStruct<InputAction>>()));
            Assert.ThrowsAny<Exception>(() => truncated.update(played, new List<BoxStruct<InputAction>>()));
        }
    }
}
