/*
 * Builds chains of platform segments with clicks and a hologram preview. While startPosition is
 * INVALID, a left click picks a start point, either an existing platform or a spot offset from a
 * surface, and a right click on a platform queues its deletion; once a start exists, a left click
 * queues a PlacePlatformData from start to the cursor point and moves the start there, while a
 * right click cancels. Each frame ModeUpdate works out the target, both end points and the error
 * conditions, then drives prompts and holograms from those same values before reading the mouse.
 */
using UnityEngine;
using UnityEngine.UIElements;


public class PlatformInteraction : InteractionMode
{
    /// <summary>
    /// Positions of the two segment ends; a missing end is INVALID_VECTOR3, and endIdentifier is
    /// left unset when nothing usable is under the cursor.
    /// </summary>
    struct FinalPositions
    {
        public Vector3 start;
        public Vector3 end;
        public PlatformPointNetworkIdentifier endIdentifier;
    }

    public Transform interactorTransform;

    const float maxInteractionRange = 30;
    const float minInteractionRange = 3;
    const float interactionRangeStep = 1;
    const float maxSegmentLength = 15;

    PlatformHologram platformHologramStart;
    PlatformHologram platformHologramEnd;

    private float _currentInteractionRange = maxInteractionRange;
    /// <summary>
    /// Reach depends on the state: with no start chosen it is maxSegmentLength (15), once a start
    /// is set it is _currentInteractionRange (30).
    /// </summary>
    float currentInteractionRange
    {
        get
        {
            if (startPosition.isInvalid())
                return maxSegmentLength;
            return _currentInteractionRange;
        }
    }
    /// <summary>
    /// Kept across frames; INVALID means no segment is in progress.
    /// </summary>
    PlatformPointNetworkIdentifier startPosition = PlatformPointNetworkIdentifier.INVALID;



    //------------------ INTERACTIONMODE ------------------//

    public override void SetupMode(VisualElement root)
    {
        base.SetupMode(root);
        PlatformHologram origin = Resources.Load<PlatformHologram>("PlatformHologram");
        // The PlatformHologram resource must exist; both copies made from it begin with landing
        // and strip hidden.
        SUtil.ReleaseAssert(origin != null, "");
        platformHologramStart = GameObject.Instantiate(origin);
        platformHologramEnd = GameObject.Instantiate(origin);
        platformHologramStart.landing.SetActive(false);
        platformHologramStart.strip.SetActive(false);
        platformHologramEnd.landing.SetActive(false);
        platformHologramEnd.strip.SetActive(false);
    }

    public override ResearchId requiredResearch { get => ResearchId.FixFoamHarvestingUnlock; }

    public override string GetUIID()
    {
        return "platform-mode";
    }

    public override string GetEnglishName()
    {
        return "Platform manipulation mode";
    }

    public override void DeactivateMode()
    {
        base.DeactivateMode();
        // Leaving the mode drops any half-made segment, so the next activation starts fresh.
        startPosition = PlatformPointNetworkIdentifier.INVALID;
        platformHologramStart.landing.SetActive(false);
        platformHologramStart.strip.SetActive(false);
        platformHologramEnd.landing.SetActive(false);
        platformHologramEnd.strip.SetActive(false);
    }

