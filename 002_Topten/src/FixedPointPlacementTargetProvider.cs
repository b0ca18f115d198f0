/*
 * A placement provider that ignores the hit point and always returns placementPoint's world
 * position and a zero normal.
 */
using UnityEngine;

public class FixedPointPlacementTargetProvider : PlacementTargetProvider
{
    public Transform placementPoint;

    public override Vector3 GetPlacementPosition(Vector3 hitPoint) { return placementPoint.position; }

    public override Vector3 GetPlacementNormal(Vector3 hitPoint) { return Vector3.zero; }
}
