/*
 * Holds the next and previous prop handles kept for a platform prop.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct PlatformExtraData
{
    public PropHandle next;
    public PropHandle previous;
}
