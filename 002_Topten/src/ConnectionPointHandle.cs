using System;

/// <summary>
/// Refers to a ConnectionPoint in the game world. Compared with null it tells whether it still resolves.
/// </summary>
public unsafe struct ConnectionPointHandle : IEquatable<ConnectionPointHandle>
{
    public SlabHandle real;

    public static ConnectionPointHandle Null => new ConnectionPointHandle { real = SlabHandle.Null };

    /// <summary>
    /// Resolves in the game world and fails when the handle is stale.
    /// </summary>
    public ConnectionPoint* p => PiperMain.p.game.world.get(this);

    public ConnectionPoint* tryGetPointer()
    {
        return PiperMain.p.game.world.tryGet(this);
    }

    public bool Equals(ConnectionPointHandle other)
    {
        return real.Equals(other.real);
    }

    public override bool Equals(object obj)
    {
        return obj is ConnectionPointHandle other && Equals(other);
    }

    public override int GetHashCode()
    {
        return real.GetHashCode();
    }

    public static bool operator ==(ConnectionPointHandle a, ConnectionPointHandle b) => a.Equals(b);
    public static bool operator !=(ConnectionPointHandle a, ConnectionPointHandle b) => !a.Equals(b);
    public static bool operator ==(ConnectionPointHandle a, ConnectionPoint* b) => a.tryGetPointer() == b;
    public static bool operator !=(ConnectionPointHandle a, ConnectionPoint* b) => a.tryGetPointer() != b;
}
