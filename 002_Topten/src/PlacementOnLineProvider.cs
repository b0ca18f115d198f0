/*
 * Snaps a hit point to the nearest point on the segment from start to end. t is the hit's
 * projection onto the line, clamped to 0..1, so points beyond an end snap to that end.
 */
using UnityEngine;

public class PlacementOnLineProvider : PlacementTargetProvider {
    public Transform start;
    public Transform end;

    public override Vector3 GetPlacementPosition(Vector3 hitPoint) {
        Vector3 lineDir = end.position - start.position;
        Vector3 toHit = hitPoint - start.position;

        float t = Vector3.Dot(toHit, lineDir) / Vector3.Dot(lineDir, lineDir);
        t = Mathf.Clamp01(t); // keep within line segment

        return start.position + lineDir * t;
    }
}
