/*
 * Wraps a listen-socket handle from either GameNetworkingSockets or Steam and tags it with the
 * backend that made it, so callers can hold one type whichever backend is in use. Each constructor
 * sets the tag and leaves the other backend's handle at default. Validity and equality look only
 * at the handle of the tagged backend.
 */
using System;

public struct ListenSocket : IEquatable<ListenSocket>
{
  public NetworkingBackendType type;
  public GameNetworkingSockets.HSteamListenSocket gnsListen;
  public Steamworks.HSteamListenSocket steamListen;

  /// <summary>
  /// Invalid is tagged NonSteam, so isInvalid tests it against the GameNetworkingSockets invalid
  /// handle.
  /// </summary>
  public static ListenSocket Invalid => new ListenSocket(GameNetworkingSockets.HSteamListenSocket.Invalid);

  public ListenSocket(GameNetworkingSockets.HSteamListenSocket socket)
  {
    type = NetworkingBackendType.NonSteam;
    gnsListen = socket;
    steamListen = default;
  }

  public ListenSocket(Steamworks.HSteamListenSocket socket)
  {
    type = NetworkingBackendType.Steam;
    gnsListen = default;
    steamListen = socket;
  }

  public bool isInvalid => type == NetworkingBackendType.NonSteam ? gnsListen == GameNetworkingSockets.HSteamListenSocket.Invalid : steamListen == Steamworks.HSteamListenSocket.Invalid;

  public bool Equals(ListenSocket other)
  {
    if (type != other.type)
      return false;
    if (type == NetworkingBackendType.NonSteam)
      return gnsListen == other.gnsListen;
    return steamListen == other.steamListen;
  }

  public override bool Equals(object obj)
  {
    return obj is ListenSocket other && Equals(other);
  }

  public override int GetHashCode()
  {
    // Hashing both handles agrees with Equals as long as the unused handle stays default, which is
    // how the constructors leave it.
    return HashCode.Combine(type, gnsListen.m_HSteamListenSocket, steamListen.m_HSteamListenSocket);
  }

  public static bool operator ==(ListenSocket a, ListenSocket b) => a.Equals(b);
  public static bool operator !=(ListenSocket a, ListenSocket b) => !a.Equals(b);
}
