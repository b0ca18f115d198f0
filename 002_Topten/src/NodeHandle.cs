using System;

/// <summary>
/// Refers to a Node in the game world. Compared with null it tells whether it still resolves.
/// </summary>
public unsafe struct NodeHandle : IEquatable<NodeHandle>
{
    public SlabHandle real;

    public static NodeHandle Null => new NodeHandle { real = SlabHandle.Null };

    /// <summary>
    /// Resolves in the game world and fails when the handle is stale.
    /// </summary>
    public Node* p => PiperMain.p.game.world.get(this);

    public Node* tryGetPointer()
    {
        return PiperMain.p.game.world.tryGet(this);
    }

    public bool Equals(NodeHandle other)
    {
        return real.Equals(other.real);
    }

    public override bool Equals(object obj)
    {
        return obj is NodeHandle other && Equals(other);
    }

    public override int GetHashCode()
    {
        return real.GetHashCode();
    }

    public static bool operator ==(NodeHandle a, NodeHandle b) => a.Equals(b);
    public static bool operator !=(NodeHandle a, NodeHandle b) => !a.Equals(b);
    public static bool operator ==(NodeHandle a, Node* b) => a.tryGetPointer() == b;
    public static bool operator !=(NodeHandle a, Node* b) => a.tryGetPointer() != b;
}
