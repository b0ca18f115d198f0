/*
 * Adapter from the Steamworks networking API to the game's backend-neutral types. setup registers
 * a connection-status callback, which converts Steam events into ConnectionStatusChangedEvent and
 * forwards them, and it sets global send and receive limits. The other methods wrap listen
 * sockets, poll groups, connections, lanes and messages, asserting that each handle passed in is
 * tagged Steam before reading its Steam value. Received messages are copied into managed arrays so
 * they can be released right away, and outgoing data is copied into a Steam-allocated message
 * before sending.
 */
using System;
using System.Collections.Generic;

public class SteamNetworkingBackend
{
  /// <summary>
  /// Any state not listed maps to Other.
  /// </summary>
  static ConnectionState mapState(Steamworks.ESteamNetworkingConnectionState s)
  {
    switch (s)
    {
      case Steamworks.ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_None:
        return ConnectionState.None;
      case Steamworks.ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connecting:
        return ConnectionState.Connecting;
      case Steamworks.ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_FindingRoute:
        return ConnectionState.FindingRoute;
      case Steamworks.ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connected:
        return ConnectionState.Connected;
      case Steamworks.ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_ClosedByPeer:
        return ConnectionState.ClosedByPeer;
      case Steamworks.ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_ProblemDetectedLocally:
        return ConnectionState.ProblemDetectedLocally;
      default:
        return ConnectionState.Other;
    }
  }

  void steamForwardCallback(Steamworks.SteamNetConnectionStatusChangedCallback_t data)
  {
    ConnectionStatusChangedEvent info = new ConnectionStatusChangedEvent
    {
      BackendType = NetworkingBackendType.Steam,
      connection = new ConnectionId(data.m_hConn),
      listenSocket = data.m_info.m_hListenSocket == Steamworks.HSteamListenSocket.Invalid ? ListenSocket.Invalid : new ListenSocket(data.m_info.m_hListenSocket),

      oldState = mapState(data.m_eOldState),
      newState = mapState(data.m_info.m_eState),
    };

    NetworkingBackend.fireConnectionStatusChanged(info);
  }

  /// <summary>
  /// Holds the registration; cleanup disposes it, which ends the forwarding.
  /// </summary>
  Steamworks.Callback<Steamworks.SteamNetConnectionStatusChangedCallback_t> steamCallback;

  public void setup()
  {
    Steamworks.SteamNetworkingUtils.InitRelayNetworkAccess(); // idk this is in example code in the demo code.

    steamCallback = Steamworks.Callback<Steamworks.SteamNetConnectionStatusChangedCallback_t>.Create(steamForwardCallback);

    // connection performance suffers over the relay when these settings are not set sometimes
    int hundredMB = 100 * 1024 * 1024;
    // 262144 is 256 × 1024 bytes per second, used as both the minimum and the maximum send rate,
    // so the rate is fixed.
    int quarterMB = 262144;

    setSteamConfig(Steamworks.ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_SendBufferSize, hundredMB);
    setSteamConfig(Steamworks.ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_SendRateMin, quarterMB); // 256kb/s
    setSteamConfig(Steamworks.ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_SendRateMax, quarterMB); // 256kb/s
    setSteamConfig(Steamworks.ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_RecvBufferSize, hundredMB);
    setSteamConfig(Steamworks.ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_RecvBufferMessages, 10000);
  }

  public void cleanup()
  {
    steamCallback.Dispose();
    steamCallback = null;
  }

  public ListenSocket createListenSocketIP(ushort port)
  {
    Steamworks.SteamNetworkingIPAddr addr = new();
    // Clear leaves no specific address, so only the port is set and the socket listens on that
    // port without a fixed local address.
    addr.Clear();
    addr.m_port = port;
    var socket = Steamworks.SteamNetworkingSockets.CreateListenSocketIP(ref addr, 0, null);
    return new ListenSocket(socket);
  }

  public ListenSocket createListenSocketP2P(int virtualPort)
  {
    return new ListenSocket(Steamworks.SteamNetworkingSockets.CreateListenSocketP2P(virtualPort, 0, null));
  }

