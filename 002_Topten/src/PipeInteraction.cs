/*
 * Drives the first-person pipe tool: each frame it reads the player's cursor ray hits, previews a
 * pipe as holograms and sends pipe add or disconnect actions to the input action manager. While
 * idle it looks for a free connection point to start from or a pipe end to disconnect. Once
 * buildingFromHandle is set, it works out an end, either a free point under the cursor or a
 * surface spot lifted by the scroll-chosen height. It tries a straight pipe first and otherwise
 * searches wall-hugging routes of up to five segments through TryFindAltPath and the recursive
 * TryBuildPath. SetupMode must run first because it creates the holograms that InnerUpdate and
 * ModeUpdate use. InnerUpdate resets the holograms, marker and prompts at the start of every
 * frame, and ModeUpdate rebuilds the meshes afterwards.
 */
using System.Collections.Generic;
using Math = System.Math;
using Object = UnityEngine.Object;
using UnityEngine;
using UnityEngine.UIElements;

using Enum = System.Enum;

public partial class PipeInteraction: InteractionMode
{
    /// <summary>
    /// Result of CheckPipeUnderCursor; farthest and closest are the pipe's two connection handles
    /// ordered by distance from the ray's hit point.
    /// </summary>
    private class PipeHit
    {
        /// <summary>
        /// Stays false, leaving pipe and both handles at their defaults, when the first in-mask hit
        /// is out of reach or has no redirect leading to a pipe.
        /// </summary>
        public bool actual = false;
        public PipeBody pipe = null;
        public ConnectionPointHandle farthest;
        public ConnectionPointHandle closest;
    }

    /// <summary>
    /// Layer bitmask tested as (1 &lt;&lt; layer &amp; mask) on cursor hits, and passed to the
    /// sphere sweeps in IsSegmentClear.
    /// </summary>
    private const int InteractLayerMask = -20481;
    /// <summary>
    /// Layer bitmask for the wall raycasts in FindNearestWallNormal and TryBuildPath.
    /// </summary>
    private const int WallLayerMask = 32832;

    /// <summary>
    /// A straight pipe longer than this is not offered directly; InnerUpdate falls through to wall
    /// routing instead.
    /// </summary>
    public float maxPipeLength = 20f;

    public Camera mainCamera;
    public GameObject pipeHologramPrefab;
    public Material goodPlacement;
    public Material badPlacement;

    /// <summary>
    /// Put at a free end's position and scaled to the pipe diameter; collapsed to zero scale in
    /// setup, on deactivation and at the start of every InnerUpdate.
    /// </summary>
    public Transform placementMarker;
    /// <summary>
    /// Caps the scroll-chosen lift of a free end, and twice this value is the search radius for
    /// wall normals at the start and end.
    /// </summary>
    public float maxPlacementHeight = 1f;

    /// <summary>
    /// Preview of a single straight pipe from the start point to the end or cursor.
    /// </summary>
    private FakePipeBody temporaryPipeBody;
    /// <summary>
    /// One hologram per segment of a routed path; the array length also caps how many segments a
    /// route may have in TryFindAltPath.
    /// </summary>
    private FakePipeBody[] altPathHolograms;
    /// <summary>
    /// Null while idle. Set to the point a pipe is drawn from; after a pipe ends in free space it
    /// becomes the new pipe end so building chains on, and after connecting to an existing point it
    /// is cleared.
    /// </summary>
    private ConnectionPointNetworkIdentifier? buildingFromHandle = null;
    /// <summary>
    /// Gates the mesh refresh in ModeUpdate, so holograms are rebuilt only between ActivateMode and
    /// DeactivateMode.
    /// </summary>
    private bool selfActive = false;
    /// <summary>
    /// Read only in the straight-pipe branch of InnerUpdate, where it skips the Obtainium
    /// affordability check.
    /// </summary>
    public bool DEBUG_NO_COST = false;

    /// <summary>
    /// Scroll step from 0 to 4; each step adds 0.25 to the lift of a free end, see InnerUpdate.
    /// </summary>
    private int pipePlacementStep = 0;

    public override ResearchId requiredResearch { get => ResearchId.Base; }

    public override string GetUIID()
    {
        return "pipe-mode";
    }

    public override string GetEnglishName()
    {
        return "Pipe manipulation mode";
    }

    /// <summary>
    /// Creates the straight hologram and five segment holograms from the prefab; each segment
    /// hologram is invalidated and remeshed so it starts in the same state InnerUpdate resets them
    /// to every frame.
    /// </summary>
    public override void SetupMode(VisualElement root)
    {
        base.SetupMode(root);

        SUtil.DebugAssert(pipeHologramPrefab != null);
        temporaryPipeBody = Object.Instantiate(pipeHologramPrefab).GetComponent<FakePipeBody>();

        altPathHolograms = new FakePipeBody[5];
        for (int i = 0; i < altPathHolograms.Length; i++)
        {
            altPathHolograms[i] = Object.Instantiate(pipeHologramPrefab).GetComponent<FakePipeBody>();
            altPathHolograms[i].invalidate();
            altPathHolograms[i].refreshMesh();
        }

        buildingFromHandle = null;
        // Zero scale keeps the marker out of sight until a valid surface target is found.
        placementMarker.localScale = new(0f, 0f, 0f);
    }

    public override void ActivateMode()
    {
        base.ActivateMode();
        selfActive = true;
    }

    /// <summary>
    /// Drops any pipe in progress, invalidates and remeshes every hologram, hides the marker and
    /// clears cameFromSuperTool.
    /// </summary>
    public override void DeactivateMode()
    {
        base.DeactivateMode();
        temporaryPipeBody.invalidate();
        buildingFromHandle = null;
        temporaryPipeBody.refreshMesh();
        for (int i = 0; i < altPathHolograms.Length; i++)
        {
            altPathHolograms[i].invalidate();
            altPathHolograms[i].refreshMesh();
        }
        selfActive = false;
        cameFromSuperTool = false;
        placementMarker.localScale = new(0f, 0f, 0f);
    }

    /// <summary>
    /// InnerUpdate sets hologram positions and materials first; the meshes are rebuilt afterwards
    /// only while this mode is active. Returns whether a pipe was started or placed this frame.
    /// </summary>
    public override bool ModeUpdate()
    {
        bool actionTaken = InnerUpdate();
        if (selfActive)
        {
            temporaryPipeBody.refreshMesh();
            for (int i = 0; i < altPathHolograms.Length; i++)
                altPathHolograms[i].refreshMesh();
        }
        return actionTaken;
    }

