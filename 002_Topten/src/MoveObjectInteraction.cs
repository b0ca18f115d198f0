/*
 * Moves and deletes props in two states switched by selectedSomething. While browsing, the
 * highlight follows any IAmMovable hit within interactionRange. A left click picks the object up,
 * and holding the right button on it for deleteHoldTime seconds queues its deletion. While
 * carrying, a hologram follows the surface under the cursor and the scroll wheel rotates it.
 * Placement must pass both the distance rules and a range check; a left click then queues a move
 * using the hologram's rotation, and a right click cancels. Both click paths return to browsing.
 */
using UnityEngine;

public class MoveObjectInteraction : InteractionMode
{
    
    /// <summary>
    /// Identifies the carried prop; it is meaningful only while selectedSomething is true.
    /// </summary>
    private PropNetworkIdentifier currentlyMoving;
    /// <summary>
    /// PropBehaviour of the carried prop, passed to distanceVisuals.Update while carrying.
    /// </summary>
    private PropBehaviour _movingPropBehaviour;
    public float interactionRange = 10f;
    public GameObject hologramInstance;

    private bool selectedSomething;
    /// <summary>
    /// Accumulated rotation in degrees; it is never reset, so the next move starts at the last
    /// angle.
    /// </summary>
    public float rotationAmount = 37f;
    const float rotateSpeed = 6f;
    private PropPlacementSettings _settings;
    public PropPlacementDistanceVisuals distanceVisuals;
    /// <summary>
    /// Seconds the right button must be held on one movable to delete it.
    /// </summary>
    const float deleteHoldTime = 1.5f;
    /// <summary>
    /// _deleteHoldTarget is the movable being hold-deleted, or null; the timer counts toward
    /// deleteHoldTime and both are reset together.
    /// </summary>
    private float _deleteHoldTimer = 0f;
    private IAmMovable _deleteHoldTarget = null;
    
    public override ResearchId requiredResearch { get; } = ResearchId.Base;

    public override string GetUIID()
    {
        return "move-mode";
    }

    public override string GetEnglishName()
    {
        return "Move Machine mode";
    }

    private void Awake()
    {
        distanceVisuals.Initialize(transform);
    }

    /// <summary>
    /// Clears the hologram, distance visuals, delete hold and highlight.
    /// </summary>
    public override void DeactivateMode()
    {
        base.DeactivateMode();
        hologramInstance.GetComponentInChildren<HologramProp>().DestroyHologram();
        distanceVisuals.Cleanup();
        _deleteHoldTarget = null;
        _deleteHoldTimer = 0f;
        gameHud.ClearCrosshairProgress();
        ChangeHighlight(); // clear highlight
    }

    /// <summary>
    /// Uses interactionRange rather than interactDistance. It reads hit.transform, which is the
    /// rigidbody's transform when the collider has one.
    /// </summary>
    IAmMovable CheckMovableEndUnderCursor()
    {
        FirstPersonController fpc = PiperMain.p.game.playerObject;
        if (fpc.raycastHitsCount == 0)
            return null;
        RaycastHit hit = fpc.raycastHits[0];
        if (hit.distance > interactionRange)
            return null;
        return hit.transform.GetComponent<IAmMovable>(); 
    }
    
    /// <summary>
    /// Enters the carrying state: it records the prop's identifier, spawns its hologram and looks
    /// up its placement settings. If no settings are found, _settings takes its default value.
    /// </summary>
    public unsafe void StartMovingPropByHandle(PropHandle handle)
    {
        currentlyMoving = new PropNetworkIdentifier(PiperMain.p.game.world.get(handle));
        selectedSomething = true;
        hologramInstance.GetComponentInChildren<HologramProp>().SpawnHologram(currentlyMoving.propPrototypeId);
        _ = Constants.propPlacementSettings.TryGetValue(currentlyMoving.propPrototypeId, out _settings);        
    }

    /// <summary>
    /// While carrying, the highlight is not updated, so the picked object stays highlighted until
    /// browsing resumes.
    /// </summary>
    public override void UpdateHighlight()
    {
        if (!selectedSomething)
        {
            IAmMovable prop = CheckMovableEndUnderCursor();
            ChangeHighlight(prop != null ? prop.GetGameObject() : null);
        }
    }
    
    private bool HologramInInteractionRange()
    {
        if (hologramInstance == null)
            return false;
        // Measures from this mode's own transform to the hologram's placed position, strictly
        // below interactionRange.
        return Vector3.Distance(transform.position, hologramInstance.transform.position) < interactionRange;
    }