    /// <summary>
    /// Returns true on a frame where a click was acted on (delete, pick start or place), false
    /// otherwise.
    /// </summary>
    public override unsafe bool ModeUpdate()
    {
        PlatformBehaviour targetPlatformBehaviour = getPlatformUnderCursor();
        Prop* targetPlatform = null;
        if (targetPlatformBehaviour != null)
            targetPlatform = targetPlatformBehaviour.propHandle.p;
        Utils.PlacementInfo attachSurface = Utils.GetAttachSurfaceAtCursor(currentInteractionRange);
        // Distance is measured from the interactor, not along the ray; e.g. with no start the
        // range is 15, so a platform 20 away from the interactor cannot be extended.
        bool targetPlatformIsInvalidConnectionTarget = targetPlatform != null
            && Vector3.Distance(interactorTransform.position, targetPlatform->position) > currentInteractionRange;

        FinalPositions positions = calculateFinalPositions(targetPlatform, attachSurface);
        // Only checked when both ends exist; e.g. ends 16 apart exceed the 15 limit.
        bool segmentTooLong = positions.start != Utils.INVALID_VECTOR3 && positions.end != Utils.INVALID_VECTOR3
            && Vector3.Distance(positions.start, positions.end) > maxSegmentLength;
        // Starting from a platform, the next end may not hang on a steep surface: an attach normal
        // with |y| below 0.5, closer to a wall than a floor, is refused unless a platform is
        // targeted.
        bool tryingToPlaceSecondFloatingPlatform = startPosition.isPlatform && targetPlatform == null
            && attachSurface.valid && Mathf.Abs(attachSurface.normal.y) < 0.5f;
        updateToolLabels(targetPlatform, targetPlatformIsInvalidConnectionTarget, attachSurface, segmentTooLong, tryingToPlaceSecondFloatingPlatform);

        if (startPosition.isInvalid())
        {
            // With no start, the would-be start point is previewed on the start hologram and no
            // strip is drawn.
            updateHolograms(targetPlatformBehaviour, positions.end, Utils.INVALID_VECTOR3, false);
            if (targetPlatform != null && InputFixed.GetMouseButtonDown(1))
            {
                PiperMain.p.game.inputActionManager.add(new DeletePropData { prop = new PropNetworkIdentifier(targetPlatform) });
                return true;
            }
            if (InputFixed.GetMouseButtonDown(0) && positions.endIdentifier.isValid && !targetPlatformIsInvalidConnectionTarget)
            {
                startPosition = positions.endIdentifier;
                return true;
            }
            return false;
        }

        updateHolograms(targetPlatformBehaviour, positions.start, positions.end, segmentTooLong || tryingToPlaceSecondFloatingPlatform);
        // Right click cancels the pending segment whatever is under the cursor.
        if (InputFixed.GetMouseButtonDown(1))
        {
            startPosition = PlatformPointNetworkIdentifier.INVALID;
            return false;
        }
        // Placing needs a fresh left click and a valid end, and the three error checks below also
        // block it, matching the prompts shown.
        if (!InputFixed.GetMouseButtonDown(0) || !positions.endIdentifier.isValid)
            return false;
        if (segmentTooLong || tryingToPlaceSecondFloatingPlatform || targetPlatformIsInvalidConnectionTarget)
            return false;

        PiperMain.p.game.inputActionManager.add(new PlacePlatformData { start = startPosition, end = positions.endIdentifier });
        // The next segment starts from the platform this one ends on.
        startPosition = positions.endIdentifier;
        // Marking the new start as a platform hides its landing hologram and makes the
        // steep-surface rule apply to the next segment.
        startPosition.isPlatform = true;
        return true;
    }

    /// <summary>
    /// The start is the chosen start point; the end snaps onto a targeted platform, else sits on
    /// the surface at the cursor. A missing point is INVALID_VECTOR3.
    /// </summary>
    private unsafe FinalPositions calculateFinalPositions(Prop* targetPlatform, Utils.PlacementInfo attachSurface)
    {
        FinalPositions positions = new FinalPositions { start = Utils.INVALID_VECTOR3, end = Utils.INVALID_VECTOR3 };
        if (!startPosition.isInvalid())
            positions.start = startPosition.position;

        if (targetPlatform != null)
        {
            positions.end = targetPlatform->position;
            // A targeted platform snaps the end to the platform's own position and marks it as a
            // platform.
            positions.endIdentifier = new PlatformPointNetworkIdentifier { isValid = true, isPlatform = true, position = targetPlatform->position };
        }
        else if (attachSurface.valid)
        {
            positions.end = calculateOffsetPosition(attachSurface);
            // A surface end is pushed off the surface by calculateOffsetPosition, and isPlatform
            // stays unset.
            positions.endIdentifier = new PlatformPointNetworkIdentifier { isValid = true, position = (Vec3f)positions.end };
        }
        return positions;
    }

