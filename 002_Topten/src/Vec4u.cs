using System.Runtime.InteropServices;

/// <summary>
/// Sequential layout keeps x, y, z and w in that order, 16 bytes in all.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct Vec4u
{
    public uint x;
    public uint y;
    public uint z;
    public uint w;
}
