// Stand-in for UnityEngine.Splines (Unity's Splines package, not on this machine): knots, splines and their evaluation by arc length. Extrusion draws nothing.
using System;
using System.Collections.Generic;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    [Serializable]
    public struct BezierKnot
    {
        public float3 Position;
        public float3 TangentIn;
        public float3 TangentOut;
        public quaternion Rotation;

        public BezierKnot(float3 position, float3 tangentIn, float3 tangentOut, quaternion rotation)
        {
            Position = position;
            TangentIn = tangentIn;
            TangentOut = tangentOut;
            Rotation = rotation;
        }
    }

    // Of the game's modified package: how up vectors along the spline are found.
    public enum UpVectorCalcType
    {
        KnotRotation,
        GeometricSpline,
    }

    public interface ISpline : IReadOnlyList<BezierKnot>
    {
    }

    /// <summary>
    /// Keeps only a list of knots with Add, Clear and enumeration; unlike Unity's Spline, it does
    /// not implement ISpline, has no indexer, Count or Closed.
    /// </summary>
    [Serializable]
    public class Spline : IEnumerable<BezierKnot>
    {
        private List<BezierKnot> knots = new List<BezierKnot>();

        public UpVectorCalcType UpVectorCalcType { get; set; }

        public void Add(BezierKnot item) => knots.Add(item);
        public void Clear() => knots.Clear();

        public IEnumerator<BezierKnot> GetEnumerator() => knots.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // An open spline through its knots.
    public struct NativeSpline : ISpline, IDisposable
    {
        private readonly BezierKnot[] knots;

        public NativeSpline(IReadOnlyList<BezierKnot> knots)
        {
            this.knots = new BezierKnot[knots.Count];
            for (int i = 0; i < knots.Count; i++) this.knots[i] = knots[i];
        }

        public int Count => knots?.Length ?? 0;
        public BezierKnot this[int index] => knots[index];

        public float GetLength() => SplineMath.length(this);

        /// <summary>
        /// Frees nothing, since the knots live in a managed array; Unity's NativeSpline releases
        /// its native arrays here.
        /// </summary>
        public void Dispose() { }

        public IEnumerator<BezierKnot> GetEnumerator() => ((IEnumerable<BezierKnot>)(knots ?? new BezierKnot[0])).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SplineContainer : MonoBehaviour
    {
        private Spline spline = new Spline();

        public Spline Spline => spline ??= new Spline();
    }

    /// <summary>
    /// Empty here, whereas Unity's SplineExtrude builds a mesh along the spline of its container.
    /// </summary>
    public class SplineExtrude : MonoBehaviour
    {
    }

    public static class SplineMesh
    {
        // Nothing is drawn here, so the tube is not built.
        public static void Extrude<T>(IReadOnlyList<T> splines, Mesh mesh, float radius, int sides, int segmentsPerUnit, bool capped, float2 range) where T : ISpline { }
    }

    public static class SplineUtility
    {
        // t runs over the spline by arc length, 0 at the first knot and 1 at the last.
        public static bool Evaluate<T>(this T spline, float t, out float3 position, out float3 tangent, out float3 upVector) where T : ISpline
        {
            int curves = SplineMath.curveCount(spline);
            if (curves == 0)
            {
                position = spline.Count > 0 ? spline[0].Position : default;
                tangent = default;
                upVector = new float3(0, 1, 0);
                return false;
            }
            float total = SplineMath.length(spline);
            float distance = Mathf.Clamp01(t) * total;
            int index = 0;
            float local = 0f;
            for (; index < curves; index++)
            {
                float len = SplineMath.curveLength(spline, index);
                if (distance <= len || index == curves - 1)
                {
                    local = SplineMath.curveTAtDistance(spline, index, Math.Min(distance, len));
                    break;
                }
                distance -= len;
            }
            SplineMath.controlPoints(spline, index, out var p0, out var p1, out var p2, out var p3);
            position = SplineMath.point(p0, p1, p2, p3, local);
            Vector3 tan = SplineMath.derivative(p0, p1, p2, p3, local);
            tangent = tan;

            var k0 = spline[index];
            var k1 = spline[index + 1];
            Vector3 up0 = (Quaternion)k0.Rotation * Vector3.up;
            Vector3 up = Vector3.Lerp(up0, (Quaternion)k1.Rotation * Vector3.up, local);
            if (up.sqrMagnitude < 1e-8f) up = up0;
            if (tan.sqrMagnitude > 0f)
            {
                var dir = tan.normalized;
                up = (up - dir * Vector3.Dot(up, dir)).normalized;
            }
            upVector = up;
            return true;
        }
    }

    internal static class SplineMath
    {
        private const int Samples = 32;

        internal static int curveCount(ISpline spline) => Math.Max(0, spline.Count - 1);

        internal static void controlPoints(ISpline spline, int curve, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
        {
            var a = spline[curve];
            var b = spline[curve + 1];
            p0 = a.Position;
            p1 = (Vector3)a.Position + (Quaternion)a.Rotation * (Vector3)a.TangentOut;
            p2 = (Vector3)b.Position + (Quaternion)b.Rotation * (Vector3)b.TangentIn;
            p3 = b.Position;
        }

        internal static Vector3 point(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float u = 1f - t;
            return p0 * (u * u * u) + p1 * (3f * u * u * t) + p2 * (3f * u * t * t) + p3 * (t * t * t);
        }

        internal static Vector3 derivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float u = 1f - t;
            return (p1 - p0) * (3f * u * u) + (p2 - p1) * (6f * u * t) + (p3 - p2) * (3f * t * t);
        }

        internal static float curveLength(ISpline spline, int curve)
        {
            controlPoints(spline, curve, out var p0, out var p1, out var p2, out var p3);
            float len = 0f;
            Vector3 prev = p0;
            for (int i = 1; i <= Samples; i++)
            {
                var p = point(p0, p1, p2, p3, i / (float)Samples);
                len += (p - prev).magnitude;
                prev = p;
            }
            return len;
        }

        internal static float curveTAtDistance(ISpline spline, int curve, float distance)
        {
            controlPoints(spline, curve, out var p0, out var p1, out var p2, out var p3);
            float len = 0f;
            Vector3 prev = p0;
            for (int i = 1; i <= Samples; i++)
            {
                var p = point(p0, p1, p2, p3, i / (float)Samples);
                float step = (p - prev).magnitude;
                if (len + step >= distance)
                    return (i - 1 + (step > 0f ? (distance - len) / step : 0f)) / Samples;
                len += step;
                prev = p;
            }
            return 1f;
        }

        internal static float length(ISpline spline)
        {
            float total = 0f;
            int n = curveCount(spline);
            for (int i = 0; i < n; i++) total += curveLength(spline, i);
            return total;
        }
    }
}
