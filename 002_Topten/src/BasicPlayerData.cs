/// <summary>
/// A player's id and pose: position and view euler angles (x pitch, y yaw).
/// </summary>
public struct BasicPlayerData
{
    public NetUid id;
    public Vec3f position;
    public Vec3f rotation;
}