    public override unsafe bool ModeUpdate()
    {
        UpdateHighlight();
        // All prompts are cleared every frame, and the branches below set only the ones that
        // apply.
        gameHud.ChangeLeftClickPrompt("");
        gameHud.ChangeRightClickPrompt(cameFromSuperTool ? "Cancel" : "");
        gameHud.ChangeScrollWheelPrompt("");

        if (!selectedSomething)
        {
            IAmMovable movable = CheckMovableEndUnderCursor();
            // The delete hold is cancelled if the cursor moves to another movable or off all of
            // them, or if the right button is released.
            if (_deleteHoldTarget != null && (movable != _deleteHoldTarget || !InputFixed.GetMouseButton(1)))
            {
                _deleteHoldTarget = null;
                _deleteHoldTimer = 0f;
                gameHud.ClearCrosshairProgress();
            }
            if (movable == null)
            {
                // With nothing movable under the cursor, a right click returns a super-tool
                // session to mode 0.
                if (cameFromSuperTool && InputFixed.GetMouseButtonDown(1))
                    FindObjectOfType<InteractionModeSelector>().SkipToMode(0);
                return false;
            }

            gameHud.ChangeLeftClickPrompt("Move");
            if (movable.CanBeDeletedViaMove())
                gameHud.ChangeRightClickPrompt("Delete", true, "", true);
            if (InputFixed.GetMouseButtonDown(0))
            {
                _movingPropBehaviour = Utils.getPropBehaviour(movable.GetGameObject().transform);
                StartMovingPropByHandle(movable.GetHandle());
                return true;
            }
            // A delete hold starts only on a fresh right press on a deletable object.
            if (_deleteHoldTarget == null && movable.CanBeDeletedViaMove() && InputFixed.GetMouseButtonDown(1))
                _deleteHoldTarget = movable;
            if (_deleteHoldTarget != null)
            {
                _deleteHoldTimer += Time.deltaTime;
                // For example, 0.75 s into the hold the crosshair shows 0.75 / 1.5 = 0.5.
                gameHud.SetCrosshairProgress(_deleteHoldTimer / deleteHoldTime);
                if (_deleteHoldTimer >= deleteHoldTime)
                {
                    // The prop under the cursor this frame is the held target, since the check
                    // above cancels the hold otherwise.
                    PiperMain.p.game.inputActionManager.add(new DeletePropData { prop = new PropNetworkIdentifier(PiperMain.p.game.world.get(movable.GetHandle())) });
                    _deleteHoldTarget = null;
                    _deleteHoldTimer = 0f;
                    gameHud.ClearCrosshairProgress();
                }
            }
            return false;
        }

        // From here on a prop is being carried.
        gameHud.ChangeRightClickPrompt("Cancel");
        if (InputFixed.GetMouseButtonDown(1))
        {
            selectedSomething = false;
            hologramInstance.GetComponentInChildren<HologramProp>().DestroyHologram();
            distanceVisuals.Cleanup();
            return false;
        }

        Utils.PlacementInfo surface = Utils.GetAttachSurfaceAtCursor(interactionRange);
        if (!surface.valid)
        {
            distanceVisuals.Cleanup();
            hologramInstance.SetActive(false);
            gameHud.ChangeLeftClickPrompt("Place", false, "Can't place here");
            return false;
        }

        gameHud.ChangeScrollWheelPrompt("Rotate", true, "");
        // Each scroll unit turns the hologram by 6 degrees, for example 37 to 43 after one notch
        // up.
        rotationAmount += Input.mouseScrollDelta.y * rotateSpeed;
        ObjectPlacerBase.ShowHologramOnSurface(hologramInstance, surface, rotationAmount);

        distanceVisuals.Update(surface.position, surface.normal, _settings, _movingPropBehaviour);
        bool allowed = distanceVisuals.IsPlacementAllowed(surface.position, _settings, out string reason);
        // The range check runs after the distance rules and replaces their reason with its own.
        if (allowed && !HologramInInteractionRange())
        {
            allowed = false;
            reason = "Point out of range";
        }
        gameHud.ChangeLeftClickPrompt("Place", allowed, reason);
        hologramInstance.GetComponentInChildren<HologramProp>().SetState(allowed);
        if (!allowed || !InputFixed.GetMouseButtonDown(0))
            return false;

        PiperMain.p.game.inputActionManager.add(new MovePropData
        {
            prop = currentlyMoving,
            position = (Vec3f)surface.position,
            eulerRotation = (Vec3f)hologramInstance.transform.eulerAngles
        });
        // After queueing the move, the mode returns to browsing and false is returned, unlike
        // pick-up, which returns true.
        selectedSomething = false;
        hologramInstance.GetComponentInChildren<HologramProp>().DestroyHologram();
        distanceVisuals.Cleanup();
        return false;
    }

    public override bool ObjectOfInterestUnderCursor()
    {
        FirstPersonController fpc = PiperMain.p.game.playerObject;
        // Unlike CheckMovableEndUnderCursor, this uses interactDistance and the collider's
        // component, and also requires isSuperAccessable.
        return fpc.raycastHitsCount > 0 && fpc.raycastHits[0].distance <= interactDistance && fpc.raycastHits[0].collider.GetComponent<IAmMovable>() != null && fpc.raycastHits[0].collider.GetComponent<IAmMovable>().isSuperAccessable(); 
    }
}
