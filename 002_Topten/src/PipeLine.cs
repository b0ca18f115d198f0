using System;
using System.Collections.Generic;

/// <summary>
/// One run of pipe: the points along it in order, from one end to the other, through the
/// intermediate spheres between them. Two lines with the same points are equal.
/// </summary>
public class PipeLine : IEquatable<PipeLine>
{
    public List<ConnectionPointHandle> points = new();
    public PipeType pipeType;

    public bool Equals(PipeLine other)
    {
        if (other is null || pipeType != other.pipeType || points.Count != other.points.Count) return false;
        for (int i = 0; i < points.Count; i++)
        {
            if (points[i] != other.points[i]) return false;
        }
        return true;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as PipeLine);
    }

    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(pipeType);
        foreach (var point in points) hash.Add(point);
        return hash.ToHashCode();
    }
}
