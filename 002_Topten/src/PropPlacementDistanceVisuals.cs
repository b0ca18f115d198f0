/*
 * Draws guide lines from a placement point to nearby props that placement must avoid and to the
 * closest prop it must stay near, and checks the same two distance rules. Update searches with
 * physics overlap spheres, caches the props found and redraws the lines; IsPlacementAllowed then
 * judges against that cache, so it should follow an Update for the same point and settings.
 * Initialize must run first, since it sets the parent for new lines and creates the lists Update
 * relies on. LineRenderers are made on demand under the parent, and Cleanup hides them rather than
 * destroying them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PropPlacementDistanceVisuals
{
    /// <summary>
    /// Runtime state below is not serialized and exists only after Initialize.
    /// </summary>
    [NonSerialized] Transform _parent;
    public Material avoidLineMaterial;
    public Material avoidLineMaterialInRange;
    public Material anchorLineMaterial;
    public Material anchorLineMaterialInRange;

    [NonSerialized] List<LineRenderer> _avoidLines;
    [NonSerialized] LineRenderer _anchorLine;
    [NonSerialized] List<PropBehaviour> _cachedAvoids;
    [NonSerialized] PropBehaviour _cachedAnchor;

    /// <summary>
    /// 20 segments give 21 points per arced line.
    /// </summary>
    const int ArcSegments = 20;
    /// <summary>
    /// Below this |dot| a line counts as lying along the plane and is drawn as an arc.
    /// </summary>
    const float SamePlaneDotThreshold = 0.3f;

    public void Initialize(Transform parent)
    {
        _parent = parent;
        _avoidLines = new List<LineRenderer>();
        _cachedAvoids = new List<PropBehaviour>();
    }

    public void Update(Vector3 placementPos, Vector3 planeNormal, PropPlacementSettings settings, PropBehaviour exclude = null)
    {
        if (settings == null)
        {
            Cleanup();
            return;
        }

        // A prop outside avoidDetectionRange is neither drawn nor checked by IsPlacementAllowed.
        _cachedAvoids = FindNearbyPropsOfType(placementPos, settings.avoidDetectionRange, settings.avoidId, exclude);
        _cachedAnchor = FindClosestPropOfType(placementPos, settings.anchorDetectionRange, settings.anchorId, exclude);

        UpdateAvoidLines(placementPos, planeNormal, settings);
        UpdateAnchorLine(placementPos, planeNormal, settings);
    }

    public bool IsPlacementAllowed(Vector3 placementPos, PropPlacementSettings settings, out string reason)
    {
        if (settings == null)
        {
            reason = "";
            return true;
        }

        // A prop strictly closer than avoidMinDistance fails placement, one exactly at it passes;
        // the first offender found names the message.
        if (settings.avoidId != PropPrototypeId.None && _cachedAvoids != null)
        {
            foreach (var avoid in _cachedAvoids)
            {
                if (Vector3.Distance(placementPos, avoid.transform.position) < settings.avoidMinDistance)
                {
                    reason = "Too close to " + PropPrototypes.instance[settings.avoidId].name;
                    return false;
                }
            }
        }

        if (settings.anchorId != PropPrototypeId.None)
        {
            // With an anchor type set, a missing anchor or one farther than anchorMaxDistance
            // fails; exactly at the limit passes.
            if (_cachedAnchor == null || Vector3.Distance(placementPos, _cachedAnchor.transform.position) > settings.anchorMaxDistance)
            {
                reason = "Too far from " + PropPrototypes.instance[settings.anchorId].name;
                return false;
            }
        }

        reason = "";
        return true;
    }

    public void Cleanup()
    {
        if (_avoidLines != null)
        {
            foreach (var lr in _avoidLines)
                if (lr != null) lr.gameObject.SetActive(false);
        }
        if (_anchorLine != null)
            _anchorLine.gameObject.SetActive(false);

        _cachedAvoids?.Clear();
        _cachedAnchor = null;
    }

    void UpdateAvoidLines(Vector3 placementPos, Vector3 planeNormal, PropPlacementSettings settings)
    {
        // Lines grow to the highest count seen and are reused; surplus ones are hidden by the next
        // loop.
        EnsureAvoidLineCount(_cachedAvoids.Count);

        for (int i = 0; i < _cachedAvoids.Count; i++)
        {
            _avoidLines[i].gameObject.SetActive(true);
            float dist = Vector3.Distance(placementPos, _cachedAvoids[i].transform.position);
            Material mat = dist < settings.avoidMinDistance ? avoidLineMaterialInRange : avoidLineMaterial;
            UpdateLine(_avoidLines[i], placementPos, _cachedAvoids[i].transform.position, planeNormal, mat);
        }
        for (int i = _cachedAvoids.Count; i < _avoidLines.Count; i++)
            _avoidLines[i].gameObject.SetActive(false);
    }

    void UpdateAnchorLine(Vector3 placementPos, Vector3 planeNormal, PropPlacementSettings settings)
    {
        if (_cachedAnchor == null)
        {
            if (_anchorLine != null)
                _anchorLine.gameObject.SetActive(false);
            return;
        }

        if (_anchorLine == null)
            _anchorLine = CreateLineRenderer("AnchorLine");

        _anchorLine.gameObject.SetActive(true);
        float dist = Vector3.Distance(placementPos, _cachedAnchor.transform.position);
        // Here the in-range material marks an anchor near enough, while for avoid lines it marks
        // one too close.
        Material mat = dist <= settings.anchorMaxDistance ? anchorLineMaterialInRange : anchorLineMaterial;
        UpdateLine(_anchorLine, placementPos, _cachedAnchor.transform.position, planeNormal, mat);
    }

    void UpdateLine(LineRenderer lr, Vector3 from, Vector3 to, Vector3 planeNormal, Material mat)
    {
        if (mat != null)
            lr.material = mat;

        // The line starts 0.02 above the point along the normal.
        Vector3 offset = from + planeNormal * 0.02f;
        float dot = Mathf.Abs(Vector3.Dot((to - from).normalized, planeNormal));

        if (dot < SamePlaneDotThreshold)
        {
            // The arc rises along the normal by sag·4t(1−t), peaking at t = 0.5 with the full sag;
            // sag is 0.3 of the distance capped at 2, e.g. 5 units gives 1.5 and 10 units gives 2.
            float sag = Mathf.Min(Vector3.Distance(offset, to) * SamePlaneDotThreshold, 2.0f);
            lr.positionCount = ArcSegments + 1;
            for (int i = 0; i <= ArcSegments; i++)
            {
                float t = i / (float)ArcSegments;
                lr.SetPosition(i, Vector3.Lerp(offset, to, t) + planeNormal * (sag * 4f * t * (1f - t)));
            }
        }
        else
        {
            lr.positionCount = 2;
            lr.SetPosition(0, offset);
            lr.SetPosition(1, to);
        }
    }

    void EnsureAvoidLineCount(int count)
    {
        while (_avoidLines.Count < count)
            _avoidLines.Add(CreateLineRenderer($"AvoidLine_{_avoidLines.Count}"));
    }

    LineRenderer CreateLineRenderer(string goName)
    {
        var go = new GameObject(goName);
        go.transform.SetParent(_parent);
        var lr = go.AddComponent<LineRenderer>();
        lr.useWorldSpace = true;
        lr.startWidth = 0.05f;
        lr.endWidth = 0.05f;
        lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        lr.receiveShadows = false;
        return lr;
    }

    static List<PropBehaviour> FindNearbyPropsOfType(Vector3 center, float radius, PropPrototypeId id, PropBehaviour exclude = null)
    {
        var result = new List<PropBehaviour>();
        if (id == PropPrototypeId.None) return result;

        var seen = new HashSet<PropBehaviour>();
        foreach (var col in Physics.OverlapSphere(center, radius))
        {
            PropBehaviour p = Utils.getPropBehaviour(col.transform);
            // One prop can own several colliders; the seen set lets each prop through once.
            if (p == null || p.PropPrototypeId != id || !seen.Add(p)) continue;
            if (p == exclude) continue;
            result.Add(p);
        }
        return result;
    }

    static PropBehaviour FindClosestPropOfType(Vector3 center, float radius, PropPrototypeId id, PropBehaviour exclude = null)
    {
        if (id == PropPrototypeId.None) return null;

        PropBehaviour closest = null;
        float closestDist = float.MaxValue;
        var seen = new HashSet<PropBehaviour>();
        foreach (var col in Physics.OverlapSphere(center, radius))
        {
            PropBehaviour p = Utils.getPropBehaviour(col.transform);
            if (p == null || p.PropPrototypeId != id || !seen.Add(p)) continue;
            if (p == exclude) continue;
            // Distance is to the prop's transform, not its collider, so the chosen anchor's
            // transform can lie outside the search radius.
            float dist = Vector3.Distance(center, p.transform.position);
            if (dist < closestDist)
            {
                closestDist = dist;
                closest = p;
            }
        }
        return closest;
    }
}
