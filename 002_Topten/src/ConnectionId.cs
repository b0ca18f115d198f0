/*
 * A connection key that can be compared and hashed for either networking backend. Two ids are
 * equal only when they use the same backend and the same handle on that backend. The handle of the
 * unused backend is ignored.
 */
using System;

public struct ConnectionId : IEquatable<ConnectionId>
{
  public NetworkingBackendType type;
  public GameNetworkingSockets.HSteamNetConnection gnsConnection;
  public Steamworks.HSteamNetConnection steamConnection;

  public ConnectionId(GameNetworkingSockets.HSteamNetConnection connection)
  {
    type = NetworkingBackendType.NonSteam;
    gnsConnection = connection;
    steamConnection = default;
  }

  public ConnectionId(Steamworks.HSteamNetConnection connection)
  {
    type = NetworkingBackendType.Steam;
    gnsConnection = default;
    steamConnection = connection;
  }

  public bool Equals(ConnectionId other)
  {
    if (type != other.type)
      return false;
    // Only the active backend's handle is compared, so a stray value in the other field cannot
    // make equal ids unequal.
    if (type == NetworkingBackendType.NonSteam)
      return gnsConnection == other.gnsConnection;
    return steamConnection == other.steamConnection;
  }

  public override bool Equals(object obj)
  {
    return obj is ConnectionId other && Equals(other);
  }

  public override int GetHashCode()
  {
    // The hash covers both handles. Equal ids hash alike because both constructors set the unused
    // handle to default.
    return HashCode.Combine(type, gnsConnection.m_HSteamNetConnection, steamConnection.m_HSteamNetConnection);
  }

  public static bool operator ==(ConnectionId a, ConnectionId b) => a.Equals(b);
  public static bool operator !=(ConnectionId a, ConnectionId b) => !a.Equals(b);
}
