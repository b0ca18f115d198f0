/*
 * Stores a Guid as two 64-bit halves, so it compares, hashes and copies as two ulongs. The Guid
 * constructor splits Guid.ToByteArray into bytes 0–7 and 8–15, and toGuid writes them back in the
 * same order, so a round trip gives the same Guid. ToString prints that Guid.
 */
using System;

/// <summary>
/// 16-byte player id. The all-zero value is Empty, so empty player slots read as Empty.
/// </summary>
public struct NetUid : IEquatable<NetUid>
{
    public ulong lo;
    public ulong hi;

    public static NetUid Empty => default;

    public NetUid(Guid guid)
    {
        var bytes = guid.ToByteArray();
        lo = BitConverter.ToUInt64(bytes, 0);
        hi = BitConverter.ToUInt64(bytes, 8);
    }

    /// <summary>
    /// Guid.Parse throws FormatException when the string is not a valid Guid.
    /// </summary>
    public NetUid(string s) : this(Guid.Parse(s))
    {
    }

    public Guid toGuid()
    {
        var bytes = new byte[16];
        BitConverter.TryWriteBytes(new Span<byte>(bytes, 0, 8), lo);
        BitConverter.TryWriteBytes(new Span<byte>(bytes, 8, 8), hi);
        return new Guid(bytes);
    }

    public bool Equals(NetUid other)
    {
        return lo == other.lo && hi == other.hi;
    }

    public override bool Equals(object obj)
    {
        return obj is NetUid other && Equals(other);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(lo, hi);
    }

    public static bool operator ==(NetUid a, NetUid b) => a.Equals(b);
    public static bool operator !=(NetUid a, NetUid b) => !a.Equals(b);

    public override string ToString()
    {
        return toGuid().ToString();
    }
}
