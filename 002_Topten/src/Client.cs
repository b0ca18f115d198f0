/*
 * Keeps a multiplayer client's copy of the world in step with a server. update queues local input
 * actions, then handleReceive loads the newest reassembled world snapshot, drops actions the
 * server has acknowledged, replays the rest on top, copies in the server's player data and
 * advances the world. handleSend then rebuilds the outgoing packet, and netUpdateLoopBody sends it
 * and drains incoming messages into fields that handleReceive reads on the next update. Every
 * field touched by both the receive path and the build or load steps is read or written under
 * mutex.
 */
using System.Runtime.CompilerServices;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Steamworks;
using UnityEngine;

public partial class Client : NetworkManager {
	/// <summary>
	/// Newest fully reassembled snapshot not yet taken by handleReceive; a newer one arriving first
	/// simply replaces it.
	/// </summary>
	private ReassemblyBuffer.ReassembledPacketData lastWorldPacket = null;
	/// <summary>
	/// uint.MaxValue means no snapshot has been loaded yet; handleSend reports it to the server as
	/// 0.
	/// </summary>
	private uint lastWorldPacketLoaded = uint.MaxValue;
	private ulong latestServerTick = 0;
	private ulong lastLoadedServerTick = 0;
	private object mutex = new object();
	private ClientConnection clientConnection = ClientConnection.Invalid;
	private nint[] messagePtrs = new nint[265];
	
	private List<BoxStruct<InputAction>> lagCompensationTempActions = new List<BoxStruct<InputAction>>();
	/// <summary>
	/// Highest sequence number replayed since the last snapshot load, so each pending action is
	/// applied once per snapshot.
	/// </summary>
	private int lastActionAppliedForLagCompensationIndex = 0;
		
	private byte[] authSecret = new byte[Constants.MULTIPLAYER_AUTH_KEY_LENGTH];
	/// <summary>
	/// Resent in every outgoing packet until a ServerToClient packet acknowledges receipt.
	/// </summary>
	private List<BoxStruct<InputAction>> actionsNotYetReceivedByServer = new List<BoxStruct<InputAction>>();
	/// <summary>
	/// Kept until a snapshot header says the server has processed them, so they can be replayed
	/// over server state.
	/// </summary>
	private List<BoxStruct<InputAction>> actionsNotYetProcessedByServer = new List<BoxStruct<InputAction>>();
	/// <summary>
	/// A one-element array so the struct can be pinned with fixed and copied out as raw bytes.
	/// </summary>
	private ClientToServerPacket[] clientPacket = new ClientToServerPacket[]{default};
	
	private int lastActionReceivedByServerIndex = 0;
	private int lastActionProcessedByServerIndex = 0;
	/// <summary>
	/// Highest ServerToClient packetIndex accepted; older or duplicate packets are ignored.
	/// </summary>
	private ulong lastPlayerToServerPacketIndex = 0;
	private BasicPlayerDataList lastPlayerDataList = default;
	private ReassemblyBuffer reassemblyBuffer = new ReassemblyBuffer();

	private void handleReceive(World world) {

		ReassemblyBuffer.ReassembledPacketData topack = null;
		BasicPlayerDataList lastPlayerDataListCopy;
		int lastActionReceivedByServerIndexCopy;
		int lastActionProcessedByServerIndexCopy;

		// Takes and clears the pending snapshot and copies the acknowledgement state, then does
		// all the heavy work outside the lock.
		lock (mutex) {
			topack = lastWorldPacket;
			lastWorldPacket = null;

			lastPlayerDataListCopy = lastPlayerDataList;
			lastActionReceivedByServerIndexCopy = lastActionReceivedByServerIndex;
			lastActionProcessedByServerIndexCopy = lastActionProcessedByServerIndex;
		}

		if (topack != null) {
			// The same packet index is not loaded twice, so the world is not rewound to a snapshot
			// it already has.
			if (topack.packetIndex != lastWorldPacketLoaded) {
				world.load(topack.data);
				loadAllocatorStateIfNeeded(world);
				lastWorldPacketLoaded = topack.packetIndex;
				lastLoadedServerTick = world.data.currentTick;

				// The reset makes every still-unprocessed action replay on the fresh state: with
				// 5, 6 and 7 pending, all three are applied now, and on later frames without a new
				// snapshot the index stays 7 and none is reapplied.
				lastActionAppliedForLagCompensationIndex = 0;
			}
		}

		// cleanup actionsNotYetReceivedByServer
		{
			int i = 0;
			// The index advances only when nothing was removed, because RemoveAt shifts the next
			// element into slot i.
			while (i < actionsNotYetReceivedByServer.Count) {
				if (actionsNotYetReceivedByServer[i].v.sequenceNumber <= lastActionReceivedByServerIndexCopy) {
					actionsNotYetReceivedByServer.RemoveAt(i);
				}
				else i++;
			}
		}
		
		// cleanup actionsNotYetProcessedByServer
		{
			int i = 0;
			while (i < actionsNotYetProcessedByServer.Count) {
				if (actionsNotYetProcessedByServer[i].v.sequenceNumber <= lastActionProcessedByServerIndexCopy) {
					actionsNotYetProcessedByServer.RemoveAt(i);
				}
				else i++;
			}	
		}

		// lag compensation with actionsNotYetProcessedByServer
		{
			for (int i = 0; i < actionsNotYetProcessedByServer.Count; i++) {
				var action = actionsNotYetProcessedByServer[i];
				// Only actions newer than the last replayed one are added, and each added action
				// raises the threshold.
				if (action.v.sequenceNumber > lastActionAppliedForLagCompensationIndex) {
					lagCompensationTempActions.Add(action);
					lastActionAppliedForLagCompensationIndex = action.v.sequenceNumber;
				}
			}
		}

		{
			// Server player data overwrites the basic data of each slot whose id is present in the
			// world; ids the world lacks are skipped.
			for (int i = 0; i < Constants.MAX_PLAYER_COUNT; i++) {
				BasicPlayerData playerNew = lastPlayerDataListCopy.get(i);
				int worldI = world.data.players.indexOf(playerNew.id);
				if (worldI == -1) {
					continue;
				}
				PlayerData playerOld = world.data.players.get(worldI);
				playerOld.basicData = playerNew;
				world.data.players.set(worldI, playerOld);
			}
		}

		InputActionManager.apply(world, lagCompensationTempActions);
		lagCompensationTempActions.Clear();

		// The world advances only after the snapshot load, the replay and the player data
		// overwrite, so the tick builds on the corrected state.
		world.update();

	}

