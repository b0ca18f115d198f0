using System;

/// <summary>
/// One pipe link between two points, ordered from the point nearer the producer (a) to the
/// farther one (b). Points no producer reaches come after those it does; ties go by slot.
/// </summary>
public unsafe struct ConnectionPair : IEquatable<ConnectionPair>
{
    public ConnectionPointHandle a;
    public ConnectionPointHandle b;

    public static ConnectionPair Null => default;

    public ConnectionPair(World world, ConnectionPointHandle first, ConnectionPointHandle second)
    {
        int firstDistance = distanceKey(world.get(first));
        int secondDistance = distanceKey(world.get(second));
        bool swap = firstDistance > secondDistance || (firstDistance == secondDistance && first.real.v > second.real.v);
        a = swap ? second : first;
        b = swap ? first : second;
    }

    private static int distanceKey(ConnectionPoint* point)
    {
        return point->distanceFromProducer < 0 ? int.MaxValue : point->distanceFromProducer;
    }

    public bool Equals(ConnectionPair other)
    {
        return a.Equals(other.a) && b.Equals(other.b);
    }

    public override bool Equals(object obj)
    {
        return obj is ConnectionPair other && Equals(other);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(a, b);
    }

    public static bool operator ==(ConnectionPair x, ConnectionPair y) => x.Equals(y);
    public static bool operator !=(ConnectionPair x, ConnectionPair y) => !x.Equals(y);
}
