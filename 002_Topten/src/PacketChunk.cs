/*
 * Fixed-size packet buffer laid out as a payload of length bytes followed by a four-byte CRC32.
 * addChecksum writes the CRC of the payload right after it, and checkValid recomputes it and
 * compares. bytes exposes the payload without the CRC, and allBytes exposes it with the CRC.
 */
using System;

public class PacketChunk
{
  public const int maxPacketSize = 1450;
  private int _length = 0;

  // don't bother resizing these arrays, just allocate enough to fit the max packet size.
  private byte[] _bytes;

  public int length { set { 
    // Rejects any length that would leave no room for the four CRC bytes after the payload.
    if (value > _bytes.Length - 4) throw new Exception(); 
    _length = value; 
  } get { 
    return _length;
  } }

  // does not include the crc32
  public Span<byte> bytes => new Span<byte>(_bytes, 0, length);
  public Span<byte> allBytes => new Span<byte>(_bytes, 0, length + 4);
  public Tuple<byte[], int> allBytesTuple => new Tuple<byte[], int>(_bytes, length + 4);

  public PacketChunk(byte[] bytesIn = null)
  {
    if (bytesIn != null)
    {
      this._bytes = bytesIn;
      // A supplied buffer is used whole, with its last four bytes treated as the CRC.
      length = _bytes.Length - 4;
    }
    else
    {
      _bytes = new byte[maxPacketSize + 4];
    }
  }

  public PacketChunk(int size) : this(null)
  {
    this.length = size;

    if (length > maxPacketSize)
      throw new Exception("packet size too big!");
  }

  public void addChecksum()
  {
    uint csum = Crc32.xcrc32(bytes, 0xffffffff);
    var csumBytes = BitConverter.GetBytes(csum);
    Buffer.BlockCopy(csumBytes, 0, _bytes, length, 4);
  }

  public bool checkValid()
  {
    if (length < 0 || length > maxPacketSize)
      return false;
    uint csum = Crc32.xcrc32(bytes, 0xffffffff);
    byte[] targetCsum = BitConverter.GetBytes(csum);
    Span<byte> foundCsum = new Span<byte>(_bytes, length, 4);
    bool valid = targetCsum.AsSpan().SequenceEqual(foundCsum);
    return valid;
  }

  public PacketType getPacketType()
  {
    if (length < 5)
      return PacketType.Invalid;

    return (PacketType)bytes[0];
  }
}