    /// <summary>
    /// True only when the nearest ray hit is in reach and there is a pipe, a connection point or a
    /// broken pipe under the cursor. The broken-pipe test looks at the nearest hit without applying
    /// InteractLayerMask.
    /// </summary>
    public override bool ObjectOfInterestUnderCursor()
    {
        FirstPersonController playerObject = PiperMain.p.game.playerObject;

        bool rayHits = playerObject.raycastHitsCount > 0 && playerObject.raycastHits[0].distance <= interactDistance;
        if (!rayHits)
            return false;

        bool pipeOrCP = CheckPipeUnderCursor().actual || CheckPipeEndUnderCursor() != null;
        bool brokenPipe = playerObject.raycastHits[0].collider.GetComponentInParent<BrokenPipeBehaviour>() != null;

        return pipeOrCP || brokenPipe;
    }

    /// <summary>
    /// Walks the hits in order, skipping those outside InteractLayerMask, and judges only the first
    /// in-mask hit. A connection collider yields its point whether or not that point is connected,
    /// and callers check that. A sphere yields the first of its node's two points that is still
    /// free, or null when both are connected.
    /// </summary>
    private unsafe ConnectionPointBody CheckPipeEndUnderCursor()
    {
        FirstPersonController playerObject = PiperMain.p.game.playerObject;

        for (int i = 0; i < playerObject.raycastHitsCount; i++)
        {
            bool rightLayer = (1 << playerObject.raycastHits[i].collider.gameObject.layer & InteractLayerMask) != 0;
            if (!rightLayer)
                continue;

            // When the first in-mask hit is out of reach, nothing is returned.
            if (playerObject.raycastHits[i].distance >= interactDistance)
            {
                break;
            }

            {
                ConnectionInteractionCollider ctrig = playerObject.raycastHits[i].collider.GetComponent<ConnectionInteractionCollider>();
                if (ctrig != null)
                {
                    return ctrig.GetConnectionPoint();
                }
            }

            {
                IntermediatePipeSphereBehaviour ctrig = playerObject.raycastHits[i].collider.GetComponentInParent<IntermediatePipeSphereBehaviour>();
                if (ctrig != null)
                {
                    // Pointer chain into world storage: the sphere's prop, then the prop's node 0,
                    // then that node's connection points 0 and 1.
                    Prop* propPtr = ctrig.propHandle.p;
                    Node* nodePtr = PiperMain.p.game.world.get((*propPtr).getNode(0));
                    var cp1 = PiperMain.p.game.world.get((*nodePtr).getConnectionPoint(0));
                    var cp2 = PiperMain.p.game.world.get((*nodePtr).getConnectionPoint(1));
                    if ((*cp1).connectedTo == ConnectionPointHandle.Null)
                    {
                        return (*cp1).body();
                    }
                    else if ((*cp2).connectedTo == ConnectionPointHandle.Null)
                    {
                        return (*cp2).body();
                    }
                }
            }

            // Reached when the first in-mask hit is neither kind of target; later hits are not
            // examined.
            break;
        }

        return null;
    }

    /// <summary>
    /// Applies the same rule of judging only the first in-mask hit. A pipe is found through a
    /// PipeBodySelectionRedirect; its ends are then ranked by distance from the hit. Example: ends
    /// at 0 and 4 along a line, click at 1: distanceA 1, distanceB 3, so a is closest and b
    /// farthest.
    /// </summary>
    private unsafe PipeHit CheckPipeUnderCursor()
    {
        FirstPersonController playerObject = PiperMain.p.game.playerObject;

        PipeHit hit = new PipeHit();

        for (int i = 0; i < playerObject.raycastHitsCount; i++)
        {
            bool rightLayer = (1 << playerObject.raycastHits[i].collider.gameObject.layer & InteractLayerMask) != 0;
            if (!rightLayer)
                continue;

            if (playerObject.raycastHits[i].distance < interactDistance)
            {
                var redirect = playerObject.raycastHits[i].collider.GetComponent<PipeBodySelectionRedirect>();
                if (redirect != null)
                {
                    PipeBody foundTarget = redirect.redirectTo;
                    if (foundTarget != null)
                    {
                        hit.pipe = foundTarget;
                        Vector3 clickPos = playerObject.raycastHits[i].point;
                        Vector3 connectionAPos = (*PiperMain.p.game.world.get(foundTarget.connection.a)).getPosition(PiperMain.p.game.world);
                        Vector3 connectionBPos = (*PiperMain.p.game.world.get(foundTarget.connection.b)).getPosition(PiperMain.p.game.world);
                        float distanceA = Vector3.Distance(clickPos, connectionAPos);
                        float distanceB = Vector3.Distance(clickPos, connectionBPos);
                        // On equal distances the else branch runs, so end a counts as closest.
                        if (distanceA > distanceB)
                        {
                            hit.farthest = foundTarget.connection.a;
                            hit.closest = foundTarget.connection.b;
                        }
                        else
                        {
                            hit.farthest = foundTarget.connection.b;
                            hit.closest = foundTarget.connection.a;
                        }
                        hit.actual = true;
                    }
                }
            }
            break;
        }
        return hit;
    }

    /// <summary>
    /// Only the straight hologram's material changes here; segment holograms are coloured in the
    /// alt-path methods.
    /// </summary>
    private void UpdatePipeMeshMaterial(bool good)
    {
        temporaryPipeBody.pipeMesh.GetComponent<MeshRenderer>().material = good ? goodPlacement : badPlacement;
    }

    /// <summary>
    /// Fallback end for the red straight preview: the nearest ray hit point when in reach,
    /// otherwise three units in front of the camera. The nearest hit is taken without the layer
    /// mask.
    /// </summary>
    private void UpdateCurrentPipeEndpoint()
    {
        FirstPersonController playerObject = PiperMain.p.game.playerObject;
        if (playerObject.raycastHitsCount == 0 || playerObject.raycastHits[0].distance >= interactDistance)
        {
            temporaryPipeBody.toPos = mainCamera.transform.position + mainCamera.transform.forward * 3f;
        }
        else
        {
            temporaryPipeBody.toPos = playerObject.raycastHits[0].point;
        }
    }

    // Applies the same pre-flight filters as the loop in TryBuildPath.
    private static bool IsReasonableCornerPoint(Vector3 corner, Vector3 start, Vector3 end)
    {
        // Example: start and end 4 apart lets the corner be up to 12 from each; corners farther
        // off are treated as junk.
        float maxReasonableDist = Vector3.Distance(start, end);
        return Vector3.Distance(corner, start) <= maxReasonableDist * 3f
            && Vector3.Distance(corner, end) <= maxReasonableDist * 3f;
    }

