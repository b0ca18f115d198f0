using UnityEngine;

/// <summary>
/// Where a pipe ends: an existing connection point, or a position where a new sphere is made.
/// </summary>
public unsafe struct PipeTargetNetworkIdentifier
{
    public bool isExistingPoint;
    public PipeTargetNetworkIdentifierUnion u;

    public static implicit operator PipeTargetNetworkIdentifier(ConnectionPoint* point)
    {
        return new PipeTargetNetworkIdentifier { isExistingPoint = true, u = { connectionPoint = new ConnectionPointNetworkIdentifier(point) } };
    }

    public static implicit operator PipeTargetNetworkIdentifier(Vector3 position)
    {
        return new PipeTargetNetworkIdentifier { isExistingPoint = false, u = { position = (Vec3f)position } };
    }

    public static explicit operator PipeTargetNetworkIdentifier(Vec3f position)
    {
        return new PipeTargetNetworkIdentifier { isExistingPoint = false, u = { position = position } };
    }
}
