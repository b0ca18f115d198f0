/// <summary>
/// Wraps one connection handle from either backend, GameNetworkingSockets (NonSteam) or Steamworks
/// (Steam), and type decides which field counts. Each constructor sets the other handle to default.
/// Invalid is a NonSteam wrapper around a default handle. isInvalid checks for a zero handle on the
/// active backend. asConnectionId turns the wrapper into a comparable ConnectionId of the same
/// backend.
/// </summary>
public struct ClientConnection
{
  public NetworkingBackendType type;
  public GameNetworkingSockets.HSteamNetConnection gnsConn;
  public Steamworks.HSteamNetConnection steamConn;

  public static ClientConnection Invalid => new ClientConnection(default(GameNetworkingSockets.HSteamNetConnection));

  public ClientConnection(GameNetworkingSockets.HSteamNetConnection connection)
  {
    type = NetworkingBackendType.NonSteam;
    gnsConn = connection;
    steamConn = default;
  }

  public ClientConnection(Steamworks.HSteamNetConnection connection)
  {
    type = NetworkingBackendType.Steam;
    gnsConn = default;
    steamConn = connection;
  }

  public bool isInvalid => type == NetworkingBackendType.NonSteam ? gnsConn.m_HSteamNetConnection == 0 : steamConn.m_HSteamNetConnection == 0;

  public ConnectionId asConnectionId()
  {
    return type == NetworkingBackendType.NonSteam ? new ConnectionId(gnsConn) : new ConnectionId(steamConn);
  }
}