    // Tries same-wall detour shapes: stay on the wall but sweep sideways a few
    // possible widths and wall-offset heights. Returns true if a clean path is added.
    private static unsafe bool TrySamePlaneDetour(List<Vector3> waypoints, Vector3 from, Vector3 wallNormal,
        Vector3 to, float minHeight, float maxHeight, float pipeRadius, float minSegLength,
        Vector3? prevBefore, ConnectionPoint* ignoreFromCP, ConnectionPoint* ignoreToCP, ConnectionPoint* ignorePrevCP)
    {
        // When from and to differ only along the wall normal there is no direction along the wall,
        // so no detour is tried.
        Vector3 along = Vector3.ProjectOnPlane(to - from, wallNormal);
        if (along.sqrMagnitude < 0.001f)
            return false;
        along.Normalize();
        // side lies in the wall plane at right angles to the along direction; widths are applied
        // along it.
        Vector3 side = Vector3.Cross(wallNormal, along).normalized;

        float straightDist = Vector3.Distance(from, to);
        float heightRange = maxHeight - minHeight;
        // With room to lift, four evenly spaced offsets from 0 to the range are tried. Example:
        // range 0.6 gives 0, 0.2, 0.4 and 0.6; otherwise only 0.
        int heightSteps = heightRange > pipeRadius ? 4 : 1;
        float[] heights = new float[heightSteps];
        for (int h = 0; h < heightSteps; h++)
            heights[h] = heightSteps > 1 ? heightRange * h / (heightSteps - 1) : 0f;

        // Small widths scale with the pipe, the larger ones with the gap, so both close and wide
        // swings are tried.
        float[] widths = new[]
        {
            0f,
            pipeRadius * 3f,
            pipeRadius * 6f,
            pipeRadius * 10f,
            straightDist * 0.5f,
            straightDist * 0.8f,
        };

        // Each candidate middle point starts at the midpoint and is pushed sideways along the wall
        // and out along the normal.
        Vector3 mid = (from + to) * 0.5f;

        for (int hi = 0; hi < heightSteps; hi++)
        {
            for (int wi = 0; wi < widths.Length; wi++)
            {
                float horizOffset = widths[wi];
                float heightOffset = heights[hi];
                // Zero width with zero lift would be the straight line itself, so that candidate
                // is skipped.
                if (horizOffset == 0f && heightOffset == 0f)
                    continue;

                // A zero width has no side to mirror, so it is tried once; other widths are tried
                // on the +side first.
                int[] sides = horizOffset == 0f ? new[] { 1 } : new[] { 1, -1 };
                for (int si = 0; si < sides.Length; si++)
                {
                    int sign = sides[si];
                    Vector3 mid2 = mid + side * (horizOffset * sign) + wallNormal * heightOffset;

                    // Both new legs must be at least minSegLength long.
                    if (Vector3.Distance(from, mid2) < minSegLength) continue;
                    if (Vector3.Distance(mid2, to) < minSegLength) continue;

                    // The bend at from is checked against the point before it when there is one;
                    // the bend at mid2 is always checked.
                    if (prevBefore.HasValue && !IsAngleAcceptable(prevBefore.Value, from, mid2))
                        continue;
                    if (!IsAngleAcceptable(from, mid2, to))
                        continue;

                    // The first leg may pass the starting point's pipes and the previous pipe; the
                    // second leg ignores only the end point's. Search order is lift first, then
                    // width, so the lowest lift with the narrowest clear width wins.
                    if (!IsSegmentClear(from, mid2, pipeRadius, ignoreFromCP, null, ignorePrevCP))
                        continue;
                    if (!IsSegmentClear(mid2, to, pipeRadius, null, ignoreToCP, null))
                        continue;

                    // The list already ends at from, so only the middle point and the end are
                    // appended.
                    waypoints.Add(mid2);
                    waypoints.Add(to);
                    return true;
                }
            }
        }

        return false;
    }

    // Returns true if all segments in the waypoint list are clear (no blocking geometry).
    // Endpoint connections (startCP, endCP) are excluded from blocking checks.
    // prevCP is only used for segment 0 (from start to first corner) — it allows
    // sliding past a pipe we're connected to.
    private static unsafe bool AreAllSegmentsClear(List<Vector3> waypoints, ConnectionPoint* startCP, ConnectionPoint* endCP, float pipeRadius, ConnectionPoint* prevCP)
    {
        // numSegments is the index of the last segment: 3 waypoints give segments 0 and 1. With
        // fewer than two waypoints the loop does not run and the result is true.
        int numSegments = waypoints.Count - 2;
        for (int s = 0; s <= numSegments; s++)
        {
            // Only segment 0 ignores the start point and the previous pipe; only the last segment
            // ignores the end point; a single segment ignores both.
            var ignCP1 = s == 0 ? startCP : null;
            var ignCP2 = s == numSegments ? endCP : null;
            var ignPrev = s == 0 ? prevCP : null;
            if (!IsSegmentClear(waypoints[s], waypoints[s + 1], pipeRadius, ignCP1, ignCP2, ignPrev))
                return false;
        }
        return true;
    }

    // Returns true if no unignored colliders block a sphere sweep from 'from' to 'to'.
    // ignoreFromCP     — the CP at the start of this segment (the anchor endpoint, or null if intermediate)
    // ignoreToCP       — the CP at the end of this segment (the end target, or null if intermediate)
    // ignoreFromPrevCP — an optional previous pipe CP; any pipe attached to it is ignored,
    //                    so the sweep can slide past the pipe we're already connected to.
    private static unsafe bool IsSegmentClear(Vector3 from, Vector3 to, float pipeRadius, ConnectionPoint* ignoreFromCP, ConnectionPoint* ignoreToCP, ConnectionPoint* ignoreFromPrevCP = null)
    {
        // A segment shorter than 0.001 counts as clear and is not swept.
        Vector3 delta = to - from;
        float dist = delta.magnitude;
        if (dist < 0.001f)
            return true;
        delta /= dist;

        // The sweep uses a sphere of half pipeRadius. Any hit not excused by the rules below
        // blocks the segment.
        RaycastHit[] hits = Physics.SphereCastAll(from, pipeRadius * 0.5f, delta, dist, InteractLayerMask);
        foreach (RaycastHit hit in hits)
        {
            // A pipe is excused when it is attached to one of the ignored points.
            PipeBody pb = hit.transform.GetComponentInParent<PipeBody>();
            if (pb != null)
            {
                if (ignoreFromCP != null && (pb.connection.a.p == ignoreFromCP || pb.connection.b.p == ignoreFromCP)) continue;
                if (ignoreToCP != null && (pb.connection.a.p == ignoreToCP || pb.connection.b.p == ignoreToCP)) continue;
                if (ignoreFromPrevCP != null && (pb.connection.a.p == ignoreFromPrevCP || pb.connection.b.p == ignoreFromPrevCP)) continue;
                // Ignore pipes connected through the exact same intermediate node.
                if (ignoreFromCP != null && ignoreFromCP->connectionType == ConnectionPointType.IntermediateConnection
                    && (pb.connection.a.p->owner == ignoreFromCP->owner || pb.connection.b.p->owner == ignoreFromCP->owner)) continue;
                if (ignoreToCP != null && ignoreToCP->connectionType == ConnectionPointType.IntermediateConnection
                    && (pb.connection.a.p->owner == ignoreToCP->owner || pb.connection.b.p->owner == ignoreToCP->owner)) continue;
                // Ignore pipes whose both ends belong to the endpoint's owner.
                if (ignoreFromCP != null && pb.connection.a.p->owner == ignoreFromCP->owner && pb.connection.b.p->owner == ignoreFromCP->owner) continue;
                if (ignoreToCP != null && pb.connection.a.p->owner == ignoreToCP->owner && pb.connection.b.p->owner == ignoreToCP->owner) continue;
            }
            // A sphere is excused when its node owns one of the endpoint points.
            var intermediateBehavior = hit.transform.GetComponentInParent<IntermediatePipeSphereBehaviour>();
            if (intermediateBehavior != null)
            {
                var hitNode = (*intermediateBehavior.getNode()).getHandleToSelf();
                if (ignoreFromCP != null && ignoreFromCP->owner == hitNode) continue;
                if (ignoreToCP != null && ignoreToCP->owner == hitNode) continue;
            }
            // A connection collider is excused when its point's owner node owns an endpoint point.
            var collider = hit.transform.GetComponentInParent<ConnectionInteractionCollider>();
            if (collider != null)
            {
                var hitNode = (*collider.GetConnectionPoint().owner.getNode()).getHandleToSelf();
                if (ignoreFromCP != null && ignoreFromCP->owner == hitNode) continue;
                if (ignoreToCP != null && ignoreToCP->owner == hitNode) continue;
            }
            // Any other hit on the mask blocks, including walls and unrelated pipes.
            return false;
        }

        return true;
    }

