/*
 * Sequential layout of a server packet: type, index, last received action index, player list and
 * tick.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct ServerToClientPacket
{
  public PacketType packetType;
  public ulong packetIndex;
  public int lastActionReceivedByServerIndex;
  public BasicPlayerDataList playerDataList;
  public ulong serverCurrentTick;
}
