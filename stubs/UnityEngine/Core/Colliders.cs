// Stand-in for UnityEngine (Unity engine, not on this machine): colliders, character controller, rigidbody and
// joints. Colliders give their shape to the physics queries; rigidbodies and joints are inert (no simulation).
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                    if (t.gameObject.GetComponent<Rigidbody>() is Rigidbody body)
                        return body;
                return null;
            }
        }

        public Bounds bounds
        {
            get
            {
                if (!(shape() is Shape s))
                    return new Bounds(transform.position, Vector3.zero);
                Vector3 half;
                Vector3 centre;
                if (s.kind == Shape.Box)
                {
                    var r = Matrix4x4.Rotate(s.rot);
                    half = new Vector3(
                        Math.Abs(r[0, 0]) * s.ext.x + Math.Abs(r[0, 1]) * s.ext.y + Math.Abs(r[0, 2]) * s.ext.z,
                        Math.Abs(r[1, 0]) * s.ext.x + Math.Abs(r[1, 1]) * s.ext.y + Math.Abs(r[1, 2]) * s.ext.z,
                        Math.Abs(r[2, 0]) * s.ext.x + Math.Abs(r[2, 1]) * s.ext.y + Math.Abs(r[2, 2]) * s.ext.z);
                    centre = s.a;
                }
                else
                {
                    var b = s.kind == Shape.Capsule ? s.b : s.a;
                    centre = (s.a + b) * 0.5f;
                    var d = b - s.a;
                    half = new Vector3(Math.Abs(d.x) * 0.5f + s.r, Math.Abs(d.y) * 0.5f + s.r, Math.Abs(d.z) * 0.5f + s.r);
                }
                return new Bounds(centre, half * 2f);
            }
        }

        internal virtual Shape? shape() => null;

        internal static float maxAbs(float a, float b) => Math.Max(Math.Abs(a), Math.Abs(b));
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Shape? shape()
        {
            var t = transform;
            var s = Vector3.Scale(size, t.lossyScale) * 0.5f;
            return new Shape
            {
                kind = Shape.Box, a = t.TransformPoint(center), rot = t.rotation,
                ext = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z))
            };
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Shape? shape()
        {
            var t = transform;
            var s = t.lossyScale;
            return new Shape { kind = Shape.Sphere, a = t.TransformPoint(center), r = radius * maxAbs(s.x, maxAbs(s.y, s.z)) };
        }
    }

    public enum CollisionFlags { None }

    public class CharacterController : Collider
    {
        /// Unity's default capsule: radius 0.5 and height 2, upright, centred on the transform.
        internal override Shape? shape()
        {
            var t = transform;
            var s = t.lossyScale;
            float r = 0.5f * maxAbs(s.x, s.z);
            float half = Math.Max(Math.Abs(s.y) - r, 0f);
            var axis = t.rotation * Vector3.up;
            var c = t.position;
            return new Shape { kind = Shape.Capsule, a = c - axis * half, b = c + axis * half, r = r };
        }

        /// <summary>
        /// Moves the transform by the full motion with no collision test and always reports None in
        /// this stub, while Unity's CharacterController sweeps its capsule, slides along the
        /// colliders it hits and returns Sides, Above or Below flags.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            transform.position += motion;
            return CollisionFlags.None;
        }
    }

    public enum RigidbodyConstraints { None, FreezeRotation }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }
        public RigidbodyConstraints constraints { get; set; }
    }

    public class Joint : Component
    {
        public Vector3 axis { get; set; } = Vector3.right;
        public float connectedMassScale { get; set; } = 1f;
    }

    public class HingeJoint : Joint
    {
    }
}