    // Finds the nearest wall normal by casting 6 axis rays from pos and taking
    // the hit with the smallest distance. Returns Vector3.zero if no wall is within
    // searchRadius in any direction.
    private Vector3 FindNearestWallNormal(Vector3 pos, float searchRadius)
    {
        // Only axis-aligned rays are cast, so a slanted wall counts only where one of the six rays
        // meets it.
        int mask = WallLayerMask;
        Vector3[] axes = { Vector3.up, Vector3.down, Vector3.left, Vector3.right, Vector3.forward, Vector3.back };
        float bestDist = float.MaxValue;
        Vector3 bestNormal = Vector3.zero;
        foreach (var dir in axes)
        {
            if (Physics.Raycast(pos, dir, out var rh, searchRadius, mask))
            {
                if (rh.distance < bestDist)
                {
                    bestDist = rh.distance;
                    bestNormal = rh.normal;
                    // The normal is flipped to face pos, so offsets along it move toward the side
                    // pos is on.
                    if (Vector3.Dot(bestNormal, pos - rh.point) < 0f) bestNormal = -bestNormal;
                }
            }
        }
        return bestNormal;
    }

    // Finds the point that lies on both wall planes, closest to referencePoint.
    // Returns null if the planes are parallel.
    private static Vector3? FindCornerPoint(Vector3 planeAPoint, Vector3 planeANormal,
        Vector3 planeBPoint, Vector3 planeBNormal, Vector3 referencePoint)
    {
        // lineDir runs along the planes' intersection; near zero means they are parallel and have
        // no single meeting line.
        Vector3 lineDir = Vector3.Cross(planeANormal, planeBNormal);
        if (lineDir.sqrMagnitude < 1e-6f) return null;
        lineDir.Normalize();

        // Each plane is stored as n·x = d. The point c1·nA + c2·nB meets both planes when c1 +
        // c2·k = dA and c1·k + c2 = dB, with k = nA·nB; this holds for unit normals.
        float dA = Vector3.Dot(planeANormal, planeAPoint);
        float dB = Vector3.Dot(planeBNormal, planeBPoint);
        float nADotB = Vector3.Dot(planeANormal, planeBNormal);
        // For unit normals denom is the squared sine of the angle between the planes.
        float denom = 1f - nADotB * nADotB;

        if (Mathf.Abs(denom) < 1e-6f) return null;

        // Example: a floor with normal up through y = 0.5 and a wall with normal +x through x = 2
        // give k 0, c1 0.5, c2 2 and a base point at (2, 0.5, 0); the line runs along z.
        float c1 = (dA - dB * nADotB) / denom;
        float c2 = (dB - dA * nADotB) / denom;
        Vector3 basepoint = c1 * planeANormal + c2 * planeBNormal;

        // Pick closest point on the intersection line to the reference
        float t = Vector3.Dot(referencePoint - basepoint, lineDir);
        return basepoint + t * lineDir;
    }

    // Returns four directions along the wall: sideways and up/down along it, each both ways.
    private static Vector3[] GetPerpDirs(Vector3 normal)
    {
        // right is horizontal for walls. For a floor or ceiling, normal × up is near zero, so
        // forward is used: a normal of up gives right +x and upAlongWall +z.
        Vector3 right = Vector3.Cross(normal, Vector3.up);
        if (right.sqrMagnitude < 0.01f) right = Vector3.Cross(normal, Vector3.forward);
        right.Normalize();
        Vector3 upAlongWall = Vector3.Cross(right, normal).normalized;
        return new[] { right, -right, upAlongWall, -upAlongWall };
    }

    // Returns true if the pipe turns by at most maxAngle degrees at 'corner'
    // between the before/after pipe segments.
    private static bool IsAngleAcceptable(Vector3 before, Vector3 corner, Vector3 after, float maxAngle = 110f)
    {
        // The angle is between the incoming and outgoing directions: 0 is straight on, 90 is a
        // right-angle bend, and above 110 the pipe would fold back too sharply.
        Vector3 toCorner   = (corner - before).normalized;
        Vector3 fromCorner = (after  - corner).normalized;
        return Vector3.Angle(toCorner, fromCorner) <= maxAngle;
    }

