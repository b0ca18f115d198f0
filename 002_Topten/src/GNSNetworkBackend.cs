/*
 * Implements the non-Steam networking backend on the GameNetworkingSockets native API and is
 * installed as NetworkingBackend.gns by init. setup starts the library, keeps its sockets and
 * utils interface pointers for every later call, registers a static status callback that maps
 * native states into ConnectionStatusChangedEvent for NetworkingBackend, and sets global buffer
 * and rate limits. Methods that take a handle first assert it belongs to the NonSteam backend,
 * then pass its native value. Messages live in native memory: allocateMessage creates them,
 * sendMessage hands them to the library, and received ones are copied by readMessage and must be
 * freed with releaseMessage. cleanup shuts the library down and zeroes the pointers, after which
 * runCallbacks does nothing.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using AOT;
using GameNetworkingSockets;

public class GNSNetworkBackend {
	private nint sockets;
	private nint utils;

	/// <summary>
	/// Held in a static field so the garbage collector does not reclaim the delegate while native
	/// code holds its function pointer.
	/// </summary>
	private static GameNetworkingSockets.FnSteamNetConnectionStatusChanged statusChangedDelegate;
	
	public static void init() {
		NetworkingBackend.gns = new GNSNetworkBackend();
		NetworkingBackend.gns.setup();
	}

	/// <summary>
	/// States with no matching case, for example the library's own internal states, map to
	/// ConnectionState.Other.
	/// </summary>
	private static ConnectionState mapState(ESteamNetworkingConnectionState s) {
		switch (s) {
			case ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_None:
				return ConnectionState.None;
			case ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connecting:
				return ConnectionState.Connecting;
			case ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_FindingRoute:
				return ConnectionState.FindingRoute;
			case ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connected:
				return ConnectionState.Connected;
			case ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_ClosedByPeer:
				return ConnectionState.ClosedByPeer;
			case ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_ProblemDetectedLocally:
				return ConnectionState.ProblemDetectedLocally;
			default:
				return ConnectionState.Other;
		}
	}

	/// <summary>
	/// Marks the static method as a native callback target, which AOT runtimes need for reverse
	/// P/Invoke.
	/// </summary>
	[MonoPInvokeCallback(typeof(FnSteamNetConnectionStatusChanged))]
	private static unsafe void onConnectionStatusChanged(nint pCallback) {
		// The native struct is copied by value before the event is built from it.
		SteamNetConnectionStatusChangedCallback_t param = *(SteamNetConnectionStatusChangedCallback_t*)pCallback;
		var ev = new ConnectionStatusChangedEvent() {
			BackendType = NetworkingBackendType.NonSteam,
			connection = new ConnectionId(param.m_hConn),
			listenSocket = (param.m_info.m_hListenSocket == HSteamListenSocket.Invalid) ? ListenSocket.Invalid : new ListenSocket(param.m_info.m_hListenSocket),
			oldState = mapState(param.m_eOldState),
			newState = mapState(param.m_info.m_eState)
		};
		NetworkingBackend.fireConnectionStatusChanged(ev);
	}

	public void setup() {
		// Allocate memory for error message buffer
		nint errMsg = Marshal.AllocHGlobal(1024);
		// The error buffer is freed in finally, so it is released even when init fails and throws.
		try {
			bool result = GameNetworkingSocketsNative.GameNetworkingSockets_Init(IntPtr.Zero, errMsg);
			if (!result) {
				string errorMessage = Marshal.PtrToStringAnsi(errMsg);
				throw new Exception("GameNetworkingSockets_Init failed: " + errorMessage);
			}
		} finally {
			Marshal.FreeHGlobal(errMsg);
		}
		
		sockets = GameNetworkingSocketsNative.SteamAPI_SteamNetworkingSockets_v009();
		utils = GameNetworkingSocketsNative.SteamAPI_SteamNetworkingUtils_v003();

		// must keep alive
		statusChangedDelegate = onConnectionStatusChanged;
		GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingUtils_SetGlobalCallback_SteamNetConnectionStatusChanged(utils, statusChangedDelegate);

		{
			// Both buffers are 100 MiB (104,857,600 bytes), and the same 256 KiB value is passed
			// as both minimum and maximum send rate, fixing the rate in bytes per second.
			int sendBufferSize = 100 * 1024 * 1024;
			int sendLaneSize = 256 * 1024;
			int recvBufferSize = 100 * 1024 * 1024;
			setGlobalConfigInt(ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_SendBufferSize, sendBufferSize);
			setGlobalConfigInt(ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_SendRateMin, sendLaneSize);
			setGlobalConfigInt(ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_SendRateMax, sendLaneSize);
			setGlobalConfigInt(ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_RecvBufferSize, recvBufferSize);
			// Caps how many received messages can be queued before new ones are dropped.
			setGlobalConfigInt(ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_RecvBufferMessages, 10000);
		}
		
	}

	public void cleanup() {
		GameNetworkingSocketsNative.GameNetworkingSockets_Kill();
		statusChangedDelegate = null;
		sockets = IntPtr.Zero;
		utils = IntPtr.Zero;
	}

	public unsafe void runCallbacks() {
		if (sockets != IntPtr.Zero) GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_RunCallbacks(sockets);
	}

	public ListenSocket createListenSocketIP(ushort port) {
		unsafe {
			SteamNetworkingIPAddr addr = default;
			// The address is cleared and only the port is set, so the socket is not bound to one
			// specific address.
			GameNetworkingSocketsNative.SteamAPI_SteamNetworkingIPAddr_Clear(ref addr);
			addr.m_port = port;
			return new ListenSocket(GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_CreateListenSocketIP(sockets, ref addr, 0, IntPtr.Zero));
		}
	}

	public PollGroup createPollGroup() {
		return new PollGroup(GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_CreatePollGroup(sockets));
	}

	public ClientConnection connectByIP(string addressString, ushort port) {
		unsafe {
			// Takes the first IPv4 result; First throws when the name resolves only to non-IPv4
			// addresses.
			IPAddress ip = Dns.GetHostAddresses(addressString).First(static x => x.AddressFamily == AddressFamily.InterNetwork);
			byte[] bytes = ip.GetAddressBytes();
			// GetAddressBytes gives network order, so on a little-endian machine reversing the
			// bytes puts the first octet of a.b.c.d in the high byte of the host-order uint that
			// SetIPv4 expects.
			Array.Reverse(bytes);
			uint ipAddress = BitConverter.ToUInt32(bytes, 0);
			SteamNetworkingIPAddr addr = default;
			GameNetworkingSocketsNative.SteamAPI_SteamNetworkingIPAddr_SetIPv4(ref addr, ipAddress, port);
			return new ClientConnection(GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_ConnectByIPAddress(sockets, ref addr, 0, IntPtr.Zero));
		}
	}

	public void closeListenSocket(ListenSocket s) {
		SUtil.ReleaseAssert(s.type == NetworkingBackendType.NonSteam);
		GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_CloseListenSocket(sockets, s.gnsListen);
	}

	public void destroyPollGroup(PollGroup g) {
		SUtil.ReleaseAssert(g.type == NetworkingBackendType.NonSteam);
		GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_DestroyPollGroup(sockets, g.gnsPoll);
	}

	public void closeConnection(ConnectionId c, string reason) {
		SUtil.ReleaseAssert(c.type == NetworkingBackendType.NonSteam);
		GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_CloseConnection(sockets, c.gnsConnection, 0, reason, false);
	}
	
	public void closeClientConnection(ClientConnection c, string reason) {
		SUtil.ReleaseAssert(c.type == NetworkingBackendType.NonSteam);
		GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_CloseConnection(sockets, c.gnsConn, 0, reason, false);
	}

	public void acceptConnection(ConnectionId c) {
		SUtil.ReleaseAssert(c.type == NetworkingBackendType.NonSteam);
		var result = GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_AcceptConnection(sockets, c.gnsConnection);
		// A failed accept stops via the release assert instead of returning an error.
		SUtil.ReleaseAssert(result == EResult.k_EResultOK, "acceptConnection failed: " + result);
	}

	public void setConnectionPollGroup(ConnectionId c, PollGroup g) {
		SUtil.ReleaseAssert(c.type == NetworkingBackendType.NonSteam && g.type == NetworkingBackendType.NonSteam);
		GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_SetConnectionPollGroup(sockets, c.gnsConnection, g.gnsPoll);
	}

	public void configureConnectionLanes(ConnectionId c, int nLanes, int[] lanePriorities, ushort[] laneWeights) {
		SUtil.ReleaseAssert(c.type == NetworkingBackendType.NonSteam);
		var result = GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_ConfigureConnectionLanes(sockets, c.gnsConnection, nLanes, lanePriorities, laneWeights);
		SUtil.ReleaseAssert(result == EResult.k_EResultOK, "configureConnectionLanes failed: " + result);
	}

	/// <summary>
	/// Fills at most outMessages.Length slots and returns how many were written; each returned
	/// message must be released.
	/// </summary>
	public int receiveMessagesOnPollGroup(PollGroup g, nint[] outMessages) {
		SUtil.ReleaseAssert(g.type == NetworkingBackendType.NonSteam);
		return GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_ReceiveMessagesOnPollGroup(sockets, g.gnsPoll, outMessages, outMessages.Length);
	}

	public int receiveMessagesOnConnection(ClientConnection c, nint[] outMessages) {
		SUtil.ReleaseAssert(c.type == NetworkingBackendType.NonSteam);
		return GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_ReceiveMessagesOnConnection(sockets, c.gnsConn, outMessages, outMessages.Length);
	}

	public unsafe void readMessage(nint msgPtr, out byte[] buffer, out int length, out ConnectionId sender) {
		var msg = (SteamNetworkingMessage_t*) msgPtr;
		// m_cbSize bytes are copied into a new managed array, so length always equals
		// buffer.Length.
		buffer = new byte[msg->m_cbSize];
		fixed (byte* p = buffer) {
			NativeFuncs.memcpy((nint) p, msg->m_pData, msg->m_cbSize);
		}
		length = msg->m_cbSize;
		sender = new ConnectionId(msg->m_conn);
	}

	public void releaseMessage(nint msgPtr) {
		GameNetworkingSocketsNative.SteamAPI_SteamNetworkingMessage_t_Release(msgPtr);
	}
	
	public MessageWrapper allocateMessage(int length) {
		return new MessageWrapper() {
			type = NetworkingBackendType.NonSteam,
			msgPtr = GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingUtils_AllocateMessage(utils, length)
		};
	}

	public void sendMessages(MessageWrapper[] messages) {
		// Handles are unwrapped into one native array so the whole batch goes out in a single
		// call.
		var gnsMsgs = new nint[messages.Length];
		for (int i = 0; i < messages.Length; i ++) {
			SUtil.ReleaseAssert(messages[i].type == NetworkingBackendType.NonSteam);
			gnsMsgs[i] = messages[i].msgPtr;
		}
		var outmsgNumbers = new long[messages.Length];
		GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_SendMessages(sockets, messages.Length, gnsMsgs, outmsgNumbers);
	}

	public void sendMessage(MessageWrapper message) {
		SUtil.ReleaseAssert(message.type== NetworkingBackendType.NonSteam);
		var outmsgNumbers = new long[1];
		GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_SendMessages(sockets, 1, new nint[]{message.msgPtr}, outmsgNumbers);
	}

	public unsafe void sendBytes(ConnectionId c, byte[] buffer, int length, int lane, PacketFlags flags) {
		SUtil.ReleaseAssert(c.type == NetworkingBackendType.NonSteam);
		var msg = allocateMessage(length);
		msg.flags = flags;
		msg.connection = c;
		msg.lane = (ushort) lane;
		// Copies exactly length bytes, so buffer must hold at least that many.
		fixed (byte* bufferPtr = buffer) {
			NativeFuncs.memcpy(msg.getDataIntPtr(), (nint) bufferPtr, length);
		}
		sendMessage(msg);
	}

	private unsafe void setGlobalConfigInt(ESteamNetworkingConfigValue key, int value) {
		// The value is boxed into an array so a pinned pointer can be passed, with global scope
		// and no target object.
		int[] arr = {value};
		fixed (int* ptr = arr) {
			GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingUtils_SetConfigValue(utils, key, ESteamNetworkingConfigScope.k_ESteamNetworkingConfig_Global, IntPtr.Zero, ESteamNetworkingConfigDataType.k_ESteamNetworkingConfig_Int32, (nint) ptr);
		}
	}
	
}
