/// <summary>
/// An end of a platform: on an existing platform prop, or at a position on a surface.
/// </summary>
public struct PlatformPointNetworkIdentifier
{
    public bool isValid;
    public bool isPlatform;
    public PropNetworkIdentifier platform;
    public Vec3f position;

    public static PlatformPointNetworkIdentifier INVALID => default;

    public bool isInvalid()
    {
        return !isValid;
    }
}