    /// <summary>
    /// Depth-first search that extends waypoints, which starts as [start] plus any corners so far.
    /// With wallsLeft 0 it ends the route by a detour on the same wall or a corner onto the end's
    /// wall. Otherwise it raycasts along the current wall for another wall, adds a corner, recurses
    /// with one fewer wall and removes the corner again on failure. On false the list is as it was
    /// on entry.
    /// </summary>
    private unsafe bool TryBuildPath(List<Vector3> waypoints, Vector3 curPos, Vector3 curNormal,
        Vector3 endPos, Vector3 endNormal, int wallsLeft,
        float height, float maxHeight, float pipeRadius, Vector3? incomingFromPos, float minSegLength,
        ConnectionPoint* ignoreStartCP, ConnectionPoint* ignoreEndCP, ConnectionPoint* ignorePrevCP)
    {
        // Returns the current anchor (second-to-last waypoint) for angle checks during the build.
        // Falls back to incomingFromPos if only one waypoint exists yet.
        Vector3? PreviousPoint() => waypoints.Count >= 2 ? waypoints[waypoints.Count - 2] : incomingFromPos;

        int mask = WallLayerMask;
        // Example: a height of 0.5 lets the wall-seeking rays reach 4 units.
        float maxCornerReach = height * 8f;

        if (wallsLeft == 0)
        {
            // Normals within about 6 degrees of parallel or antiparallel give no usable
            // intersection, so the route stays on the current wall.
            Vector3 crossN = Vector3.Cross(curNormal, endNormal);
            if (crossN.sqrMagnitude < 0.01f)
            {
                // Same-plane detour: stay on the wall by adding a middle point offset
                // sideways along the wall and/or away from it.
                var sameIgnoreFrom = waypoints.Count == 1 ? ignoreStartCP : null;
                var sameIgnorePrev = waypoints.Count == 1 ? ignorePrevCP : null;
                // The detour starts at the last waypoint, which after recursion is a corner rather
                // than curPos.
                if (TrySamePlaneDetour(waypoints, waypoints[waypoints.Count - 1], curNormal, endPos,
                    height, maxHeight, pipeRadius, minSegLength, PreviousPoint(), sameIgnoreFrom, ignoreEndCP, sameIgnorePrev))
                    return true;
                return false;
            }
            else
            {
                // Non-parallel walls: place the intermediate corner at the intersection
                // of the two wall planes (gives a nice right-angle bend).
                Vector3? cornerNullable = FindCornerPoint(curPos, curNormal, endPos, endNormal, (curPos + endPos) * 0.5f);
                if (!cornerNullable.HasValue) return false;
                Vector3 corner = cornerNullable.Value;

                // Filter junk solutions: the corner must be reasonably close to the start and end.
                if (!IsReasonableCornerPoint(corner, waypoints[0], endPos)) return false;

                // Skip a segment that would be zero-length after the last clean
                // waypoint (start or a previous corner), or a degenerate final segment.
                if (Vector3.Distance(waypoints[waypoints.Count - 1], corner) < minSegLength) return false;
                if (Vector3.Distance(corner, endPos) < minSegLength) return false;

                // Reject corners that create a sharp angle (> 110°) with their neighbour.
                if (PreviousPoint() is Vector3 prevPt
                    && !IsAngleAcceptable(prevPt, waypoints[waypoints.Count - 1], corner))
                    return false;

                // The corner is added before the last check so that waypoints[Count - 2] is the
                // point before it; it is removed again on failure.
                waypoints.Add(corner);

                // The bend at the corner toward the end must not be too sharp either.
                if (!IsAngleAcceptable(waypoints[waypoints.Count - 2], corner, endPos))
                {
                    waypoints.RemoveAt(waypoints.Count - 1);
                    return false;
                }

                // The corner-to-end leg is not swept here; AreAllSegmentsClear checks the whole
                // route afterwards.
                waypoints.Add(endPos);
                return true;
            }
        }
        else
        {
            // Try perpendicular directions from the current wall to find other walls.
            Vector3[] perpDirs = GetPerpDirs(curNormal);
            foreach (Vector3 dir in perpDirs)
            {
                if (!Physics.Raycast(curPos, dir, out RaycastHit hit, maxCornerReach, mask))
                    continue;

                // Figure out the hit surface's normal, oriented toward our current position.
                Vector3 nextNormal = hit.normal;
                // The hit normal is flipped to face the current position, so the offset below
                // moves off the wall toward our side.
                if (Vector3.Dot(nextNormal, curPos - hit.point) < 0f)
                    nextNormal = -nextNormal;

                // Reference point on the other wall, lifted off it by the placement height.
                Vector3 nextRefPoint = hit.point + nextNormal * height;

                // Find the corner point on the intersection of the two wall planes.
                Vector3? cornerNullable = FindCornerPoint(curPos, curNormal, nextRefPoint, nextNormal, (curPos + nextRefPoint) * 0.5f);
                if (!cornerNullable.HasValue) continue;
                Vector3 corner = cornerNullable.Value;

                // Filter junk solutions: the corner must be reasonably close to the start and end.
                if (!IsReasonableCornerPoint(corner, waypoints[0], endPos)) continue;

                // Reject segments that would be zero-length after the last clean
                // waypoint (start or a previous corner).
                if (Vector3.Distance(waypoints[waypoints.Count - 1], corner) < minSegLength) continue;

                // Reject corners that create a sharp angle (> 110°) with their neighbour.
                if (PreviousPoint() is Vector3 cornPrev
                    && !IsAngleAcceptable(cornPrev, waypoints[waypoints.Count - 1], corner))
                    continue;

                // Recursion continues from the new wall. Start and previous-pipe ignores and the
                // incoming position are dropped, because later segments begin at corners.
                waypoints.Add(corner);
                if (TryBuildPath(waypoints, nextRefPoint, nextNormal, endPos, endNormal,
                    wallsLeft - 1, height, maxHeight, pipeRadius, null, minSegLength, null, ignoreEndCP, null))
                    return true;

                // Backtrack so the next direction starts from the same list.
                waypoints.RemoveAt(waypoints.Count - 1);
            }
            return false;
        }
    }

    /// <summary>
    /// Returns false with failReason when no route exists or the found route is blocked; the caller
    /// then falls back to the diagnostic view. Otherwise it shows the route and returns true even
    /// when it is unaffordable or out of reach, and places it on left click.
    /// </summary>
    private unsafe bool TryFindAndShowAltPath(ConnectionPoint* buildingFrom, Vector3 startPos,
        Vector3 endPos, Vector3 endNormal, bool endIsExistingPoint, ConnectionPoint* endConnectionPoint,
        float actualPlacementHeight, float pipeRadius, Vector3? prevPipePos, ConnectionPoint* prevCP,
        out bool actionTaken, out string failReason)
    {
        actionTaken = false;
        failReason = null;
        AltPathResult result = TryFindAltPath(startPos, endPos, endNormal, actualPlacementHeight,
            maxPlacementHeight, prevPipePos, pipeRadius, buildingFrom,
            endIsExistingPoint ? endConnectionPoint : null, prevCP);
        if (!result.found)
        {
            failReason = result.failReason;
            return false;
        }

        bool gapsClear = AreAllSegmentsClear(result.waypoints, buildingFrom,
            endIsExistingPoint ? endConnectionPoint : null, pipeRadius, prevCP);
        if (!gapsClear)
        {
            failReason = "Route blocked";
            return false;
        }

        // Cost is the sum of calculatePipeCost over each segment.
        int numSegments = result.waypoints.Count - 1;
        int totalCost = 0;
        for (int i = 0; i < numSegments; i++)
            totalCost += InputActionManager.calculatePipeCost(result.waypoints[i], result.waypoints[i + 1]);
        int availableObtainium = PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium);
        bool canAfford = totalCost <= availableObtainium;
        // Reach is measured from this component's transform to the end point.
        bool inReach = Vector3.SqrMagnitude(transform.position - endPos) < interactDistance * interactDistance;
        bool ok = canAfford && inReach;
        // Out of range is reported before cost. Example: cost 12 with 5 Obtainium gives "Need 7
        // more Obtainium".
        string invalidReason = inReach ? (canAfford ? null : string.Format("Need {0} more Obtainium", totalCost - availableObtainium)) : "Point out of range";

