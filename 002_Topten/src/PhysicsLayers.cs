/// <summary>
/// Physics layers as bit flags; Default is bit 0.
/// </summary>
public enum PhysicsLayers
{
    Default = 1 << 0,
}
