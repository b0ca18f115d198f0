/// <summary>
/// Carries respawn position, rotation and the wasted flag, and converts into a Respawn InputAction.
/// </summary>
public struct RespawnData
{
    public Vec3f respawnPosition;
    public Vec3f respawnRotation;
    public bool wasted;

    public static implicit operator InputAction(RespawnData data)
    {
        return new InputAction { type = InputActionType.Respawn, u = { respawn = data } };
    }
}
