/// <summary>
/// Passthrough prop data: the fluid it carries and two position and rotation pairs.
/// </summary>
public struct PassthroughExtraData
{
    public FluidPrototypeId fluid;
    public Vec3f pos1;
    public Vec3f rot1;
    public Vec3f pos2;
    public Vec3f rot2;
}