  public PollGroup createPollGroup()
  {
    return new PollGroup(Steamworks.SteamNetworkingSockets.CreatePollGroup());
  }

  public ClientConnection connectByIP(string addressString, ushort port)
  {
    // First throws if the name resolves to no IPv4 address.
    System.Net.IPAddress address = System.Linq.Enumerable.First<System.Net.IPAddress>(System.Net.Dns.GetHostAddresses(addressString), x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
    byte[] addressBytes = address.GetAddressBytes();
    Array.Reverse(addressBytes);
    uint ip = BitConverter.ToUInt32(addressBytes, 0);
    Steamworks.SteamNetworkingIPAddr addr = default(Steamworks.SteamNetworkingIPAddr);
    addr.SetIPv4(ip, port);
    return new ClientConnection(Steamworks.SteamNetworkingSockets.ConnectByIPAddress(ref addr, 0, null));
  }

  public ClientConnection connectP2P(Steamworks.SteamNetworkingIdentity identity, int virtualPort)
  {
    // 0 : no options
    return new ClientConnection(Steamworks.SteamNetworkingSockets.ConnectP2P(ref identity, virtualPort, 0, null));
  }

  public void closeListenSocket(ListenSocket s)
  {
    // These wrappers assert the handle's backend tag before reading its Steam value, so a handle
    // from the other backend fails the release assert.
    SUtil.ReleaseAssert(s.type == NetworkingBackendType.Steam);
    Steamworks.SteamNetworkingSockets.CloseListenSocket(s.steamListen);
  }

  public void destroyPollGroup(PollGroup g)
  {
    SUtil.ReleaseAssert(g.type == NetworkingBackendType.Steam);
    Steamworks.SteamNetworkingSockets.DestroyPollGroup(g.steamPoll);
  }

  public void closeConnection(ConnectionId c, string reason)
  {
    SUtil.ReleaseAssert(c.type == NetworkingBackendType.Steam);
    // Linger is off, so the connection closes without waiting to flush queued data.
    Steamworks.SteamNetworkingSockets.CloseConnection(c.steamConnection, 0, reason, false);
  }

  public void closeClientConnection(ClientConnection c, string reason)
  {
    SUtil.ReleaseAssert(c.type == NetworkingBackendType.Steam);
    Steamworks.SteamNetworkingSockets.CloseConnection(c.steamConn, 0, reason, false);
  }

  public void acceptConnection(ConnectionId c)
  {
    SUtil.ReleaseAssert(c.type == NetworkingBackendType.Steam);
    var res = Steamworks.SteamNetworkingSockets.AcceptConnection(c.steamConnection);
    // A failed accept stops at a release assert that carries the result code.
    SUtil.ReleaseAssert(res == Steamworks.EResult.k_EResultOK, "acceptConnection failed: " + res);
  }

  public void setConnectionPollGroup(ConnectionId c, PollGroup g)
  {
    SUtil.ReleaseAssert(c.type == NetworkingBackendType.Steam && g.type == NetworkingBackendType.Steam);
    Steamworks.SteamNetworkingSockets.SetConnectionPollGroup(c.steamConnection, g.steamPoll);
  }

  public void configureConnectionLanes(ConnectionId c, int nLanes, int[] lanePriorities, ushort[] laneWeights)
  {
    SUtil.ReleaseAssert(c.type == NetworkingBackendType.Steam);
    Steamworks.EResult res = Steamworks.SteamNetworkingSockets.ConfigureConnectionLanes(c.steamConnection, nLanes, lanePriorities, laneWeights);
    SUtil.ReleaseAssert(res == Steamworks.EResult.k_EResultOK, "configureConnectionLanes failed: " + res);
  }

  public int receiveMessagesOnPollGroup(PollGroup g, IntPtr[] outMessages)
  {
    SUtil.ReleaseAssert(g.type == NetworkingBackendType.Steam);
    // Fills at most outMessages.Length pointers and returns how many it filled; the caller reads
    // and releases each one.
    return Steamworks.SteamNetworkingSockets.ReceiveMessagesOnPollGroup(g.steamPoll, outMessages, outMessages.Length);
  }

  public int receiveMessagesOnConnection(ClientConnection c, IntPtr[] outMessages)
  {
    SUtil.ReleaseAssert(c.type == NetworkingBackendType.Steam);
    return Steamworks.SteamNetworkingSockets.ReceiveMessagesOnConnection(c.steamConn, outMessages, outMessages.Length);
  }

  public unsafe void readMessage(System.IntPtr msgPtr, out byte[] buffer, out int length, out ConnectionId sender)
  {
    var netMessage = Steamworks.SteamNetworkingMessage_t.FromIntPtr(msgPtr);
    // Copies m_cbSize bytes out of the native message, so the returned buffer stays valid after
    // releaseMessage.
    buffer = new byte[netMessage.m_cbSize];
    fixed (byte* dest = buffer)
    {
      NativeFuncs.memcpy((System.IntPtr)dest, netMessage.m_pData, netMessage.m_cbSize);
    }
    length = (int)netMessage.m_cbSize;
    // sender is the connection handle the message arrived on, which the server uses to match
    // clients and pending connections.
    sender = new ConnectionId(netMessage.m_conn);
  }

  public void releaseMessage(System.IntPtr msgPtr)
  {
    Steamworks.SteamNetworkingMessage_t.Release(msgPtr);
  }

  /// <summary>
  /// The returned wrapper refers to a Steam message of length bytes; the caller fills its data and
  /// fields before sending it.
  /// </summary>
  public MessageWrapper allocateMessage(int length)
  {
    var net = new MessageWrapper
    {
      type = NetworkingBackendType.Steam,
      msgPtr = Steamworks.SteamNetworkingUtils.AllocateMessage(length)
    };
    return net;
  }

  public void sendMessages(MessageWrapper[] messages)
  {
    IntPtr[] netMessages = new System.IntPtr[messages.Length];
    for (int i = 0; i < messages.Length; i++)
    {

      SUtil.ReleaseAssert(messages[i].type == NetworkingBackendType.Steam);

      netMessages[i] = messages[i].msgPtr;
    }

    long[] results = new long[messages.Length];
    // Passes all wrapped pointers to one native send call.
    Steamworks.SteamNetworkingSockets.SendMessages(messages.Length, netMessages, results);
  }

  public void sendMessage(MessageWrapper message)
  {
    SUtil.ReleaseAssert(message.type == NetworkingBackendType.Steam);

    long[] results = new long[1];
    Steamworks.SteamNetworkingSockets.SendMessages(1, new[] { message.msgPtr }, results);
  }

  public unsafe void sendBytes(ConnectionId c, byte[] buffer, int length, int lane, PacketFlags flags)
  {
    SUtil.ReleaseAssert(c.type == NetworkingBackendType.Steam);

    // length must not exceed buffer's size, since that many bytes are copied from it.
    MessageWrapper message = allocateMessage(length);

    message.flags = flags;
    message.connection = c;
    message.lane = (ushort)lane;

    fixed (byte* src = buffer)
    {
      NativeFuncs.memcpy(message.getDataIntPtr(), (System.IntPtr)src, length);
    }

    sendMessage(message);
  }

  internal static void setSteamConfig(Steamworks.ESteamNetworkingConfigValue key, int val)
  {
    // helper since we can't just get away with passing an int* sometimes and its not nullable
    int[] vals = new int[1] { val };
    unsafe
    {
      // Pinning the one-element array gives the native call a stable pointer; the global scope
      // with a zero object handle sets the value for the whole networking library rather than for
      // one connection.
      fixed (int* valPtr = vals)
        Steamworks.SteamNetworkingUtils.SetConfigValue(key, Steamworks.ESteamNetworkingConfigScope.k_ESteamNetworkingConfig_Global, System.IntPtr.Zero, Steamworks.ESteamNetworkingConfigDataType.k_ESteamNetworkingConfig_Int32, (System.IntPtr)valPtr);
    }
  }
}
