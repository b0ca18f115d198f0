/*
 * Overlays a connection point identifier and a position;
 * PipeTargetNetworkIdentifier.isExistingPoint says which one is set.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Explicit)]
public struct PipeTargetNetworkIdentifierUnion
{
    [FieldOffset(0)] public ConnectionPointNetworkIdentifier connectionPoint;
    [FieldOffset(0)] public Vec3f position;
}
