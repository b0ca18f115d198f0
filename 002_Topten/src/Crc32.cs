using System;

// CRC-32 with the polynomial 0x04C11DB7, most significant bit first, no final xor
public static class Crc32
{
  static readonly uint[] table = makeTable();

  static uint[] makeTable()
  {
    var result = new uint[256];
    for (uint i = 0; i < 256; i++)
    {
      uint c = i << 24;
      for (int bit = 0; bit < 8; bit++)
        c = (c & 0x80000000) != 0 ? (c << 1) ^ 0x04C11DB7 : c << 1;
      result[i] = c;
    }
    return result;
  }

  public static uint xcrc32(Span<byte> data, uint init)
  {
    uint crc = init;
    foreach (byte b in data)
      crc = (crc << 8) ^ table[((crc >> 24) ^ b) & 0xff];
    return crc;
  }
}
