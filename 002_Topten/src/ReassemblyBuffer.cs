using System;
using System.Runtime.InteropServices;

// The intential scenario here is that normally we're sending one "packet" per frame
// which translates to many chunks that need reassembling.
// a "packet" as I've been calling it is what could be otherwise considered a stream of data.
public class ReassemblyBuffer
{
  /// <summary>
  /// Holds chunks for only one packet index at a time, never an older one. parts is null while
  /// nothing is in progress and after a pop.
  /// </summary>
  uint currentPacketIndex = 0;
  PacketChunk[] parts = null;

  public class ReassembledPacketData
  {
    public byte[] data;
    public uint packetIndex;
  }

  // returns null if not all parts are available.
  // if all parts are available, concatenates each part together as a byte[] and returns it.
  public unsafe ReassembledPacketData tryPopReassembled()
  {
    // Returns null until every slot is filled. A successful pop clears parts, so each packet comes
    // out at most once.
    if (parts == null)
      return null;

    // first, test if any are missing
    int totalSize = 0;
    foreach (var p in parts)
    {
      if (p == null)
        return null;

      // Each chunk contributes its payload minus its header. Three chunks of header plus 100 bytes
      // each give 300 bytes.
      totalSize += p.length - Marshal.SizeOf<PacketChunkHeader>();
    }

    var packetData = new byte[totalSize];

    int offset = 0;
    foreach (var p in parts)
    {
      // gotta skip the header bytes :|
      Span<byte> newData = p.bytes.Slice(Marshal.SizeOf<PacketChunkHeader>());
      Span<byte> packetSlice = new Span<byte>(packetData, offset, newData.Length);

      newData.CopyTo(packetSlice);

      offset += newData.Length;
    }

    parts = null;

    return new ReassembledPacketData
    {
      data = packetData,
      packetIndex = currentPacketIndex
    };
  }

  public unsafe void addPart(PacketChunk packet)
  {
    // a chunk too short to hold its header can't be placed anywhere
    if (packet.length < Marshal.SizeOf<PacketChunkHeader>())
      return;

    fixed (void* dataPtr = &packet.bytes.GetPinnableReference())
    {
      PacketChunkHeader* header = (PacketChunkHeader*)dataPtr;

      if (header->partCountTotal == 0 || header->partIndex >= header->partCountTotal)
        return;

      // a late chunk of an older packet belongs to none being assembled
      if (header->packetIndex < currentPacketIndex)
        return;

      // reset if the packetIndex changed or if this is the first time
      if (header->packetIndex > currentPacketIndex || parts == null)
      {
        // A newer index drops any partial chunks of the previous packet. The slot count is taken
        // from the first chunk seen.
        parts = new PacketChunk[header->partCountTotal];
        currentPacketIndex = header->packetIndex;
      }

      // A later chunk that claims a bigger total than the first one can carry an index past the
      // array, and is dropped.
      if (header->partIndex >= parts.Length)
        return;

      // A duplicate chunk replaces the earlier copy.
      parts[header->partIndex] = packet;
    }
  }
}
