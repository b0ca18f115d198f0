/// <summary>
/// An end of a platform segment: the position of an existing platform prop, or a position on a
/// surface where a new one is placed.
/// </summary>
public struct PlatformPointNetworkIdentifier
{
    public bool isValid;
    public bool isPlatform;
    public Vec3f position;

    public static PlatformPointNetworkIdentifier INVALID => default;

    public bool isInvalid()
    {
        return !isValid;
    }
}
