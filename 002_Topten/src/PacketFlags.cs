// same values as GameNetworkingSockets' k_nSteamNetworkingSend_* flags, so they can be stored into a message as they are
public enum PacketFlags
{
  NoNagle = 1,
  Reliable = 8
}
