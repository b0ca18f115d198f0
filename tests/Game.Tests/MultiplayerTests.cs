/*
 * Runs two Player processes: a host that starts a new game and begins hosting, and a guest that
 * joins it by direct address. Each is driven through its standard input while the test waits for
 * lines it prints. LivePlayer writes each home's settings file before starting, with a fixed
 * player id and name and the debug HUD panel open; the tests wait on that panel's lines. send sets
 * a mark, and waitFor searches only the output printed after it, so every wait must follow the
 * send whose effect it expects. The rest runs in process: packet chunking, reassembly and
 * checksums, avatars for other players, and player slot assignment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// A Player kept running while the test feeds it device commands and waits for what it prints.
/// </summary>
sealed class LivePlayer : IDisposable
{
    readonly Process process;
    /// <summary>
    /// Standard output and standard error are appended here from the process's reader threads,
    /// always under a lock on this builder.
    /// </summary>
    readonly StringBuilder printed = new();
    /// <summary>
    /// Length of printed at the last send; waitFor reads only what comes after it.
    /// </summary>
    int mark;

    public readonly string home;

    public LivePlayer(string name, Guid id)
    {
        home = PlayerProcess.newHome();
        Directory.CreateDirectory(Path.Combine(home, "Documents", "PipeGame"));
        // The settings file is written before the Player starts, so it begins with this id, name
        // and an open debug HUD panel.
        File.WriteAllText(Path.Combine(home, "Documents", "PipeGame", "settings.json"),
            $"{{\"playerId\": \"{id}\", \"playerName\": \"{name}\", \"debugHudPanelOpen\": true}}");

        process = Process.Start(PlayerProcess.start(home));
        process.OutputDataReceived += (_, e) => { lock (printed) printed.Append(e.Data).Append('\n'); };
        process.ErrorDataReceived += (_, e) => { lock (printed) printed.Append(e.Data).Append('\n'); };
        // Asynchronous reading starts only after both handlers are attached, so they receive every
        // line.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    public string output { get { lock (printed) return printed.ToString(); } }

    // sends device commands; later waits look only at what is printed from now on
    public void send(string commands)
    {
        // The mark is set before the commands are written, so no output they cause can fall before
        // it.
        lock (printed) mark = printed.Length;
        process.StandardInput.Write(commands);
        process.StandardInput.Flush();
    }

    // what was printed since the last send, once it holds the text
    public string waitFor(string text, int timeoutMs = 60_000)
    {
        var clock = Stopwatch.StartNew();
        while (true)
        {
            string since;
            // Copies only the text past the mark, under the lock because the reader threads keep
            // appending.
            lock (printed) since = printed.ToString(mark, printed.Length - mark);
            if (since.Contains(text))
                return since;
            // Fails at once if the Player has ended, otherwise after the timeout (60 seconds by
            // default). The message carries the whole output.
            if (process.HasExited || clock.ElapsedMilliseconds > timeoutMs)
                throw new Exception($"no \"{text}\" in the output of {home}:\n{output}");
            Thread.Sleep(20);
        }
    }

    // the escape menu's status, as the user reads it
    public string status()
    {
        // Opens the escape menu, prints the tree and closes the menu again.
        send("key Escape\nwait 2\nshow\nkey Escape\nwait 1\n");
        var shown = waitFor("#status-value");
        // The status is the first quoted text after "#status-value". For example, `Label
        // #status-value .status-single "Singleplayer"` yields Singleplayer.
        return shown.Substring(shown.IndexOf("#status-value")).Split('"')[1];
    }

    public string newestSave()
    {
        // Max compares the file names as strings, so the highest suffix counts as the newest save.
        // It throws if the folder holds no save.
        return Directory.GetFiles(Path.Combine(home, "Documents", "PipeGame", "Saves"), "save????.bin").Max();
    }

    public int quit()
    {
        // Closing standard input ends the command stream. The Player must then exit within 30
        // seconds, or the test fails with everything it printed.
        process.StandardInput.Close();
        if (!process.WaitForExit(30_000))
            throw new TimeoutException("the Player did not end: " + output);
        // The wait without a timeout lets the asynchronous output handlers finish, so output holds
        // the last lines before the exit code is read.
        process.WaitForExit();
        return process.ExitCode;
    }

    public void Dispose()
    {
        // Kills the whole process tree if a test left the Player running.
        if (!process.HasExited)
            process.Kill(true);
        process.Dispose();
    }
}

public unsafe class MultiplayerTests
{
    /// <summary>
    /// Fixed ids keep each Player's identity the same in every run.
    /// </summary>
    static readonly Guid hostId = Guid.Parse("11111111-1111-4111-8111-111111111111");
    static readonly Guid guestId = Guid.Parse("22222222-2222-4222-8222-222222222222");

    static LivePlayer host()
    {
        var host = new LivePlayer("Hostess", hostId);
        // Waits for the new game, begins hosting from the escape menu and closes the menu. The
        // Player is returned only after it prints that it listens on port 1337.
        host.send("click New Game\nwait 30\nkey Escape\nwait 2\nclick Begin Hosting\nwait 2\nshow\nkey Escape\nwait 1\n");
        host.waitFor("GNS listening on port 1337");
        return host;
    }

    static LivePlayer join(string address = "localhost")
    {
        var guest = new LivePlayer("Guest", guestId);
        // Returns without waiting; each caller waits for the connection lines it expects.
        guest.send($"click Join Game\ntype Direct Connect {address}\nclick Join\n");
        return guest;
    }

    static World loadSave(string path)
    {
        // A fresh world, overwritten by the bytes of the save file.
        var world = GameWorld.fresh();
        world.load(File.ReadAllBytes(path));
        return world;
    }

    static string[] playerNames(World world)
    {
        var names = new List<string>();
        // Scans slots 0 to 31. A slot whose id is NetUid.Empty is free, and names come back in
        // slot order.
        for (int i = 0; i < 32; i++)
            if (world.data.players.get(i).id != NetUid.Empty)
                names.Add(world.data.players.get(i).getName());
        return names.ToArray();
    }

    [Fact]
    public void beginHostingShowsHostingAndEndHostingDropsTheClient()
    {
        using var host = MultiplayerTests.host();
        Assert.Equal("Hosting server", host.status());
        using var guest = join();
        host.waitFor("Client joined");
        // The guest is given player index 1, after the host.
        guest.waitFor("Allocator context data loaded, player index:1");

        host.send("key Escape\nwait 2\nclick End Hosting\nwait 2\nkey Escape\nwait 1\n");
        host.waitFor("SERVER worker stopped");
        Assert.Equal("Singleplayer", host.status());

        // The guest sees the host close the connection and falls back to singleplayer. Its process
        // keeps running and later exits with 0.
        guest.waitFor("Connection status change: ClosedByPeer");
        guest.waitFor("Disconnected from server");
        Assert.Equal("Singleplayer", guest.status());
        Assert.Equal(0, guest.quit());
        Assert.Equal(0, host.quit());
        Assert.DoesNotContain("FATAL", host.output + guest.output);
    }

    [Fact]
    public void aJoinedClientGetsTheHostsWorldAndItsActionsReachTheHostOnce()
    {
        using var host = MultiplayerTests.host();
        using var guest = join();
        guest.waitFor("Allocator context data loaded, player index:1");
        Assert.Equal("Client joined", guest.status());

        guest.send("show\n");
        // The debug HUD shows how far each side is behind, in seconds with two decimals.
        Assert.Matches(@"Label ""behind server: \d+\.\d\ds", guest.waitFor("Shadow request count"));
        host.send("show\n");
        Assert.Matches(@"Label ""Guest: \d+\.\d\ds behind", host.waitFor("Shadow request count"));

        // Unstuck is a Respawn action counting a wasted human: the client resends it until the host acknowledges it
        guest.send("key Escape\nwait 2\nclick Unstuck\nkey Escape\nwait 1\n");
        World hostWorld = null;
        // The host saves, prints, and loads its newest save until the wasted count reaches 1, for
        // at most 50 attempts. The show and its wait make sure the save is written before it is
        // read.
        for (int attempt = 0; attempt < 50 && hostWorld?.data.humansWasted != 1; attempt++)
        {
            host.send("key Escape\nwait 2\nclick Save Game\nwait 2\nkey Escape\nwait 10\nshow\n");
            host.waitFor("Shadow request count");
            hostWorld = loadSave(host.newestSave());
        }
        Assert.Equal(1ul, hostWorld.data.humansWasted);
        // The host holds slot 0 and the guest slot 1 in the saved world.
        Assert.Equal(new[] { "Hostess", "Guest" }, playerNames(hostWorld));

        // the host ends, the client plays on alone in the world it got, and can save it
        host.send("key Escape\nwait 2\nclick End Hosting\n");
        guest.waitFor("Disconnected from server");
        guest.send("key Escape\nwait 2\nclick Save Game\nwait 5\nshow\n");
        guest.waitFor("Shadow request count");
        var guestWorld = loadSave(guest.newestSave());
        Assert.Equal(1ul, guestWorld.data.humansWasted);
        Assert.Equal(new[] { "Hostess", "Guest" }, playerNames(guestWorld));
        // A current tick above 60 shows that the guest's world kept running after it joined.
        Assert.True(guestWorld.data.currentTick > 60);
        Assert.Equal(0, guest.quit());
        Assert.Equal(0, host.quit());
        Assert.DoesNotContain("FATAL", host.output + guest.output);
    }

    [Fact]
    public void aClientThatQuitsIsRemovedFromTheHostsClients()
    {
        using var host = MultiplayerTests.host();
        using var guest = join();
        host.waitFor("Client joined");
        guest.waitFor("Allocator context data loaded, player index:1");

        Assert.Equal(0, guest.quit());
        // After the disconnect and 5 more seconds, the HUD still shows the server tick but no
        // longer lists the guest's row.
        host.waitFor("Client disconnected! ClosedByPeer");
        host.send("wait 5\nshow\n");
        var shown = host.waitFor("Shadow request count");
        Assert.Contains("server tick:", shown);
        Assert.DoesNotContain("Guest:", shown);
        Assert.Equal("Hosting server", host.status());
        Assert.Equal(0, host.quit());
    }

    [Fact]
    public void joiningAnAddressThatRefusesReturnsToSingleplayer()
    {
        // No host is running here, so the connection to localhost fails and the guest returns to
        // singleplayer.
        using var guest = join();
        guest.waitFor("Connection status change: ProblemDetectedLocally");
        Assert.Equal("Singleplayer", guest.status());
        Assert.Equal(0, guest.quit());
    }

    [Fact]
    public void joiningAnAddressThatDoesNotResolveEndsTheGameWithTheError()
    {
        // The .invalid top-level domain is reserved and never resolves. The Player must stop with
        // exit code 1 and print the error with its stack.
        using var guest = join("no-such-host.invalid");
        Assert.Equal(1, guest.quit());
        Assert.Contains("FATAL ERRROR", guest.output);
        Assert.Contains("at GNSNetworkBackend.connectByIP", guest.output);
    }

    static List<PacketChunk> chunk(byte[] data, uint packetIndex)
    {
        // Creates a Server without running its constructor and calls its non-public dataToPackets
        // through reflection. This tests the chunking with no network set up.
        var server = (Server)RuntimeHelpers.GetUninitializedObject(typeof(Server));
        var dataToPackets = typeof(Server).GetMethod("dataToPackets", BindingFlags.NonPublic | BindingFlags.Instance);
        return (List<PacketChunk>)dataToPackets.Invoke(server, new object[] { data, packetIndex });
    }

    static byte[] randomBytes(int length, int seed)
    {
        var data = new byte[length];
        // A fixed seed gives the same bytes in every run.
        new System.Random(seed).NextBytes(data);
        return data;
    }

    [Fact]
    public void aWorldIsChunkedAndReassembledInAnyOrderButNotWithAChunkMissing()
    {
        var data = randomBytes(5000, 1);
        var chunks = chunk(data, 7);
        // 5000 bytes become 4 chunks. Each passes its checksum and is at most maxPacketSize plus 4
        // bytes long.
        Assert.Equal(4, chunks.Count);
        Assert.All(chunks, c => Assert.True(c.checkValid() && c.allBytes.Length <= PacketChunk.maxPacketSize + 4));

        var buffer = new ReassemblyBuffer();
        // Three of the four chunks arrive out of order, so nothing can be popped yet. Once the
        // missing chunk arrives, the whole packet pops exactly once.
        foreach (var c in new[] { chunks[2], chunks[0], chunks[3] })
            buffer.addPart(c);
        Assert.Null(buffer.tryPopReassembled());
        buffer.addPart(chunks[1]);
        var whole = buffer.tryPopReassembled();
        Assert.Equal(data, whole.data);
        Assert.Equal(7u, whole.packetIndex);
        Assert.Null(buffer.tryPopReassembled());

        // Empty data produces no chunk at all.
        var empty = chunk(new byte[0], 8);
        Assert.Empty(empty);
    }

    [Fact]
    public void aNewerPacketReplacesTheOlderOneBeingReassembled()
    {
        // Each 2000-byte packet is split into at least two chunks.
        var older = chunk(randomBytes(2000, 2), 1);
        var newerData = randomBytes(2000, 3);
        var newer = chunk(newerData, 2);

        var buffer = new ReassemblyBuffer();
        buffer.addPart(older[0]);
        buffer.addPart(newer[1]);
        buffer.addPart(older[1]);
        // Adding newer[1] drops the older packet's parts, so older[1] cannot complete it. Only
        // newer[0] finishes the newer packet.
        Assert.Null(buffer.tryPopReassembled());
        buffer.addPart(newer[0]);
        var whole = buffer.tryPopReassembled();
        Assert.Equal(newerData, whole.data);
        Assert.Equal(2u, whole.packetIndex);
    }

    [Fact]
    public void aChunkWithAChangedByteFailsItsChecksum()
    {
        var chunks = chunk(randomBytes(100, 4), 1);
        // ToArray copies the bytes. The first check is made on a clone, so flipping one bit next
        // changes only the array of the second chunk.
        var bytes = chunks[0].allBytes.ToArray();
        Assert.True(new PacketChunk((byte[])bytes.Clone()).checkValid());
        bytes[30] ^= 1;
        Assert.False(new PacketChunk(bytes).checkValid());
    }

    class Slots : NetworkManager
    {
        /// <summary>
        /// Fills a slot through the inherited updatePlayerData, the only reason this subclass
        /// exists; its update is never called.
        /// </summary>
        public static void assign(World world, string name, NetUid id)
        {
            var player = new PlayerData();
            player.id = id;
            player.setName(name);
            updatePlayerData(world, player);
        }

        public override void update(World world, InputActionManager inputActionManager) => throw new NotSupportedException();
        public override void Dispose() { }
    }

    [Fact]
    public void everyOtherPlayerGetsAnAvatarWithItsNameAtItsPosition()
    {
        var oldHome = Environment.GetEnvironmentVariable("HOME");
        // Starts a game in process. leaveGame in finally restores HOME and leaves the game even if
        // an assertion fails.
        var world = InteractionTests.game();
        try
        {
            // Snapshot taken while only the first slot is used, loaded again below.
            var withoutGuest = world.save();
            Slots.assign(world, "Guest", new NetUid(Guid.NewGuid()));
            var guestData = world.data.players.get(1);
            guestData.position = new Vec3f(1, 2, 3);
            world.data.players.set(1, guestData);
            // Two frames let the game create the avatar for the new player.
            GameWorld.frames(2);

            var avatar = Assert.Single(PiperMain.p.game.liveListObject.GetComponentsInChildren<OtherPlayerBehaviour>());
            Assert.Equal("Guest", avatar.playerText.textMesh.text);
            Assert.Equal(new Vector3(1, 2, 3), avatar.transform.position);

            // a snapshot in which the slot is empty again, as a client loads it, takes the avatar away
            world.load(withoutGuest);
            GameWorld.frames(2);
            Assert.Empty(PiperMain.p.game.liveListObject.GetComponentsInChildren<OtherPlayerBehaviour>());
        }
        finally
        {
            InteractionTests.leaveGame(oldHome);
        }
    }

    [Fact]
    public void playersTakeTheFirstFreeSlotKeepItByIdAndTheSpectatorTakesTheLast()
    {
        var world = GameWorld.fresh();
        var a = new NetUid(Guid.NewGuid());
        var b = new NetUid(Guid.NewGuid());
        // a takes slot 0, the spectator takes SPECTATOR_PLAYER_INDEX, and b takes slot 1.
        // Assigning a again keeps slot 0 and only changes its name.
        Slots.assign(world, "a", a);
        Slots.assign(world, "spectator", Constants.spectatorGuid);
        Slots.assign(world, "b", b);
        Slots.assign(world, "a again", a);

        Assert.Equal(0, world.data.players.indexOf(a));
        Assert.Equal("a again", world.data.players.get(0).getName());
        Assert.Equal(1, world.data.players.indexOf(b));
        Assert.Equal(Constants.SPECTATOR_PLAYER_INDEX, world.data.players.indexOf(Constants.spectatorGuid));

        // Fills every slot from 2 up to the spectator's, so the next new id finds no free slot and
        // throws.
        for (int i = 2; i < Constants.SPECTATOR_PLAYER_INDEX; i++)
            Slots.assign(world, "p" + i, new NetUid(Guid.NewGuid()));
        Assert.Throws<Exception>(() => Slots.assign(world, "one too many", new NetUid(Guid.NewGuid())));
    }
}
