using System;

/// <summary>
/// Refers to a Prop in the game world. Compared with null it tells whether it still resolves.
/// </summary>
public unsafe struct PropHandle : IEquatable<PropHandle>
{
    public SlabHandle real;

    public static PropHandle Null => new PropHandle { real = SlabHandle.Null };

    /// <summary>
    /// Resolves in the game world and fails when the handle is stale.
    /// </summary>
    public Prop* p => PiperMain.p.game.world.get(this);

    public Prop* tryGetPointer()
    {
        return PiperMain.p.game.world.tryGet(this);
    }

    public bool Equals(PropHandle other)
    {
        return real.Equals(other.real);
    }

    public override bool Equals(object obj)
    {
        return obj is PropHandle other && Equals(other);
    }

    public override int GetHashCode()
    {
        return real.GetHashCode();
    }

    public static bool operator ==(PropHandle a, PropHandle b) => a.Equals(b);
    public static bool operator !=(PropHandle a, PropHandle b) => !a.Equals(b);
    public static bool operator ==(PropHandle a, Prop* b) => a.tryGetPointer() == b;
    public static bool operator !=(PropHandle a, Prop* b) => a.tryGetPointer() != b;
}