	private void handleSend() {

		lock (mutex) {
			
			// Resetting the whole packet clears action slots left over from a longer earlier list.
			clientPacket[0] = default;

			clientPacket[0].packetType = PacketType.ClientToServer;

			clientPacket[0].lastWorldPacketIndex = (uint) (lastWorldPacketLoaded == uint.MaxValue ? 0 : lastWorldPacketLoaded);
			clientPacket[0].clientCurrentTick = lastLoadedServerTick;
			clientPacket[0].playerData = new PlayerData(PiperMain.p.game.playerId, PiperMain.p.game.playerName, PiperMain.p.game.playerObject);
			// At most maxActions are sent, oldest first; the rest wait until earlier ones are
			// acknowledged and removed.
			for (var i = 0; i < Math.Min(actionsNotYetReceivedByServer.Count, ClientToServerPacket.maxActions); i++) {
				clientPacket[0][i] = actionsNotYetReceivedByServer[i].v;
			}
			
		}
		
	}

	public ulong getTicksBehind() {
		// Clamped to 0 when the loaded tick is ahead of the last reported server tick, since the
		// ulong subtraction would otherwise wrap.
		return latestServerTick > lastLoadedServerTick ? latestServerTick - lastLoadedServerTick : 0;
	}

	public override void Dispose() {

		SteamFriends.SetRichPresence("connect", null);
		
		NetworkingBackend.connectionStatusChanged -= connectionStatusChangedCallback;

		Debug.Log("CLIENT worker end");
		// The handle is reset after closing, so a second Dispose does not close it again.
		if (!clientConnection.isInvalid) {
			NetworkingBackend.closeClientConnection(clientConnection, "disconnect");
			clientConnection = ClientConnection.Invalid;
		}
		
	}

	long lastSendTimeMs = 0;
	const long updateIntervalMs = 8;

	public Client(string host) {

		Debug.Log($"Connecting to {host}");

		// Fills the packet before any connection exists, so the first send never carries an unset
		// header.
		handleSend();

		if (!host.Contains("://")) { // plain ip/domain
			clientConnection = NetworkingBackend.gns.connectByIP(host, 1337);
		}
		else if (host.StartsWith("ip://")) {
			clientConnection = NetworkingBackend.gns.connectByIP(host["ip://".Length..], 1337);
		}
		else if (host.StartsWith("steamNetIp://")) {
			clientConnection = NetworkingBackend.steam.connectByIP(host["steamNetIp://".Length..], 1337);
		}
		else if (host.StartsWith("steamNetP2P://")) {
			// The form is a Steam id, a slash, then a base64 secret; base64 '/' is carried as '_'
			// so it does not break the split into exactly two parts.
			var sub = host["steamNetP2P://".Length..];
			var parts = sub.Split('/');
			SUtil.ReleaseAssert(parts.Length == 2);
			var secretBase64 = parts[1];
			// convert base64 from url friendly
			secretBase64 = secretBase64.Replace('_', '/');
			authSecret = Convert.FromBase64String(secretBase64);
			SUtil.ReleaseAssert(authSecret.Length == Constants.MULTIPLAYER_AUTH_KEY_LENGTH);
			var identity = new CSteamID(ulong.Parse(parts[0]));
			SteamNetworkingIdentity hostIdentity = default;
			hostIdentity.SetSteamID(identity);
			clientConnection = NetworkingBackend.steam.connectP2P(hostIdentity, 1337);
			Steamworks.SteamFriends.SetRichPresence("connect", $"+connect {host}");
		}
		else {
			throw new NotImplementedException();
		}

		NetworkingBackend.connectionStatusChanged += connectionStatusChangedCallback;

		playerIndex = 1;
		
	}

