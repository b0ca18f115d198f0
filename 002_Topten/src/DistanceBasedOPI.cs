/*
 * Adds distance rules to placement. On activation it looks up the placement settings for the
 * chosen prototype. On each placement update it hands the surface point to distanceVisuals, and
 * the same object decides whether placement there is allowed, with a reason the base shows in the
 * prompt.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class DistanceBasedOPI : ObjectPlacerBase
{
    public PropPlacementDistanceVisuals distanceVisuals;
    private PropPlacementSettings _settings;

    public override ResearchId requiredResearch { get; } = ResearchId.Base;

    public override string GetUIID()
    {
        return "distance-placer-mode";
    }

    public override string GetEnglishName()
    {
        return "Distance-Based Placer mode";
    }

    private void Awake()
    {
        // distanceVisuals is tied to this mode's transform once, before any Update or Cleanup
        // call.
        distanceVisuals.Initialize(transform);
    }

    public override void ActivateMode()
    {
        // If the prototype has no settings entry, _settings takes its default value and is passed
        // along as is.
        Constants.propPlacementSettings.TryGetValue(currentlyPlacing, out _settings);
        base.ActivateMode();
    }

    protected override void OnPlacementUpdate(Utils.PlacementInfo placement)
    {
        // An invalid surface removes the visuals instead of leaving them at the last valid point.
        if (!placement.valid)
        {
            distanceVisuals.Cleanup();
            return;
        }

        distanceVisuals.Update(placement.position, placement.normal, _settings);
    }

    protected override bool IsPlacementAllowed(Utils.PlacementInfo placement, out string reason)
    {
        return distanceVisuals.IsPlacementAllowed(placement.position, _settings, out reason);
    }

    protected override void OnDeactivateCleanup()
    {
        distanceVisuals.Cleanup();
    }
}
