/*
 * Shared static helpers for placement, scene lookup and formatting. The placement helpers read the
 * player's stored raycast hits or run sphere casts against the Terrain layer. They return
 * PlacementInfo records whose valid flag tells whether the other fields were filled. The recursive
 * scene walks carry their result list or search name in a small struct passed by ref through every
 * level. The rest are stateless converters for time strings, HSV colours, floored modulo and
 * bit-level casts between int, uint and float.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.UIElements.Experimental;
using System.Runtime.InteropServices;
using System;
using System.Runtime.CompilerServices;

public static class Utils
{
    public static Vector3 INVALID_VECTOR3 = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

    public class PlacementInfo
    {
        public bool valid;
        public Vector3 normal;
        public Vector3 position;
        public PlacementTargetProvider.PlacementTypes placeTypes;
    }

    private struct ComponentCollector<T> where T : class
    {
        public List<T> results;
    }

    private struct NameQuery
    {
        public string name;
    }

    public static PlacementInfo GetObstructingNormal(Vector3 origin, Vector3 target, float pipeRadius)
    {
        var result = new PlacementInfo();

        var dir = target - origin;
        float dist = dir.magnitude;

        // Sweeps a sphere of the pipe's radius along the segment and stops at its length, so only
        // terrain between origin and target counts; hit.point is the contact point on the terrain,
        // not the sphere's centre.
        if (Physics.SphereCast(origin, pipeRadius, dir / dist, out var hit, dist, LayerMask.GetMask("Terrain")))
        {
            result.normal = hit.normal;
            result.position = hit.point;
            result.valid = true;
        }

        return result;
    }

    public static PlacementInfo FindNearestPlaneIntersectionPoint(Vector3 buildingFromPos, PlacementInfo info, Vector3 referencePoint, float pipeRadius, float placementHeight)
    {
        var rinfo = new Utils.PlacementInfo();
        rinfo.valid = false;
        
        var tinfo = GetObstructingNormal(buildingFromPos, info.position, pipeRadius);

        if (!tinfo.valid)
            return rinfo;

        Vector3 n1 = tinfo.normal;
        Vector3 n2 = info.normal;

        if (Vector3.Dot(n1, n2) > 0)
            return rinfo;

        // The edge direction: cross product of the two plane normals
        Vector3 edgeDir = Vector3.Cross(n1, n2);
        if (edgeDir.sqrMagnitude < 1e-8f)
            return rinfo;
        edgeDir.Normalize();

        // Solve for a point on both planes: n1·p = n1·p0, n2·p = n2·p1
        float d1 = Vector3.Dot(n1, tinfo.position + n1 * pipeRadius);
        // d1 and d2 offset each plane from its surface: the obstruction plane by the pipe radius
        // along its normal, and the placement plane by placementHeight. Their shared line is
        // therefore where a pipe of that radius sits at that height.
        float d2 = Vector3.Dot(n2, info.position + n2 * placementHeight);

        float a11 = Vector3.Dot(n1, n1), a12 = Vector3.Dot(n1, n2);
        float a22 = Vector3.Dot(n2, n2);
        float det = a11 * a22 - a12 * a12;

        if (Mathf.Abs(det) < 1e-8f)
            return rinfo;

        // Writes the point as t1*n1 + t2*n2 and solves the 2x2 system by Cramer's rule. Example:
        // n1 = (1,0,0) and n2 = (0,1,0) give det 1 and the point (d1, d2, 0), with edgeDir
        // (0,0,1).
        float t1 = (d1 * a22 - d2 * a12) / det;
        float t2 = (d2 * a11 - d1 * a12) / det;
        Vector3 pointOnEdge = t1 * n1 + t2 * n2;

        // Project the reference point onto the edge line
        float dot = Vector3.Dot(referencePoint - pointOnEdge, edgeDir);

        // Keeps the reference point's position along the edge, so the result is the edge point
        // nearest to it; in the example above this is (d1, d2, reference z).
        rinfo.position = pointOnEdge + dot * edgeDir;
        rinfo.normal = tinfo.normal;
        rinfo.valid = true;
        
        return rinfo;
    }

    public static Vector3 alignObjectToSurface(Vector3 surfaceNormal)
    {
        // LookRotation aims local +Z along the normal, and the extra 90 degrees about local X then
        // turns local +Y onto the normal, so the object stands out of the surface; the result is
        // returned as Euler angles.
        Quaternion surfaceRot = Quaternion.LookRotation(surfaceNormal, new Vector3(0, 1, 0));
        surfaceRot *= Quaternion.Euler(90f, 0f, 0f);
        return surfaceRot.eulerAngles;
    }

    public static PropBehaviour getPropBehaviour(Transform obj)
    {
        // Walks from obj up through its parents and returns the first PropBehaviour found, or null
        // past the root.
        var p = obj.GetComponent<PropBehaviour>();
        if (p != null)
            return p;

        if (obj.parent == null)
            return null;

        return getPropBehaviour(obj.parent);
    }

    public static T getPropBehaviour<T>(Transform obj) where T : class
    {
        var p = getPropBehaviour(obj);
        if (p == null)
            return null;
        
        var value = p as T;
        if (value != null)
            return value;

        return null;
    }

    public static List<T> getComponentsInChildrenFixedOrderIncludingDisabled<T>(GameObject obj) where T : class
    {
        var box = new ComponentCollector<T>();
        box.results = new List<T>();
        getComponentsInChildrenFixedOrderIncludingDisabled(obj, ref box);
        return box.results;
    }

    /// <summary>
    /// Walks depth-first in pre-order: an object's own components come before its children's, and
    /// children follow transform index order. Inactive children are visited too, because the walk
    /// goes through transforms.
    /// </summary>
    private static void getComponentsInChildrenFixedOrderIncludingDisabled<T>(GameObject current, ref ComponentCollector<T> currentResult) where T : class
    {
        T[] results = current.GetComponents<T>();
        foreach (var result in results)
            currentResult.results.Add(result);

        for (int i = 0; i < current.transform.childCount; i++)
            getComponentsInChildrenFixedOrderIncludingDisabled(current.transform.GetChild(i).gameObject, ref currentResult);
    }

    public static GameObject findByName(GameObject obj, string name)
    {
        var box = new NameQuery();
        box.name = name;
        return findByName(obj, ref box);
    }

    /// <summary>
    /// The starting object is never compared. Each child is tested and then searched fully before
    /// its next sibling, so the first match in that order wins.
    /// </summary>
    private static GameObject findByName(GameObject current, ref NameQuery name)
    {
        for (int i = 0; i < current.transform.childCount; i++)
        {
            var result = current.transform.GetChild(i).gameObject;
            if (result.name == name.name)
                return result;

            var r = findByName(result, ref name);
            if (r != null)
                return r;
        }

        return null;
    }

    public static PropBehaviour CheckPropUnderCursor(float maxDist)
    {
        var player = PiperMain.p.game.playerObject;

        if (player.raycastHitsCount == 0)
            return null;

        var hit = player.raycastHits[0];
        if (hit.distance > maxDist)
            return null;

        return getPropBehaviour(hit.transform);
    }

    public static Color HSVToRGB(float h, float s, float v) {
        if (s == 0) return new Color(v, v, v);
        // h is in degrees, and each 60-degree sextant selects one switch arm. Example: h 120, s 1,
        // v 1 give i 2, ff 0 and p = t = 0, so the colour is pure green (0,1,0).
        float hh = h / 60.0f;
        int i = Mathf.FloorToInt(hh);
        float ff = hh - i;
        float p = v * (1.0f - s);
        float q = v * (1.0f - (s * ff));
        float t = v * (1.0f - (s * (1.0f - ff)));

        return i switch
        {
            0 => new Color(v, t, p),
            1 => new Color(q, v, p),
            2 => new Color(p, v, t),
            3 => new Color(p, q, v),
            4 => new Color(t, p, v),
            _ => new Color(v, p, q),
        };
    }

    public static PlacementInfo GetAttachSurfaceAtCursor(float maxDist)
    {
        var player = PiperMain.p.game.playerObject;

        var ret = new PlacementInfo();

        int index = -1;
        RaycastHit hit;

        for (int i = 0; i < player.raycastHitsCount; i++)
        {
            // Picks the first stored hit whose collider carries a PlacementTargetProvider; hits on
            // other colliders are skipped, and only the chosen hit is checked against maxDist.
            if (player.raycastHits[i].collider.GetComponent<PlacementTargetProvider>() == null)
                continue;

            index = i;
            break;
        }

        if (index == -1)
            return ret;

        hit = player.raycastHits[index];
        if (hit.distance > maxDist)
            return ret;

        var ptp = hit.collider.GetComponent<PlacementTargetProvider>();
        if (ptp == null)
            return ret;

        ret.normal = ptp.GetPlacementNormal(hit.normal);
        ret.position = ptp.GetPlacementPosition(hit.point);
        ret.valid = true;
        ret.placeTypes = ptp.AllowedPlacementTypes;
        return ret;
    }

    public static unsafe ConnectionPoint* FindUnconnectedPointAt(World world, Vector3 pos)
    {
        // Scans every slab slot in order, skipping free slots and points already linked. It
        // returns the first point within 0.01 units of pos as a raw pointer into the slab storage.
        for (int i = 0; i < world.connectionPoints.slabs.size; ++i)
        {
            ConnectionPoint* p = world.connectionPoints.slabs.get(i);
            if (!p->slabHeader.allocated)
                continue;

            if (p->connectedTo != null)
                continue;

            Vector3 pos2 = p->getPosition(world);
            if ((pos - pos2).magnitude < 0.01f)
            {
                return p;
            }
        }

        return null;
    }

    public static unsafe ConnectionPoint* FindConnectedPointAt(World world, Vector3 pos)
    {
        for (int i = 0; i < world.connectionPoints.slabs.size; ++i)
        {
            ConnectionPoint* p = world.connectionPoints.slabs.get(i);
            if (!p->slabHeader.allocated)
                continue;

            if (p->connectedTo == null)
                continue;

            Vector3 pos2 = p->getPosition(world);
            if ((pos - pos2).magnitude < 0.01f)
            {
                return p;
            }
        }

        return null;
    }

    public static string formatSecondsAsTime(double seconds)
    {
        var s = "";

        var remainingSeconds = seconds;

        // Takes off each unit, largest first, and prints it only when the remaining time exceeds
        // one of it. Example: 3725 gives "1h 2m 5s", while 86401 gives "1d 1s" because the hour
        // and minute steps are skipped.
        if (remainingSeconds > 31536000)
        {
            var years = Math.Floor(remainingSeconds / 31536000);
            remainingSeconds -= years * 60 * 60 * 24 * 365;
            s += string.Format("{0}y ", years);
        }

        if (remainingSeconds > 86400)
        {
            var days = Math.Floor(remainingSeconds / 86400);
            remainingSeconds -= days * 60 * 60 * 24;
            s += string.Format("{0}d ", days);
        }

        if (remainingSeconds > 3600)
        {
            var hours = Math.Floor(remainingSeconds / 3600);
            remainingSeconds -= hours * 60 * 60;
            s += string.Format("{0}h ", hours);
        }

        if (remainingSeconds > 60)
        {
            var minutes = Math.Floor(remainingSeconds / 60);
            remainingSeconds -= minutes * 60;
            s += string.Format("{0}m ", minutes);
        }

        s += string.Format("{0}s", Math.Floor(remainingSeconds));

        return s;
    }

    public static string FormatSubstrateRichPresenceStatus(double seconds)
    {
        if (seconds < 60.0)
            return "Substrate ready";

        // Fractional minutes are truncated. Example: 90061 seconds give 1501 minutes, which is 1
        // minute, 25 % 24 = 1 hour and 1 day, so the result is "Substrate in 1d 1h 1m".
        int totalMinutes = (int)(seconds / 60.0);
        int minutes = totalMinutes % 60;
        int hours = (totalMinutes / 60) % 24;
        int days = totalMinutes / (24 * 60);

        if (days > 0)
            return string.Format("Substrate in {0}d {1}h {2}m", days, hours, minutes);

        if (hours > 0)
            return string.Format("Substrate in {0}h {1}m", hours, minutes);

        return string.Format("Substrate in {0}m", minutes);
    }

    public static bool areColinear(Vector3 A, Vector3 B, Vector3 C, float tolerance = 1e-6f)
    {
        Vector3 AB = B - A;
        Vector3 AC = C - A;
        // Comparing squared values avoids a square root. The cross product's length is the
        // parallelogram area on AB and AC, which grows with their lengths, so tolerance bounds an
        // area, not an angle.
        return Vector3.Cross(AB, AC).sqrMagnitude < tolerance * tolerance;
    }

    public static double fmod(double a, double b)
    {
        // Floored modulo, whose result takes the sign of b. Example: fmod(-1, 3) = -1 - 3 *
        // floor(-0.33) = 2, where C#'s -1 % 3 gives -1.
        return a - b * Math.Floor(a / b);
    }

    public static float fmod(float a, float b)
    {
        return a - b * MathF.Floor(a / b);
    }

    /// <summary>
    /// All three fields share the same four bytes, so writing one and reading another reinterprets
    /// the bits without conversion. Example: reinterpretAsInt(1f) returns 0x3F800000, the IEEE 754
    /// pattern for 1.0.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    private struct IntFloat
    {
        [FieldOffset(0)]
        public int intValue;
        [FieldOffset(0)]
        public uint uintValue;
        [FieldOffset(0)]
        public float floatValue;
    }

    public static float reinterpretAsFloat(int i)
    {
        var v = new IntFloat();
        v.intValue = i;
        return v.floatValue;
    }

    public static float reinterpretAsFloat(uint i)
    {
        var v = new IntFloat();
        v.uintValue = i;
        return v.floatValue;
    }

    public static int reinterpretAsInt(float f)
    {
        var v = new IntFloat();
        v.floatValue = f;
        return v.intValue;
    }

    public static uint reinterpretAsUInt(float f)
    {
        var v = new IntFloat();
        v.floatValue = f;
        return v.uintValue;
    }
}
