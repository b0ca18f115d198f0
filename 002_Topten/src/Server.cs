/*
 * Hosts a multiplayer session on top of the base update driver. Each host frame, update gathers
 * player data and input actions from the host and from each client's latest packet, applies them
 * and steps the world. It saves a world dump when one is requested, then runs updateLoopBody. That
 * body drains both poll groups and admits pending connections once they authenticate, or times
 * them out. At most every 32 ms it sends every client a status packet, plus the newest dump split
 * into checksummed chunks. When all clients report loading the last dump, newDumpRequested is set
 * and the next update saves a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

public partial class Server : NetworkManager
{
  /// <summary>
  /// Per-client state. lastReceivedPacket is overwritten by each valid packet from that connection,
  /// so only the newest input and player data are kept.
  /// </summary>
  class ClientData
  {
    public ConnectionId connectionId;
    public long lastMessageReceivedMs = -1;
    /// <summary>
    /// Index of the world dump last sent to this client; when it equals packetIndex, the current
    /// chunks are not sent again.
    /// </summary>
    public uint lastWorldPacketSentIndex = 0;
    public ClientToServerPacket lastReceivedPacket = new ClientToServerPacket();
    /// <summary>
    /// Highest action sequence number already included in the latest dump; copied from
    /// lastActionReceivedByServerIndex whenever a dump is saved.
    /// </summary>
    public int lastActionProcessedByServerIndex = 0;
    public int lastActionReceivedByServerIndex = 0;
  }

  /// <summary>
  /// A connection that has been accepted but is not yet a client. Steam connections wait here until
  /// they send the session secret, while GNS ones arrive with skipAuth already set.
  /// </summary>
  class PendingConnection
  {
    public ConnectionId connectionId;
    public long connectionTimeMs;
    public bool skipAuth;
  }

  private const int UNRELIABLE_LANE = 0;
  private const int RELIABLE_LANE = 1;

  // shared (between worker and main threads)
  PlayerDataList lastPlayerDataList;

  // DO NOT SHARE:
  private const long updateIntervalMs = 32;
  private const long authTimeoutMs = 10000;
  bool newDumpRequested = false;
  byte[] lastDump = null;

  /// <summary>
  /// Starting far in the past lets the first update with no clients save a dump at once: at time 0
  /// the difference is 10000, above the 2000 ms threshold.
  /// </summary>
  long lastDumpTimeMs = -10000;
  object mutex = new object();

  List<PendingConnection> pendingConnections = new List<PendingConnection>();
  List<ClientData> clients = new List<ClientData>();
  List<BoxStruct<InputAction>> mergedInputActions = new List<BoxStruct<InputAction>>();

  ListenSocket steamListenSocket = ListenSocket.Invalid;
  PollGroup steamPollGroup = PollGroup.Invalid;
  ListenSocket gnsListenSocket = ListenSocket.Invalid;
  PollGroup gnsPollGroup = PollGroup.Invalid;
  IntPtr[] messagePtrs = new IntPtr[265];
  PollGroup[] pollGroups = new PollGroup[2];

  byte[] worldData = null;
  List<PacketChunk> worldPackets = null;
  /// <summary>
  /// Numbers each world dump. It is incremented before splitting, so every dump's chunks carry a
  /// new index.
  /// </summary>
  uint packetIndex = 0;

  long lastSendStartTimeMs = 0;
  ulong serverToClientPacketIndex = 1;

  ulong lastKnownServerTick = 0;

  // random secret for this session, sent only through Steam P2P encrypted tunnels
  byte[] authSecret = new byte[Constants.MULTIPLAYER_AUTH_KEY_LENGTH];

  public Server() : base()
  {
    Debug.Log("Server is running...");

    loopStart();
  }

  ClientData getClientByConnectionId(ConnectionId connectionId)
  {
    foreach (var client in clients)
    {
      if (client.connectionId == connectionId)
        return client;
    }

    return null;
  }

  public int connectedClientCount
  {
    get
    {
      lock (clients) return clients.Count;
    }
  }

  public struct ClientLagInfo
  {
    public string name;
    public ulong ticksBehind;
  }

  public List<ClientLagInfo> getClientLagSnapshot(ulong serverTick)
  {
    var result = new List<ClientLagInfo>();
    lock (clients)
    {
      foreach (var client in clients)
      {
        ulong clientTick = client.lastReceivedPacket.clientCurrentTick;
        // Clamped at zero so a client reporting a tick ahead of the server does not wrap the
        // unsigned difference: server 100 and client 90 give 10, while client 105 gives 0.
        ulong lag = serverTick > clientTick ? (serverTick - clientTick) : 0;
        result.Add(new ClientLagInfo { name = client.lastReceivedPacket.playerData.getName(), ticksBehind = lag });
      }
    }
    return result;
  }

  // used for the host
  public override void update(World world, InputActionManager inputActionManager)
  {
    lock (mutex)
    {
      // Stored under mutex; updateLoopBody copies the basic player data from it under the same
      // lock.
      lastPlayerDataList = world.data.players;
    }

    // local player
    PlayerData localPlayer = new PlayerData(PiperMain.p.game.playerId, PiperMain.p.game.playerName, PiperMain.p.game.playerObject);
    updatePlayerData(world, localPlayer);
    loadAllocatorStateIfNeeded(world);

    foreach (var input in inputActionManager.myInputActions)
      mergedInputActions.Add(input);
    inputActionManager.myInputActions.Clear();

    lock (clients)
    {
      foreach (var client in clients)
      {
        // Skipped while the last packet carries the empty id, which keeps such clients out of the
        // player table.
        if (client.lastReceivedPacket.playerData.id == NetUid.Empty)
          continue;

        updatePlayerData(world, client.lastReceivedPacket.playerData);
        for (int j = 0; j < ClientToServerPacket.maxActions; j++)
        {
          var input = client.lastReceivedPacket[j];

          // if we hit an invalid inputAction, it means we've read all the valid input actions.
          if (input.type == InputActionType.Invalid)
            break;

          // A packet can repeat actions already taken, so only sequence numbers above the last one
          // seen are merged. With last seen 5 and a packet holding 4, 5, 6, 7, only 6 and 7 are
          // added and the mark becomes 7.
          if (input.sequenceNumber > client.lastActionReceivedByServerIndex)
          {
            client.lastActionReceivedByServerIndex = input.sequenceNumber;
            mergedInputActions.Add(new BoxStruct<InputAction>(input));
          }
        }
      }
    }

    // Host actions and all clients' new actions are applied and recorded together before the world
    // steps; the list is then emptied for the next frame.
    InputActionManager.apply(world, mergedInputActions);

    if (PiperMain.p.game.replayRecorder != null)
      PiperMain.p.game.replayRecorder.update(world, mergedInputActions);

    mergedInputActions.Clear();


    world.update();

    lastKnownServerTick = world.data.currentTick;

    // lets request a world dump when requested, or when we're not hosting or have no clients for a while (to save cpu)
    long nowMs = getTimeMs();
    long diffMs = nowMs - lastDumpTimeMs;
    // A dump is saved when every client has loaded the last one, or every 2000 ms while nobody is
    // connected.
    if (newDumpRequested || (clients.Count == 0 && diffMs > 2000))
    {
      lastDumpTimeMs = nowMs;

      byte[] result = world.save();

      lock (mutex)
      {
        lock (clients)
        {
          // Marks which of each client's actions are included in this dump, so the chunks can
          // report that to the client.
          foreach (var client in clients)
            client.lastActionProcessedByServerIndex = client.lastActionReceivedByServerIndex;

          lastDump = result;
        }

      }
      newDumpRequested = false;
    }

    updateLoopBody();
  }

  /// <summary>
  /// Splits data into chunks of at most maxPacketSize bytes, each a PacketChunkHeader followed by
  /// part of the data and then a CRC. With a per-chunk payload of C bytes, data of 2.5C gives count
  /// 2, rounded up to 3, with parts of C, C and 0.5C. Empty data gives no chunks.
  /// </summary>
  unsafe List<PacketChunk> dataToPackets(byte[] dataBytes, uint packetIndex)
  {
    int headerSize = Marshal.SizeOf<PacketChunkHeader>();
    int chunkSize = PacketChunk.maxPacketSize - headerSize;
    int count = dataBytes.Length / chunkSize;
    if (count * chunkSize < dataBytes.Length)
      count++;

    List<PacketChunk> result = new List<PacketChunk>(count);
    for (int id = 0; id < count; id++)
    {
      int start = id * chunkSize;
      int end = Math.Min(start + chunkSize, dataBytes.Length);
      int thisPartSize = end - start;

      PacketChunk piece = new PacketChunk(thisPartSize + headerSize);
      var newBytes = piece.bytes;
      fixed (void* dataPtr = &newBytes.GetPinnableReference())
      {
        PacketChunkHeader* header = (PacketChunkHeader*)dataPtr;

        header->partIndex = (ushort)id;
        header->partCountTotal = (ushort)count;
        header->packetIndex = packetIndex;
      }

      newBytes = new Span<byte>(dataBytes, start, thisPartSize);

      newBytes.CopyTo(piece.bytes.Slice(headerSize, thisPartSize));

      // This checksum is recomputed before each send, because the send loop rewrites header fields
      // per client.
      piece.addChecksum();

      if (!piece.checkValid())
        throw new Exception();

      result.Add(piece);
    }

    return result;
  }

  void loopStart()
  {
    // start listening on GNS (always available - loopback + internet listener)
    gnsListenSocket = NetworkingBackend.gns.createListenSocketIP(1337);
    gnsPollGroup = NetworkingBackend.gns.createPollGroup();
    Debug.Log("GNS listening on port 1337");

    // start listening on Steam P2P if available
    if (SteamManagerStatic.initialized)
    {
      steamListenSocket = NetworkingBackend.steam.createListenSocketP2P(1337);
      steamPollGroup = NetworkingBackend.steam.createPollGroup();

      // generate random secret for this session - only shared via Steam P2P encrypted tunnels
      using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
      {
        rng.GetBytes(authSecret);
      }

      // encode as base64 with '/' replaced so it fits in the connect path
      // note that we also need to url-escape it later on, but the steam callback does that for us.
      string authSecretStr = Convert.ToBase64String(authSecret);
      authSecretStr = authSecretStr.Replace('/', '_');

      // The rich presence connect string carries the host's Steam id and the secret; a Steam
      // connection is admitted only after it sends these secret bytes back.
      string connectionString = $"+connect steamNetP2P://{Steamworks.SteamUser.GetSteamID()}/{authSecretStr}";
      Steamworks.SteamFriends.SetRichPresence("connect", connectionString);
      Debug.Log("Steam P2P listening, connect string = " + connectionString);
    }

    pollGroups[0] = gnsPollGroup;
    // The Steam entry stays Invalid when Steam is not initialized, and updateLoopBody skips it.
    pollGroups[1] = steamPollGroup;

    NetworkingBackend.connectionStatusChanged += connectionStatusChangedCallback;
  }

  void connectionStatusChangedCallback(ConnectionStatusChangedEvent data)
  {
    Debug.Log("Connection status change: " + data.newState.ToString());

    bool comingFromSteam = !steamListenSocket.isInvalid && data.listenSocket == steamListenSocket;
    bool comingFromGns = !gnsListenSocket.isInvalid && data.listenSocket == gnsListenSocket;
    // Each event must come from exactly one of the two listen sockets.
    SUtil.ReleaseAssert(comingFromSteam != comingFromGns);

    if (data.oldState == ConnectionState.None && data.newState == ConnectionState.Connecting)
    {
      Debug.Log("Client connected!");

      NetworkingBackend.acceptConnection(data.connection);

      PollGroup pollGroup = comingFromSteam ? steamPollGroup : gnsPollGroup;
      NetworkingBackend.setConnectionPollGroup(data.connection, pollGroup);
      NetworkingBackend.configureConnectionLanes(data.connection,
                                                 2, // N lanes
                                                 new int[] { UNRELIABLE_LANE, RELIABLE_LANE }, // priority
                                                 new ushort[] { 1, 1 }); // weight
      // lane 0 is used for world updates --> highest priority (0) but unreliable (there is lots of world data)
      // lane 1 is used for reliable messages --> lower priority (1) but reliable (there is not lots of reliable world data)

      Debug.Log("Client connection accepted, waiting for auth (skipAuth=" + comingFromGns + ")");
      // GNS connections are admitted on the next loop without a secret; Steam ones have
      // authTimeoutMs (10 s) to send it.
      pendingConnections.Add(new PendingConnection { connectionId = data.connection, connectionTimeMs = getTimeMs(), skipAuth = comingFromGns });
    }
    else if (data.newState == ConnectionState.ClosedByPeer || data.newState == ConnectionState.ProblemDetectedLocally)
    {
      // Only admitted clients are looked up here, so a pending connection that closes only logs.
      ClientData client = getClientByConnectionId(data.connection);

      if (client == null)
      {
        Debug.Log("Connection not found!");
      }
      else
      {
        Debug.Log("Client disconnected! " + data.newState.ToString());
        NetworkingBackend.closeConnection(data.connection, "client disconnected");
        clients.Remove(client);
      }
    }
  }

  public override void Dispose()
  {
    loopEnd();
  }

  void loopEnd()
  {
    NetworkingBackend.connectionStatusChanged -= connectionStatusChangedCallback;

    foreach (ClientData client in clients)
    {
      NetworkingBackend.closeConnection(client.connectionId, "server stopped");
    }

    // Each handle is reset to Invalid after release, so a repeated call releases nothing twice.
    if (!steamPollGroup.isInvalid)
    {
      NetworkingBackend.destroyPollGroup(steamPollGroup);
      steamPollGroup = PollGroup.Invalid;
    }
    if (!gnsPollGroup.isInvalid)
    {
      NetworkingBackend.destroyPollGroup(gnsPollGroup);
      gnsPollGroup = PollGroup.Invalid;
    }
    if (!steamListenSocket.isInvalid)
    {
      NetworkingBackend.closeListenSocket(steamListenSocket);
      steamListenSocket = ListenSocket.Invalid;
      // Clears the connect string that loopStart published.
      Steamworks.SteamFriends.SetRichPresence("connect", null);
    }
    if (!gnsListenSocket.isInvalid)
    {
      NetworkingBackend.closeListenSocket(gnsListenSocket);
      gnsListenSocket = ListenSocket.Invalid;
    }

    Debug.Log("SERVER worker stopped");
  }

  unsafe void updateLoopBody()
  {
    long nowMs = getTimeMs();

    foreach (var pollGroup in pollGroups)
    {
      if (pollGroup.isInvalid)
        continue;

      // Each received message is copied into a managed buffer and released at once, and its
      // pointer slot is cleared.
      int n = NetworkingBackend.receiveMessagesOnPollGroup(pollGroup, messagePtrs);
      for (int i = 0; i < n; i++)
      {
        NetworkingBackend.readMessage(pollGroup.type, messagePtrs[i], out var buffer, out var length, out var sender);
        NetworkingBackend.releaseMessage(pollGroup.type, messagePtrs[i]);
        messagePtrs[i] = IntPtr.Zero;

        // the only message of a pending connection is its auth secret
        PendingConnection pending = pendingConnections.Find(p => p.connectionId == sender);
        if (pending != null)
        {
          // Only a message exactly as long as the secret and holding the same bytes authenticates.
          // Any other message from a pending connection is dropped, and the connection keeps
          // waiting.
          if (length == authSecret.Length && authSecret.AsSpan().SequenceEqual(buffer))
            pending.skipAuth = true;
          continue;
        }

        ClientData client = getClientByConnectionId(sender);
        // Drops messages from unknown connections and messages too short to hold a client packet
        // plus its four CRC bytes.
        if (client == null || length < sizeof(ClientToServerPacket) + 4)
          continue;

        var packet = new PacketChunk(buffer);
        if (!packet.checkValid() || packet.getPacketType() != PacketType.ClientToServer)
          continue;

        fixed (byte* bufferPtr = buffer)
        {
          // The whole packet struct is copied from the start of the buffer, replacing the previous
          // one.
          client.lastReceivedPacket = *(ClientToServerPacket*)bufferPtr;
        }
        client.lastMessageReceivedMs = nowMs;
      }
    }

    // RemoveAt(i--) keeps the index pointing at the next entry. Entries still within the timeout
    // hit continue and stay in the list.
    for (int i = 0; i < pendingConnections.Count; i++)
    {
      PendingConnection pending = pendingConnections[i];
      if (pending.skipAuth)
      {
        Debug.Log("Client joined");
        lock (clients) clients.Add(new ClientData { connectionId = pending.connectionId });
      }
      else if (nowMs - pending.connectionTimeMs > authTimeoutMs)
      {
        Debug.Log("Client auth timed out");
        NetworkingBackend.closeConnection(pending.connectionId, "auth timeout");
      }
      else
      {
        continue;
      }
      pendingConnections.RemoveAt(i--);
    }

    // Sending runs at most once per updateIntervalMs (32 ms), while receiving and admission run on
    // every call.
    if (nowMs - lastSendStartTimeMs < updateIntervalMs)
      return;
    lastSendStartTimeMs = nowMs;

    BasicPlayerDataList playerDataList = default;
    lock (mutex)
    {
      // A new dump is taken once and split right away. worldPackets then stays until the next
      // dump, so clients that join later receive the same chunks.
      if (lastDump != null)
      {
        worldData = lastDump;
        lastDump = null;
        worldPackets = dataToPackets(worldData, ++packetIndex);
      }

      for (int i = 0; i < Constants.MAX_PLAYER_COUNT; i++)
        playerDataList.set(i, lastPlayerDataList.get(i).basicData);
    }

    // a new world dump is made once every client has loaded the last one it was sent
    bool allClientsLoadedLastWorld = true;
    lock (clients)
    {
      foreach (var client in clients)
      {
        // Every client gets a status packet on each send pass, carrying its own action
        // acknowledgement along with the shared tick and player list.
        var packet = new PacketChunk(sizeof(ServerToClientPacket));
        fixed (byte* packetPtr = &packet.bytes.GetPinnableReference())
        {
          *(ServerToClientPacket*)packetPtr = new ServerToClientPacket
          {
            packetType = PacketType.ServerToClient,
            packetIndex = serverToClientPacketIndex,
            lastActionReceivedByServerIndex = client.lastActionReceivedByServerIndex,
            playerDataList = playerDataList,
            serverCurrentTick = lastKnownServerTick
          };
        }
        packet.addChecksum();
        sendPacket(client.connectionId, packet);

        // The full set of chunks goes out once per dump per client; a client that joins later gets
        // the current dump on its first pass.
        if (worldPackets != null && client.lastWorldPacketSentIndex != packetIndex)
        {
          foreach (var chunk in worldPackets)
          {
            fixed (byte* chunkPtr = &chunk.bytes.GetPinnableReference())
            {
              PacketChunkHeader* header = (PacketChunkHeader*)chunkPtr;
              // The chunks are shared between clients, so these per-client header fields are
              // rewritten and the CRC recomputed before every send.
              header->packetType = PacketType.Chunk;
              header->lastActionProcessedByServerIndex = client.lastActionProcessedByServerIndex;
            }
            chunk.addChecksum();
            sendPacket(client.connectionId, chunk);
          }
          client.lastWorldPacketSentIndex = packetIndex;
        }

        // Compares the dump index the client reports having loaded with the one last sent to it.
        if (client.lastReceivedPacket.lastWorldPacketIndex != client.lastWorldPacketSentIndex)
          allClientsLoadedLastWorld = false;
      }

      if (clients.Count > 0 && allClientsLoadedLastWorld)
        newDumpRequested = true;
    }

    serverToClientPacketIndex++;
  }

  void sendPacket(ConnectionId connection, PacketChunk packet)
  {
    // The message length is the payload plus the four CRC bytes, and every packet goes on the
    // unreliable lane without Nagle delay.
    var msg = NetworkingBackend.allocateMessage(connection.type, packet.allBytesTuple.Item2);
    msg.writeData(packet.allBytesTuple.Item1, packet.allBytesTuple.Item2);
    msg.flags = PacketFlags.NoNagle;
    msg.connection = connection;
    msg.lane = UNRELIABLE_LANE;
    NetworkingBackend.sendMessage(msg);
  }
}