        Material mat = ok ? goodPlacement : badPlacement;
        for (int i = 0; i < altPathHolograms.Length; i++)
        {
            // Holograms past the segment count keep the invalidated state InnerUpdate gave them
            // this frame.
            if (i >= numSegments)
                continue;
            altPathHolograms[i].fromPos = result.waypoints[i];
            altPathHolograms[i].toPos = result.waypoints[i + 1];
            altPathHolograms[i].pipeScale = pipeRadius * 2f;
            altPathHolograms[i].pipeMesh.GetComponent<MeshRenderer>().material = mat;
        }

        string segLabel = numSegments == 1 ? "1 segment" : $"{numSegments} segments";
        string verb = endIsExistingPoint ? "Connect" : "Place";
        gameHud.ChangeLeftClickPrompt($"{verb} pipe ({segLabel})", ok, invalidReason, false);
        gameHud.SetCrosshairStyle(ok ? CrosshairStyle.PointingAtConnect : CrosshairStyle.PipeNotAllowed);

        if (ok && InputFixed.GetMouseButtonDown(0))
        {
            var interiorWaypoints = new List<Vector3>();
            // Only corners are passed on; the start is buildingFrom and the end is either the
            // existing point or the free position.
            for (int i = 1; i < result.waypoints.Count - 1; i++)
                interiorWaypoints.Add(result.waypoints[i]);
            PipeTargetNetworkIdentifier end = endIsExistingPoint ? endConnectionPoint : endPos;
            ConnectionPointNetworkIdentifier newHandle = PiperMain.p.game.inputActionManager.addMultiplePipes(buildingFrom, interiorWaypoints, end);
            // A route ending in free space makes its new end the next start; connecting to an
            // existing point ends the chain.
            buildingFromHandle = endIsExistingPoint ? null : (ConnectionPointNetworkIdentifier?)newHandle;
            PiperMain.p.game.soundEffectManager.playOnce("Ping");
            actionTaken = true;
        }