	private void connectionStatusChangedCallback(ConnectionStatusChangedEvent data) {
		// The status event is raised for every connection, so events for other connections are
		// ignored.
		if (data.connection != clientConnection.asConnectionId()) return;

		Debug.Log("Connection status change: " + data.newState.ToString());

		if (data.newState == ConnectionState.Connected) {
			// The host admits a Steam connection only once it has sent the secret from the join string.
			if (clientConnection.type == NetworkingBackendType.Steam) {
				var msg = NetworkingBackend.allocateMessage(clientConnection.type, authSecret.Length);
				msg.writeData(authSecret, authSecret.Length);
				msg.flags = PacketFlags.Reliable;
				msg.connection = clientConnection.asConnectionId();
				msg.lane = 0;
				NetworkingBackend.sendMessage(msg);
			}
		}
		else if (data.newState == ConnectionState.ClosedByPeer || data.newState == ConnectionState.ProblemDetectedLocally) {
			Debug.Log("Disconnected from server, continuing in singleplayer");
			// Deferred rather than immediate, since this runs inside the networking status
			// callback.
			PiperMain.p.game.GoSingleplayerDeferred();
		}
	}

	public override void update(World world, InputActionManager inputActionManager) {
		
		// Actions are queued only while a player index is assigned; the input list is cleared
		// either way, so actions made before that are dropped.
		if (allocatorContextData.playerIndex != -1) {
			for (int i = 0; i < inputActionManager.myInputActions.Count; i++) {
				actionsNotYetReceivedByServer.Add(inputActionManager.myInputActions[i]);
				actionsNotYetProcessedByServer.Add(inputActionManager.myInputActions[i]);
			}
		}
		inputActionManager.myInputActions.Clear();

		// Receive runs before send so the packet built next lists only actions still
		// unacknowledged after cleanup.
		handleReceive(world);
		handleSend();

		netUpdateLoopBody();

	}

	private unsafe void netUpdateLoopBody() {
		long curTimeMs = getTimeMs();

		{
			long dt = curTimeMs - lastSendTimeMs;
			// Sends at most once per updateIntervalMs; frames in between only receive.
			if (dt >= updateIntervalMs) {
				var data = new PacketChunk(sizeof(ClientToServerPacket));
				lock (mutex) {
					fixed (ClientToServerPacket* ptr = clientPacket) {
						Marshal.Copy((nint)ptr, data.allBytesTuple.Item1, 0, sizeof(ClientToServerPacket));
					}
				}
				data.addChecksum();
				var msg = NetworkingBackend.allocateMessage(clientConnection.type, data.allBytesTuple.Item2);
				msg.writeData(data.allBytesTuple.Item1, data.allBytesTuple.Item2);
				msg.flags = PacketFlags.NoNagle;
				msg.connection = clientConnection.asConnectionId();
				msg.lane = 0;
				NetworkingBackend.sendMessage(msg);
				lastSendTimeMs = curTimeMs;
			}
		}

		int n = NetworkingBackend.receiveMessagesOnConnection(clientConnection, messagePtrs);

		for (int i = 0; i < n; i ++) {
			
			// The payload is copied into a managed buffer, so the native message can be released
			// at once.
			NetworkingBackend.readMessage(clientConnection.type, messagePtrs[i], out var buffer, out var length, out var sender);
			NetworkingBackend.releaseMessage(clientConnection.type, messagePtrs[i]);
			messagePtrs[i] = IntPtr.Zero;

			var packet = new PacketChunk(buffer);
			
			// Messages whose checksum fails are dropped.
			if(!packet.checkValid()) continue;
			switch (packet.getPacketType()){
				case PacketType.Chunk:
					reassemblyBuffer.addPart(packet);
					// Returns non-null only once all parts of a snapshot are present;
					// lastActionProcessedByServerIndex is then read from the header of the chunk
					// that completed it.
					var popped = reassemblyBuffer.tryPopReassembled();
					if (popped != null) {
						lock (mutex) {
							lastWorldPacket = popped;
							unsafe {
								fixed (byte* packetBytes = &packet.bytes.GetPinnableReference()) {
									var pHeader = (PacketChunkHeader*) packetBytes;
									lastActionProcessedByServerIndex = pHeader->lastActionProcessedByServerIndex;
								}
							}
						}
					}
					break;
				case PacketType.ServerToClient:
					// Buffers shorter than the struct are dropped before the pointer cast.
					if (buffer.Length < sizeof(ServerToClientPacket)) break;
					fixed (byte* bufferPtr = buffer) {
						var s2c = (ServerToClientPacket*) bufferPtr;
						lock (mutex) {
							if (lastPlayerToServerPacketIndex < s2c->packetIndex) {
								lastPlayerToServerPacketIndex = s2c->packetIndex;
								lastActionReceivedByServerIndex = s2c->lastActionReceivedByServerIndex;
								lastPlayerDataList = s2c->playerDataList;
								latestServerTick = s2c->serverCurrentTick;
							}
						}
					}
					break;
			}

		}

	}

}
