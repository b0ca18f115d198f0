/*
 * Writes and reads a replay file. The file starts with an int32 length followed by the saved world
 * bytes. After that, each update adds a block made of the raw PlayerDataList bytes, an int32
 * action count, and 80 bytes per input action. ReplayPlayer reads the same sequence:
 * readInitialWorld once, then update once per step until update returns false at end of file.
 * Structs are copied as raw memory, so their layouts must match between recording and playback.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class ReplayRecorder : IDisposable {
    private FileStream outputFile;
    /// <summary>
    /// A single-element array, so that the struct can be pinned with fixed and copied out as raw
    /// bytes.
    /// </summary>
    PlayerDataList[] playerDataList = { new PlayerDataList() };
    InputAction[] unboxed = new InputAction[256];
    /// <summary>
    /// Shared scratch space for both writes. It only ever grows: 300 actions need 24000 bytes,
    /// which exceeds the 20480 here and forces a reallocation.
    /// </summary>
    byte[] buffer = new byte[1024*20];

    public ReplayRecorder(World world) {
        Directory.CreateDirectory(Constants.replaysFolder);
        string fileName = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".bin";
        outputFile = File.OpenWrite(Path.Join(Constants.replaysFolder, fileName));
        byte[] initialWorld = world.save();
        // The length prefix tells the player how many of the following bytes belong to the world.
        outputFile.Write(BitConverter.GetBytes(initialWorld.Length)); // not trusting the native layout to deserialize in order
        outputFile.Write(initialWorld);
    }

    public unsafe void update(World world, List<BoxStruct<InputAction>> inputActions) {
        if (buffer.Length < sizeof(PlayerDataList)) buffer = new byte[sizeof(PlayerDataList)];
        playerDataList[0] = world.data.players;
        fixed (PlayerDataList* p1 = playerDataList) {
            fixed (byte* p2 = buffer) {
                NativeFuncs.memcpy((IntPtr)p2, (IntPtr)p1, sizeof(PlayerDataList));
            }   
        }
        outputFile.Write(buffer, 0, sizeof(PlayerDataList));
        outputFile.Write(BitConverter.GetBytes(inputActions.Count));
        if (unboxed.Length < inputActions.Count) unboxed = new InputAction[inputActions.Count];
        if (buffer.Length < inputActions.Count * 80) buffer = new byte[inputActions.Count * 80];
        // Copies the actions out of their boxes into one contiguous array, so that a single memcpy
        // can serialise them all.
        for (int i = 0; i < inputActions.Count; i++) unboxed[i] = inputActions[i].v;
        fixed (InputAction* p1 = unboxed) {
            fixed (byte* p2 = buffer) {
                NativeFuncs.memcpy((IntPtr)p2, (IntPtr)p1, inputActions.Count * 80);
            }   
        }
        outputFile.Write(buffer, 0, inputActions.Count * 80);
    }

    public void Dispose() {
        outputFile.Dispose();
    }
}

public class ReplayPlayer : IDisposable {
    private FileStream replayFile;
    private byte[] tempBuffer = new byte[1024*20];
    
    /// <summary>
    /// Public pin targets reused for every record. action[0] is overwritten for each action and
    /// copied into a new box before the next one is read.
    /// </summary>
    public PlayerDataList[] playerDataList = { new PlayerDataList() };
    public InputAction[] action = { default };

    public ReplayPlayer(string path) {
        replayFile = File.OpenRead(path);
    }

    public void readInitialWorld(World world) {
        SUtil.ReleaseAssert(read(4) == 4);
        int initialWorldLength = BitConverter.ToInt32(tempBuffer);
        // The buffer is replaced to fit the world exactly; later calls to read grow it again
        // whenever a record needs more room.
        tempBuffer = new byte[initialWorldLength];
        SUtil.ReleaseAssert(read(initialWorldLength) == initialWorldLength);
        world.load(tempBuffer);
    }

    public unsafe bool update(World world, List<BoxStruct<InputAction>> inputActions) {
        int bytesRead = read(sizeof(PlayerDataList));
        // Zero bytes at a record boundary marks the clean end of the replay, while a partial
        // record fails the assert below.
        if (bytesRead == 0) return false;
        SUtil.ReleaseAssert(bytesRead == sizeof(PlayerDataList));
        fixed (byte* p1 = tempBuffer) {
            fixed (PlayerDataList* p2 = playerDataList) {
                NativeFuncs.memcpy((IntPtr)p2, (IntPtr)p1, sizeof(PlayerDataList));
            }   
        }
        // do not override local spectator
        for (int i = 0; i < 32; i++) {
            PlayerData newPlayerData = playerDataList[0].get(i);
            if (newPlayerData.id != Constants.spectatorGuid) world.data.players.set(i, newPlayerData);
        }

        SUtil.ReleaseAssert(read(4) == 4);
        int inputCount = BitConverter.ToInt32(tempBuffer);
        for (int i = 0; i < inputCount; i++) {
            SUtil.ReleaseAssert(read(80) == 80);
            
            fixed (byte* p1 = tempBuffer) {
                fixed (InputAction* p2 = action) {
                    NativeFuncs.memcpy((IntPtr)p2, (IntPtr)p1, 80);
                }
            }
            inputActions.Add(new BoxStruct<InputAction>(action[0]));   
        }
        
        return true;
    }

    /// <summary>
    /// FileStream.Read can return fewer bytes than requested. Callers compare the result with count
    /// themselves.
    /// </summary>
    private int read(int count) {
        if (tempBuffer.Length < count) tempBuffer = new byte[count];
        return replayFile.Read(tempBuffer, 0, count);
    }

    public void Dispose() {
        replayFile.Dispose();
    }
}