        return true;
    }

    // Shows the auto-route hologram even when a segment of it is blocked.
    // Finds the first blocked segment and shows it in red, the segments before it in green.
    private unsafe void ShowDiagnosticAltPath(ConnectionPoint* buildingFrom, Vector3 startPos,
        Vector3 endPos, Vector3 endNormal, bool endIsExistingPoint, ConnectionPoint* endConnectionPoint,
        float actualPlacementHeight, float pipeRadius, Vector3? prevPipePos, ConnectionPoint* prevCP,
        out bool actionTaken)
    {
        actionTaken = false;
        string verb = endIsExistingPoint ? "Connect" : "Place";

        AltPathResult result = TryFindAltPath(startPos, endPos, endNormal, actualPlacementHeight,
            maxPlacementHeight, prevPipePos, pipeRadius, buildingFrom,
            endIsExistingPoint ? endConnectionPoint : null, prevCP);
        if (!result.found)
        {
            gameHud.ChangeLeftClickPrompt($"{verb} pipe (auto-route)", false, result.failReason, false);
            gameHud.SetCrosshairStyle(CrosshairStyle.PipeNotAllowed);
            return;
        }

        int numSegments = result.waypoints.Count - 1;

        // Find first blocked segment (skip endpoint CPs).
        int blockedIdx = -1;
        for (int i = 0; i < numSegments; i++)
        {
            var ignFrom = i == 0 ? buildingFrom : null;
            // The end point is ignored only on the last segment and only when it is an existing
            // point.
            var ignTo   = i == numSegments - 1 && endIsExistingPoint ? endConnectionPoint : null;
            var ignPrev = i == 0 ? prevCP : null;
            if (!IsSegmentClear(result.waypoints[i], result.waypoints[i + 1], pipeRadius, ignFrom, ignTo, ignPrev))
            {
                blockedIdx = i;
                break;
            }
        }

        // Show only up to the first red segment (inclusive).
        int visibleSegments = blockedIdx >= 0 ? blockedIdx + 1 : numSegments;

        for (int i = 0; i < altPathHolograms.Length; i++)
        {
            if (i >= visibleSegments)
                continue;
            altPathHolograms[i].fromPos = result.waypoints[i];
            altPathHolograms[i].toPos = result.waypoints[i + 1];
            altPathHolograms[i].pipeScale = pipeRadius * 2f;
            altPathHolograms[i].pipeMesh.GetComponent<MeshRenderer>().material = (i != blockedIdx) ? goodPlacement : badPlacement;
        }

        if (blockedIdx >= 0)
        {
            string segLabel = numSegments == 1 ? "1 segment" : $"{numSegments} segments";
            // The prompt numbers segments from 1, so index 1 is reported as "Segment 2 blocked".
            gameHud.ChangeLeftClickPrompt($"{verb} pipe ({segLabel})", false, $"Segment {blockedIdx + 1} blocked", false);
            gameHud.SetCrosshairStyle(CrosshairStyle.PipeNotAllowed);
            return;
        }

        // With no blocked segment, the cost, reach and click handling match TryFindAndShowAltPath.
        int totalCost = 0;
        for (int i = 0; i < numSegments; i++)
            totalCost += InputActionManager.calculatePipeCost(result.waypoints[i], result.waypoints[i + 1]);

        int availableObtainium = PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium);
        bool canAfford = totalCost <= availableObtainium;
        bool inReach = Vector3.SqrMagnitude(transform.position - endPos) < interactDistance * interactDistance;
        bool ok = canAfford && inReach;
        string invalidReason = inReach ? (canAfford ? null : $"Need {totalCost - availableObtainium} more Obtainium") : "Point out of range";

        Material mat = ok ? goodPlacement : badPlacement;
        // Recolours the segments drawn above with one material reflecting cost and reach.
        for (int i = 0; i < numSegments && i < altPathHolograms.Length; i++)
            altPathHolograms[i].pipeMesh.GetComponent<MeshRenderer>().material = mat;

        string segLabel2 = numSegments == 1 ? "1 segment" : $"{numSegments} segments";
        gameHud.ChangeLeftClickPrompt($"{verb} pipe ({segLabel2})", ok, invalidReason, false);
        gameHud.SetCrosshairStyle(ok ? CrosshairStyle.PointingAtConnect : CrosshairStyle.PipeNotAllowed);

        if (ok && InputFixed.GetMouseButtonDown(0))
        {
            var interiorWaypoints = new List<Vector3>();
            for (int i = 1; i < result.waypoints.Count - 1; i++)
                interiorWaypoints.Add(result.waypoints[i]);
            PipeTargetNetworkIdentifier end = endIsExistingPoint ? endConnectionPoint : endPos;
            ConnectionPointNetworkIdentifier newHandle = PiperMain.p.game.inputActionManager.addMultiplePipes(buildingFrom, interiorWaypoints, end);
            buildingFromHandle = endIsExistingPoint ? null : (ConnectionPointNetworkIdentifier?)newHandle;
            PiperMain.p.game.soundEffectManager.playOnce("Ping");
            actionTaken = true;
        }
    }

    /// <summary>
    /// waypoints include both start and end. found can be true for a blocked route that
    /// TryFindAltPath keeps as a fallback, so callers still check clearance.
    /// </summary>
    private struct AltPathResult
    {
        public bool found;
        public List<Vector3> waypoints;
        public string failReason;
    }

    /// <summary>
    /// Runs one frame of the tool. It first clears every hologram, the marker and the prompts, so
    /// later code sets only what applies. While idle it handles starting and disconnecting; while
    /// building it handles cancel, works out the end target and tries a straight pipe, then a wall
    /// route. Returns true when a pipe is started or placed.
    /// </summary>
    private unsafe bool InnerUpdate()
    {
        World world = PiperMain.p.game.world;
        temporaryPipeBody.invalidate();
        for (int i = 0; i < altPathHolograms.Length; i++)
            altPathHolograms[i].invalidate();
        placementMarker.localScale = new(0f, 0f, 0f);
        gameHud.ChangeLeftClickPrompt("");
        gameHud.ChangeRightClickPrompt(cameFromSuperTool ? "Cancel" : "");
        gameHud.ChangeScrollWheelPrompt("");

        // Idle: nothing is being drawn from yet.
        if (buildingFromHandle == null)
        {
            ConnectionPointBody pointBody = CheckPipeEndUnderCursor();
            PipeHit pipeHit = CheckPipeUnderCursor();
            ConnectionPoint* point = pointBody != null ? pointBody.getConnectionPoint() : null;
            ConnectionPoint* disconnectPoint = null;
            // A connected point cannot start a pipe; it becomes the disconnect target instead.
            if (point != null && point->connectedTo != ConnectionPointHandle.Null)
            {
                disconnectPoint = point;
                point = null;
            }
            // A pipe under the cursor overrides the point: its nearer end is the one disconnected.
            if (pipeHit.actual)
            {
                disconnectPoint = pipeHit.closest.p;
                // A pipe continues from the sphere at its nearer end when that sphere still has a free point.
                if (disconnectPoint->connectionType == ConnectionPointType.IntermediateConnection)
                {
                    ConnectionPoint* otherSide = NodeLogic.intermediateGetOtherSide(world, disconnectPoint);
                    if (otherSide->connectedTo == ConnectionPointHandle.Null)
                        point = otherSide;
                }
            }

            // Right click disconnects when there is a target; otherwise, if the tool was entered
            // from the super tool, it returns to mode 0.
            if (disconnectPoint != null)
            {
                gameHud.ChangeRightClickPrompt("Disconnect pipe");
                gameHud.SetCrosshairStyle(CrosshairStyle.PipeRemove);
                if (InputFixed.GetMouseButtonDown(1))
                {
                    PiperMain.p.game.inputActionManager.add(new DisconnectPipeData { point = new ConnectionPointNetworkIdentifier(disconnectPoint) });
                    return false;
                }
            }
            else if (cameFromSuperTool && InputFixed.GetMouseButtonDown(1))
            {
                FindObjectOfType<InteractionModeSelector>().SkipToMode(0);
                return false;
            }

            // Left click only records the start; no action is sent until an end is placed.
            if (point != null)
            {
                gameHud.ChangeLeftClickPrompt(pipeHit.actual ? "Continue pipe" : "Start pipe");
                gameHud.SetCrosshairStyle(CrosshairStyle.PipeStart);
                if (InputFixed.GetMouseButtonDown(0))
                {
                    buildingFromHandle = new ConnectionPointNetworkIdentifier(point);
                    return true;
                }
            }
            return false;
        }

        // Right after a placement the new end exists only once the action is applied, so the chain waits for it.
        ConnectionPoint* buildingFrom = buildingFromHandle.Value.tryGet(world);
        if (buildingFrom == null)
            return false;
        // The start point got connected meanwhile, so the pipe in progress is dropped.
        if (buildingFrom->connectedTo != ConnectionPointHandle.Null)
        {
            buildingFromHandle = null;
            return false;
        }
        gameHud.ChangeRightClickPrompt("Cancel pipe");
        // Right click cancels the pipe in progress.
        if (InputFixed.GetMouseButtonDown(1))
        {
            buildingFromHandle = null;
            return false;
        }

        float pipeRadius = Constants.pipeTypeRadii[buildingFrom->pipeType];
        Vector3 startPos = buildingFrom->getPosition(world);
        // The pipe already leading into a sphere gives the incoming direction and may be passed.
        ConnectionPoint* prevCP = null;
        Vector3? prevPipePos = null;
        // Only an intermediate start can have a pipe on its other side.
        if (buildingFrom->connectionType == ConnectionPointType.IntermediateConnection)
        {
            ConnectionPoint* otherSide = NodeLogic.intermediateGetOtherSide(world, buildingFrom);
            if (otherSide->connectedTo != ConnectionPointHandle.Null)
            {
                prevCP = otherSide;
                prevPipePos = world.get(otherSide->connectedTo)->getPosition(world);
            }
        }

        // Scrolling lifts a free end off its surface, in steps, up to maxPlacementHeight.
        if (Input.mouseScrollDelta.y != 0)
            pipePlacementStep = Mathf.Clamp(pipePlacementStep + (Input.mouseScrollDelta.y > 0 ? 1 : -1), 0, 4);
        // Example: radius 0.1 with step 3 gives 0.2 + 0.75 = 0.95; step 4 gives 1.2, capped at a
        // maxPlacementHeight of 1.
        float placementHeight = Mathf.Min(pipeRadius * 2f + pipePlacementStep * 0.25f, maxPlacementHeight);

        ConnectionPointBody endBody = CheckPipeEndUnderCursor();
        ConnectionPoint* endCP = endBody != null ? endBody.getConnectionPoint() : null;
        // A connected point, or one on the same owner as the start, is not a valid end, so the
        // cursor is treated as a surface target.
        bool endIsExistingPoint = endCP != null && endCP->connectedTo == ConnectionPointHandle.Null && endCP->owner != buildingFrom->owner;
        Vector3 endPos;
        Vector3 endNormal;
        if (endIsExistingPoint)
        {
            endPos = endCP->getPosition(world);
            // A zero normal here later makes wall routing fail with "No wall to route along".
            endNormal = FindNearestWallNormal(endPos, maxPlacementHeight * 2f);
        }
        else
        {
            Utils.PlacementInfo surface = Utils.GetAttachSurfaceAtCursor(interactDistance);
            // No pipe-accepting surface: a red straight preview follows the cursor and nothing can
            // be placed.
            if (!surface.valid || (surface.placeTypes & PlacementTargetProvider.PlacementTypes.Pipes) == 0)
            {
                temporaryPipeBody.fromPos = startPos;
                temporaryPipeBody.pipeScale = pipeRadius * 2f;
                UpdateCurrentPipeEndpoint();
                UpdatePipeMeshMaterial(false);
                gameHud.ChangeLeftClickPrompt("Place pipe", false, "Can't place here", false);
                gameHud.SetCrosshairStyle(CrosshairStyle.PipeNotAllowed);
                return false;
            }
            gameHud.ChangeScrollWheelPrompt("Height");
            endNormal = surface.normal.normalized;
            // The free end floats placementHeight off the surface along its normal.
            endPos = surface.position + endNormal * placementHeight;
            placementMarker.position = endPos;
            placementMarker.localScale = Vector3.one * pipeRadius * 2f;
        }

        string verb = endIsExistingPoint ? "Connect" : "Place";
        float length = Vector3.Distance(startPos, endPos);
        // A straight pipe must be within maxPipeLength, bend acceptably after the incoming pipe,
        // and have a clear sweep.
        bool straightClear = length <= maxPipeLength
            && (!prevPipePos.HasValue || IsAngleAcceptable(prevPipePos.Value, startPos, endPos))
            && IsSegmentClear(startPos, endPos, pipeRadius, buildingFrom, endIsExistingPoint ? endCP : null, prevCP);
        bool actionTaken;
        if (straightClear)
        {
            temporaryPipeBody.fromPos = startPos;
            temporaryPipeBody.toPos = endPos;
            temporaryPipeBody.pipeScale = pipeRadius * 2f;

            int cost = InputActionManager.calculatePipeCost(startPos, endPos);
            int availableObtainium = world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium);
            bool canAfford = DEBUG_NO_COST || cost <= availableObtainium;
            bool inReach = Vector3.SqrMagnitude(transform.position - endPos) < interactDistance * interactDistance;
            bool ok = canAfford && inReach;
            string invalidReason = inReach ? (canAfford ? null : $"Need {cost - availableObtainium} more Obtainium") : "Point out of range";
            UpdatePipeMeshMaterial(ok);
            gameHud.ChangeLeftClickPrompt($"{verb} pipe", ok, invalidReason, false);
            gameHud.SetCrosshairStyle(ok ? (endIsExistingPoint ? CrosshairStyle.PointingAtConnect : CrosshairStyle.PipePlace) : CrosshairStyle.PipeNotAllowed);
            if (!ok || !InputFixed.GetMouseButtonDown(0))
                return false;

            PipeTargetNetworkIdentifier end = endIsExistingPoint ? endCP : endPos;
            // An empty corner list makes addMultiplePipes lay a single pipe.
            ConnectionPointNetworkIdentifier newHandle = PiperMain.p.game.inputActionManager.addMultiplePipes(buildingFrom, new List<Vector3>(), end);
            buildingFromHandle = endIsExistingPoint ? null : (ConnectionPointNetworkIdentifier?)newHandle;
            PiperMain.p.game.soundEffectManager.playOnce("Ping");
            return true;
        }

        // The straight pipe is blocked, too long or too sharp a bend: route along the walls instead.
        if (TryFindAndShowAltPath(buildingFrom, startPos, endPos, endNormal, endIsExistingPoint, endCP,
            placementHeight, pipeRadius, prevPipePos, prevCP, out actionTaken, out string failReason))
            return actionTaken;
        // No clean route was shown, so the diagnostic view explains why.
        ShowDiagnosticAltPath(buildingFrom, startPos, endPos, endNormal, endIsExistingPoint, endCP,
            placementHeight, pipeRadius, prevPipePos, prevCP, out actionTaken);
        return actionTaken;
    }

    /// <summary>
    /// Tries routes via 0, 1 and 2 intermediate walls in turn and returns the first whose segments
    /// are all clear. Routes with more segments than there are holograms are skipped. When none is
    /// clear, the first route built is returned with found set, so the caller can show where it is
    /// blocked.
    /// </summary>
    private unsafe AltPathResult TryFindAltPath(Vector3 startPos, Vector3 endPos, Vector3 endNormal,
        float placementHeight, float maxPlacementHeight, Vector3? prevPipePos, float pipeRadius,
        ConnectionPoint* buildingFrom, ConnectionPoint* endCP, ConnectionPoint* prevCP)
    {
        AltPathResult result = new AltPathResult { found = false, waypoints = new List<Vector3>() };
        // The start's wall is searched within twice maxPlacementHeight; the end normal comes from
        // the caller.
        Vector3 startNormal = FindNearestWallNormal(startPos, maxPlacementHeight * 2f);
        if (startNormal == Vector3.zero || endNormal == Vector3.zero)
        {
            result.failReason = "No wall to route along";
            return result;
        }

        // Fewest walls first. A route that is blocked is kept only until a clear one turns up, so
        // the caller can still show where it is blocked.
        List<Vector3> firstFound = null;
        // Each segment must be at least the pipe diameter long.
        float minSegLength = pipeRadius * 2f;
        for (int walls = 0; walls <= 2; walls++)
        {
            var waypoints = new List<Vector3> { startPos };
            if (!TryBuildPath(waypoints, startPos, startNormal, endPos, endNormal, walls, placementHeight,
                maxPlacementHeight, pipeRadius, prevPipePos, minSegLength, buildingFrom, endCP, prevCP))
                continue;
            if (waypoints.Count - 1 > altPathHolograms.Length)
                continue;
            if (AreAllSegmentsClear(waypoints, buildingFrom, endCP, pipeRadius, prevCP))
            {
                result.found = true;
                result.waypoints = waypoints;
                return result;
            }
            // Only the first blocked route is kept; later ones do not replace it.
            firstFound ??= waypoints;
        }

        if (firstFound == null)
        {
            result.failReason = "No route along the walls";
            return result;
        }
        result.found = true;
        result.waypoints = firstFound;
        return result;
    }
}
