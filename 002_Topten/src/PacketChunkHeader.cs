/*
 * Header of one chunk of a split packet: which part it is, the total number of parts, and the
 * packet index.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct PacketChunkHeader
{
  public PacketType packetType;
  public ushort partIndex;
  public ushort partCountTotal;
  public uint packetIndex;
  public int lastActionProcessedByServerIndex;
}
