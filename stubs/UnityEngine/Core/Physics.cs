// Stand-in for UnityEngine (Unity engine, not on this machine): physics queries (no simulation). Rays, sphere casts
// and overlaps test the enabled box and sphere colliders and character controllers from their transforms and sizes,
// honouring layers and masks, nearest first.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>
        /// Only "Terrain" maps to a layer here; every other name gives -1, including built-in ones
        /// such as "Default". Unity returns the index of any layer defined in the project, so
        /// "Default" gives 0.
        /// </summary>
        public static int NameToLayer(string layerName) => layerName == "Terrain" ? 6 : -1;

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0)
                    mask |= 1 << layer;
            }
            return mask;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform
        {
            get
            {
                var body = collider != null ? collider.attachedRigidbody : null;
                return body != null ? body.transform : collider != null ? collider.transform : null;
            }
        }
    }

    /// A collider's shape in world space: a sphere (a, r), a capsule (segment a-b, r) or a box (centre a, rotation, half extents).
    internal struct Shape
    {
        public int kind;
        public Vector3 a, b, ext;
        public float r;
        public Quaternion rot;

        public const int Sphere = 0, Capsule = 1, Box = 2;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask = DefaultRaycastLayers)
            => first(cast(origin, direction, 0f, maxDistance, layerMask, false), out hitInfo);

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask = DefaultRaycastLayers)
            => fill(cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, false), results);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask = DefaultRaycastLayers)
            => first(cast(origin, direction, radius, maxDistance, layerMask, false), out hitInfo);

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance,
            int layerMask = DefaultRaycastLayers)
            => cast(origin, direction, radius, maxDistance, layerMask, true).ToArray();

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            var found = new List<(float, Collider)>();
            foreach (var c in EngineHost.colliders)
                if (eligible(c, -1) && c.shape() is Shape s)
                {
                    float d = distance(s, position);
                    if (d <= radius)
                        found.Add((d, c));
                }
            // OverlapSphere results come sorted nearest first here. Unity does not promise any
            // order for the colliders it returns.
            found.Sort((x, y) => x.Item1.CompareTo(y.Item1));
            return found.ConvertAll(x => x.Item2).ToArray();
        }

        static bool first(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        static int fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++)
                results[i] = hits[i];
            return n;
        }

        static bool eligible(Collider c, int layerMask)
        {
            var go = c.gameObject;
            return c.enabled && !c.destroyed && !go.isAsset && go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0;
        }

        static List<RaycastHit> cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask,
            bool reportInitialOverlaps)
        {
            var hits = new List<RaycastHit>();
            float len = direction.magnitude;
            if (len < 1e-9f)
                return hits;
            var d = direction / len;
            foreach (var c in EngineHost.colliders)
            {
                if (!eligible(c, layerMask) || !(c.shape() is Shape s))
                    continue;
                if (distance(s, origin) <= radius)
                {
                    if (reportInitialOverlaps && radius > 0f)
                        hits.Add(new RaycastHit { point = Vector3.zero, normal = -d, distance = 0f, collider = c });
                    continue;
                }
                if (sweep(s, origin, d, radius, out float t) && t <= maxDistance)
                {
                    var centre = origin + d * t;
                    surface(s, centre, out var point, out var normal);
                    hits.Add(new RaycastHit { point = point, normal = normal, distance = t, collider = c });
                }
            }
            // Hits are sorted by distance, so RaycastNonAlloc and SphereCastAll return nearest
            // first. Unity leaves the order of these results undefined, so code that depends on
            // this order behaves differently there.
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }

        static Vector3 closestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            var ab = b - a;
            float l = Vector3.Dot(ab, ab);
            if (l < 1e-12f)
                return a;
            return a + ab * Math.Clamp(Vector3.Dot(p - a, ab) / l, 0f, 1f);
        }

        static Vector3 toBox(Shape s, Vector3 p) => Quaternion.Inverse(s.rot) * (p - s.a);

        static float distance(Shape s, Vector3 p)
        {
            switch (s.kind)
            {
                case Shape.Sphere: return (p - s.a).magnitude - s.r;
                case Shape.Capsule: return (p - closestOnSegment(s.a, s.b, p)).magnitude - s.r;
                default:
                    var l = toBox(s, p);
                    var q = new Vector3(Math.Abs(l.x) - s.ext.x, Math.Abs(l.y) - s.ext.y, Math.Abs(l.z) - s.ext.z);
                    var outside = new Vector3(Math.Max(q.x, 0f), Math.Max(q.y, 0f), Math.Max(q.z, 0f));
                    return outside.magnitude + Math.Min(Math.Max(q.x, Math.Max(q.y, q.z)), 0f);
            }
        }

        static void surface(Shape s, Vector3 centre, out Vector3 point, out Vector3 normal)
        {
            switch (s.kind)
            {
                case Shape.Sphere:
                    normal = (centre - s.a).normalized;
                    point = s.a + normal * s.r;
                    return;
                case Shape.Capsule:
                    var q = closestOnSegment(s.a, s.b, centre);
                    normal = (centre - q).normalized;
                    point = q + normal * s.r;
                    return;
                default:
                    var l = toBox(s, centre);
                    var c = new Vector3(Math.Clamp(l.x, -s.ext.x, s.ext.x), Math.Clamp(l.y, -s.ext.y, s.ext.y), Math.Clamp(l.z, -s.ext.z, s.ext.z));
                    var diff = l - c;
                    Vector3 n;
                    if (diff.magnitude > 1e-4f)
                        n = diff.normalized;
                    else
                    {
                        float dx = Math.Abs(l.x) - s.ext.x, dy = Math.Abs(l.y) - s.ext.y, dz = Math.Abs(l.z) - s.ext.z;
                        n = dx >= dy && dx >= dz ? new Vector3(Math.Sign(l.x), 0f, 0f)
                            : dy >= dz ? new Vector3(0f, Math.Sign(l.y), 0f) : new Vector3(0f, 0f, Math.Sign(l.z));
                    }
                    point = s.a + s.rot * c;
                    normal = s.rot * n;
                    return;
            }
        }

        /// Entry distance of a sphere of `radius` moving from o along unit d into the shape (origin outside it).
        static bool sweep(Shape s, Vector3 o, Vector3 d, float radius, out float t)
        {
            switch (s.kind)
            {
                case Shape.Sphere: return raySphere(o, d, s.a, s.r + radius, out t);
                case Shape.Capsule: return rayCapsule(o, d, s.a, s.b, s.r + radius, out t);
            }
            var lo = toBox(s, o);
            var ld = Quaternion.Inverse(s.rot) * d;
            bool hit = rayBox(lo, ld, s.ext, out t);
            if (radius <= 0f)
                return hit;
            t = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                var e = s.ext;
                e[axis] += radius;
                if (rayBox(lo, ld, e, out float ta))
                    t = Math.Min(t, ta);
            }
            var x = s.ext;
            for (int axis = 0; axis < 3; axis++)
                for (int i = -1; i <= 1; i += 2)
                    for (int j = -1; j <= 1; j += 2)
                    {
                        var a = Vector3.zero;
                        int u = (axis + 1) % 3, v = (axis + 2) % 3;
                        a[u] = i * x[u];
                        a[v] = j * x[v];
                        var b = a;
                        a[axis] = -x[axis];
                        b[axis] = x[axis];
                        if (rayCapsule(lo, ld, a, b, radius, out float tc))
                            t = Math.Min(t, tc);
                    }
            return !float.IsPositiveInfinity(t);
        }

        static bool raySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            t = 0f;
            var m = o - c;
            float b = Vector3.Dot(m, d);
            float cc = Vector3.Dot(m, m) - r * r;
            if (cc > 0f && b > 0f)
                return false;
            float disc = b * b - cc;
            if (disc < 0f)
                return false;
            t = Math.Max(-b - MathF.Sqrt(disc), 0f);
            return true;
        }

        static bool rayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t)
        {
            t = float.PositiveInfinity;
            if (raySphere(o, d, a, r, out float ta))
                t = ta;
            if (raySphere(o, d, b, r, out float tb))
                t = Math.Min(t, tb);
            var ab = b - a;
            float abab = Vector3.Dot(ab, ab);
            if (abab > 1e-12f)
            {
                var ao = o - a;
                var dp = d - ab * (Vector3.Dot(d, ab) / abab);
                var op = ao - ab * (Vector3.Dot(ao, ab) / abab);
                float A = Vector3.Dot(dp, dp), B = 2f * Vector3.Dot(dp, op), C = Vector3.Dot(op, op) - r * r;
                float disc = B * B - 4f * A * C;
                if (A > 1e-12f && disc >= 0f)
                {
                    float tc = (-B - MathF.Sqrt(disc)) / (2f * A);
                    if (tc >= 0f)
                    {
                        float f = Vector3.Dot(ao + d * tc, ab) / abab;
                        if (f >= 0f && f <= 1f)
                            t = Math.Min(t, tc);
                    }
                }
            }
            return !float.IsPositiveInfinity(t);
        }

        static bool rayBox(Vector3 o, Vector3 d, Vector3 e, out float t)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            t = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (Math.Abs(o[i]) > e[i])
                        return false;
                    continue;
                }
                float t1 = (-e[i] - o[i]) / d[i], t2 = (e[i] - o[i]) / d[i];
                if (t1 > t2)
                    (t1, t2) = (t2, t1);
                tmin = Math.Max(tmin, t1);
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax)
                    return false;
            }
            if (tmax < 0f)
                return false;
            t = Math.Max(tmin, 0f);
            return true;
        }
    }
}
