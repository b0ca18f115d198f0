/*
 * The packet a client sends to the server: header fields, its player data, and up to 15 input
 * actions stored raw and reached through a bounds-checked indexer.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public unsafe struct ClientToServerPacket
{
  public const int maxActions = 15;

  public PacketType packetType;
  public uint lastWorldPacketIndex;
  public ulong clientCurrentTick;
  public PlayerData playerData;
  /// <summary>
  /// Each slot is 80 bytes, the size InputAction declares for itself.
  /// </summary>
  fixed byte actions[maxActions * 80];

  public InputAction this[int index]
  {
    get
    {
      SUtil.ReleaseAssert(index >= 0 && index < maxActions);
      fixed (byte* a = actions)
        return ((InputAction*)a)[index];
    }
    set
    {
      SUtil.ReleaseAssert(index >= 0 && index < maxActions);
      fixed (byte* a = actions)
        ((InputAction*)a)[index] = value;
    }
  }
}
