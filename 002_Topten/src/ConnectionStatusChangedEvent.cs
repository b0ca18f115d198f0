/// <summary>
/// One connection's state change, with its backend and listen socket.
/// </summary>
public struct ConnectionStatusChangedEvent
{
  public NetworkingBackendType BackendType;
  public ConnectionId connection;
  public ListenSocket listenSocket;
  public ConnectionState oldState;
  public ConnectionState newState;
}