    private unsafe void updateToolLabels(Prop* targetPlatform, bool targetPlatformIsInvalidConnectionTarget, Utils.PlacementInfo attachSurfaceAtCursor, bool segmentTooLong, bool tryingToPlaceSecondFloatingPlatform)
    {
        // The left prompt names the click ModeUpdate would act on or the reason it refuses; an
        // empty prompt means a left click does nothing.
        bool startPositionInvalid = startPosition.isInvalid();

        if (startPositionInvalid)
        {
            if (targetPlatform != null)
            {
                if (targetPlatformIsInvalidConnectionTarget)
                    gameHud.ChangeLeftClickPrompt(""); // targeted platform is too far
                else
                    gameHud.ChangeLeftClickPrompt("LMB: extend platform");
                gameHud.ChangeRightClickPrompt("RMB: delete platform");
            }
            else if (attachSurfaceAtCursor.valid)
            {
                gameHud.ChangeLeftClickPrompt("LMB: start platform");
                gameHud.ChangeRightClickPrompt("");
            }
            else
            {
                gameHud.ChangeLeftClickPrompt("");
                gameHud.ChangeRightClickPrompt("");
            }
        }
        else
        {
            if (segmentTooLong)
            {
                gameHud.ChangeLeftClickPrompt("Segment too long");
            } else if (tryingToPlaceSecondFloatingPlatform) {
                gameHud.ChangeLeftClickPrompt("Next segment must be grounded");
            }
            else
            {
                if (targetPlatform != null)
                {
                    if (targetPlatformIsInvalidConnectionTarget)
                        gameHud.ChangeLeftClickPrompt(""); // targeted platform is too far
                    else
                        gameHud.ChangeLeftClickPrompt("LMB: connect platform");
                }
                else
                {
                    if (attachSurfaceAtCursor.valid)
                        gameHud.ChangeLeftClickPrompt("LMB: place platform");
                    else
                        gameHud.ChangeLeftClickPrompt("");
                }
            }
            gameHud.ChangeRightClickPrompt("RMB: cancel platform");
        }
    }

    /// <summary>
    /// The strip sits at the end point, faces the start and is stretched along z by the segment
    /// length; e.g. start (0,0,0) and end (0,0,10) give a z scale of 10.
    /// </summary>
    private void updateHolograms(PlatformBehaviour targetPlatformBehaviour, Vector3 finalStart, Vector3 finalEnd, bool placementError)
    {
        if (finalStart != Utils.INVALID_VECTOR3)
            platformHologramStart.transform.position = finalStart;
        if (finalEnd != Utils.INVALID_VECTOR3)
        {
            platformHologramEnd.transform.position = finalEnd;
            platformHologramEnd.strip.transform.position = finalEnd;
            platformHologramEnd.strip.transform.LookAt(finalStart);
            platformHologramEnd.strip.transform.localScale = new Vector3(
                1, 1, Vector3.Distance(finalStart, finalEnd)
            );
        }

        // The start landing shows only for a start not on a platform, the end landing only when no
        // platform is targeted, since an existing platform serves as the landing.
        platformHologramStart.landing.SetActive(
            finalStart != Utils.INVALID_VECTOR3 && !startPosition.isPlatform
        );
        platformHologramEnd.landing.SetActive(
            finalEnd != Utils.INVALID_VECTOR3 && targetPlatformBehaviour == null
        );
        platformHologramEnd.strip.SetActive(
            finalEnd != Utils.INVALID_VECTOR3
        );

        platformHologramStart.setError(placementError);
        platformHologramEnd.setError(placementError);
    }
    /// <summary>
    /// Pushes the point out along the normal, by 1 on a vertical wall (normal y 0) down to 0.1 on a
    /// floor or ceiling (|y| 1); e.g. |y| 0.5 gives 0.55.
    /// </summary>
    static Vector3 calculateOffsetPosition(Utils.PlacementInfo attachSurface)
    {
        float placementOffset = 0f;
        float axisDot = Mathf.Abs(attachSurface.normal.y);
        placementOffset = Mathf.Lerp(1f, 0.1f, axisDot);
        return attachSurface.position + (attachSurface.normal * placementOffset);
    }

    private PlatformBehaviour getPlatformUnderCursor()
    {
        var player = PiperMain.p.game.playerObject;
        if (player.raycastHitsCount == 0) return null;

        // Only the first hit counts; e.g. a hit 20 away with no start chosen (range 15) yields no
        // platform.
        var raycast = player.raycastHits[0];
        if (raycast.distance > currentInteractionRange) return null;

        return Utils.getPropBehaviour<PlatformBehaviour>(raycast.transform);
    }
}
