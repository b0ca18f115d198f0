/*
 * Keeps one instance of each backend in static fields, and these must be assigned before any call
 * reaches them. Each method branches on the backend type its argument carries, so connections,
 * poll groups, sockets and messages go back to the backend that created them. Received messages
 * travel as bare IntPtrs with no tag, so readMessage and releaseMessage need the backend type
 * passed alongside.
 */
using System;

// passes each call to the GameNetworkingSockets or the Steam backend, by the type of its handle
public static class NetworkingBackend
{
  public static GNSNetworkBackend gns;
  public static SteamNetworkingBackend steam;

  public static event Action<ConnectionStatusChangedEvent> connectionStatusChanged;

  /// <summary>
  /// Backends report status changes here, so listeners subscribe in one place for both backends.
  /// With no subscribers the call does nothing.
  /// </summary>
  public static void fireConnectionStatusChanged(ConnectionStatusChangedEvent ev)
  {
    connectionStatusChanged?.Invoke(ev);
  }

  public static void acceptConnection(ConnectionId c)
  {
    if (c.type == NetworkingBackendType.NonSteam)
      gns.acceptConnection(c);
    else
      steam.acceptConnection(c);
  }

  /// <summary>
  /// Putting a connection in a poll group lets receiveMessagesOnPollGroup read the messages of all
  /// its connections in one call.
  /// </summary>
  public static void setConnectionPollGroup(ConnectionId c, PollGroup g)
  {
    if (c.type == NetworkingBackendType.NonSteam)
      gns.setConnectionPollGroup(c, g);
    else
      steam.setConnectionPollGroup(c, g);
  }

  public static void configureConnectionLanes(ConnectionId c, int nLanes, int[] lanePriorities, ushort[] laneWeights)
  {
    if (c.type == NetworkingBackendType.NonSteam)
      gns.configureConnectionLanes(c, nLanes, lanePriorities, laneWeights);
    else
      steam.configureConnectionLanes(c, nLanes, lanePriorities, laneWeights);
  }

  public static void closeConnection(ConnectionId c, string reason)
  {
    if (c.type == NetworkingBackendType.NonSteam)
      gns.closeConnection(c, reason);
    else
      steam.closeConnection(c, reason);
  }

  public static void closeClientConnection(ClientConnection c, string reason)
  {
    if (c.type == NetworkingBackendType.NonSteam)
      gns.closeClientConnection(c, reason);
    else
      steam.closeClientConnection(c, reason);
  }

  public static void destroyPollGroup(PollGroup g)
  {
    if (g.type == NetworkingBackendType.NonSteam)
      gns.destroyPollGroup(g);
    else
      steam.destroyPollGroup(g);
  }

  public static void closeListenSocket(ListenSocket s)
  {
    if (s.type == NetworkingBackendType.NonSteam)
      gns.closeListenSocket(s);
    else
      steam.closeListenSocket(s);
  }

  public static MessageWrapper allocateMessage(NetworkingBackendType type, int length)
  {
    return type == NetworkingBackendType.NonSteam ? gns.allocateMessage(length) : steam.allocateMessage(length);
  }

  public static void sendMessage(MessageWrapper msg)
  {
    if (msg.type == NetworkingBackendType.NonSteam)
      gns.sendMessage(msg);
    else
      steam.sendMessage(msg);
  }

  /// <summary>
  /// Returns the count the backend reports for the pointers it placed in outMessages. Those
  /// pointers carry no backend tag, so the caller keeps g.type to pass to readMessage and
  /// releaseMessage.
  /// </summary>
  public static int receiveMessagesOnPollGroup(PollGroup g, IntPtr[] outMessages)
  {
    return g.type == NetworkingBackendType.NonSteam ? gns.receiveMessagesOnPollGroup(g, outMessages) : steam.receiveMessagesOnPollGroup(g, outMessages);
  }

  public static int receiveMessagesOnConnection(ClientConnection c, IntPtr[] outMessages)
  {
    return c.type == NetworkingBackendType.NonSteam ? gns.receiveMessagesOnConnection(c, outMessages) : steam.receiveMessagesOnConnection(c, outMessages);
  }

  public static void readMessage(NetworkingBackendType type, IntPtr msgPtr, out byte[] buffer, out int length, out ConnectionId sender)
  {
    if (type == NetworkingBackendType.NonSteam)
      gns.readMessage(msgPtr, out buffer, out length, out sender);
    else
      steam.readMessage(msgPtr, out buffer, out length, out sender);
  }

  public static void releaseMessage(NetworkingBackendType type, IntPtr msgPtr)
  {
    if (type == NetworkingBackendType.NonSteam)
      gns.releaseMessage(msgPtr);
    else
      steam.releaseMessage(msgPtr);
  }
}
