/// <summary>
/// Wraps a poll group from either the GameNetworkingSockets or the Steamworks backend, with type
/// recording which one is set while the other stays default. isInvalid checks only the selected
/// handle, so Invalid (a zero non-Steam handle) reports invalid.
/// </summary>
public struct PollGroup
{
  public NetworkingBackendType type;
  public GameNetworkingSockets.HSteamNetPollGroup gnsPoll;
  public Steamworks.HSteamNetPollGroup steamPoll;

  public static PollGroup Invalid => new PollGroup(default(GameNetworkingSockets.HSteamNetPollGroup));

  public PollGroup(GameNetworkingSockets.HSteamNetPollGroup group)
  {
    type = NetworkingBackendType.NonSteam;
    gnsPoll = group;
    steamPoll = default;
  }

  public PollGroup(Steamworks.HSteamNetPollGroup group)
  {
    type = NetworkingBackendType.Steam;
    gnsPoll = default;
    steamPoll = group;
  }

  public bool isInvalid => type == NetworkingBackendType.NonSteam ? gnsPoll.m_HSteamNetPollGroup == 0 : steamPoll.m_HSteamNetPollGroup == 0;
}
