/*
 * A plain float triple with arithmetic, exact equality, and conversions to and from Unity's
 * Vector3 and Vector4.
 */
using System;
using UnityEngine;

/// <summary>
/// Plain 12-byte vector stored in world data, saves and packets.
/// </summary>
public struct Vec3f : IEquatable<Vec3f>
{
    public float x;
    public float y;
    public float z;

    public Vec3f(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    /// <summary>
    /// The two-argument form sets z to 0.
    /// </summary>
    public Vec3f(float x, float y)
    {
        this.x = x;
        this.y = y;
        this.z = 0;
    }

    public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

    public static Vec3f operator +(Vec3f a, Vec3f b) => new Vec3f(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vec3f operator -(Vec3f a, Vec3f b) => new Vec3f(a.x - b.x, a.y - b.y, a.z - b.z);

    /// <summary>
    /// Only the conversion from Vector3 is explicit; the conversions back to Vector3 and Vector4
    /// happen implicitly.
    /// </summary>
    public static explicit operator Vec3f(Vector3 v) => new Vec3f(v.x, v.y, v.z);
    public static implicit operator Vector3(Vec3f v) => new Vector3(v.x, v.y, v.z);
    /// <summary>
    /// w is set to 1, which makes the vector a point for 4x4 transforms.
    /// </summary>
    public static implicit operator Vector4(Vec3f v) => new Vector4(v.x, v.y, v.z, 1);

    public bool Equals(Vec3f other)
    {
        // Exact per-component comparison with no tolerance, so positions that differ by rounding
        // are unequal. float.Equals treats NaN as equal to NaN, unlike ==.
        return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
    }

    public override bool Equals(object obj)
    {
        return obj is Vec3f other && Equals(other);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(x, y, z);
    }

    public override string ToString()
    {
        return $"({x}, {y}, {z})";
    }
}
