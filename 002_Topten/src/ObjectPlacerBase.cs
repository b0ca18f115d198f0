/*
 * Holds the placement logic shared by modes that place currentlyPlacing. Activation spawns the
 * hologram. Each frame it checks Obtainium against the craft cost and finds a surface within
 * maxPlacementDistance. It then calls the subclass hooks OnPlacementUpdate and IsPlacementAllowed
 * and rejects spots where a prop blocks the view. With those results it updates the prompts,
 * crosshair and hologram state, places the hologram with the scroll rotation, and queues a
 * placement on left click. Subclasses change behaviour only through the three virtual hooks, and
 * OnDeactivateCleanup runs after the hologram is destroyed.
 */
using UnityEngine;

public abstract class ObjectPlacerBase : InteractionMode
{
    public GameObject hologramInstance;
    public PropPrototypeId currentlyPlacing;
    public float maxPlacementDistance = 10f;
    protected int currentPlaceableIndex = 0;
    public float rotationAmount = 37f;

    const float rotateSpeed = 6f; // degrees per scroll tick

    public override void ActivateMode()
    {
        Debug.Log(GetEnglishName() + " activated");
        base.ActivateMode();
        hologramInstance.GetComponentInChildren<HologramProp>().SpawnHologram(currentlyPlacing);
    }

    public override void DeactivateMode()
    {
        base.DeactivateMode();
        hologramInstance.GetComponentInChildren<HologramProp>().DestroyHologram();
        OnDeactivateCleanup();

        enabled = false;
    }

    public override bool ModeUpdate()
    {
        base.ModeUpdate();
        
        // Prompts are reset every frame before being set again from this frame's checks.
        gameHud.ChangeRightClickPrompt(cameFromSuperTool ? "Cancel" : "", true, "");
        gameHud.ChangeLeftClickPrompt("", true, "");
        gameHud.ChangeScrollWheelPrompt("", true, "");

        // For example, 5 Obtainium against a craft cost of 8 gives false, and the prompt reads
        // "Can't afford".
        bool affordCurrentlyPlacing =
            PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium) >=
            PropPrototypes.instance[currentlyPlacing].craftCost;

        Utils.PlacementInfo attachmentSurface = Utils.GetAttachSurfaceAtCursor(maxPlacementDistance);
        OnPlacementUpdate(attachmentSurface);

        bool validPlacement = true;
        string placementErrorMessage = "";
        if (attachmentSurface.valid)
        {
            // The subclass rule and the blocking check run only on a valid surface; otherwise
            // validPlacement stays true and the early return below handles it.
            validPlacement = IsPlacementAllowed(attachmentSurface, out placementErrorMessage);
            if (validPlacement)
            {
                // The camera-to-surface distance is passed on, and any prop CheckPropUnderCursor
                // returns within it blocks placement.
                float distance = Vector3.Distance(Camera.main.transform.position, attachmentSurface.position);
                PropBehaviour placementTransform = Utils.CheckPropUnderCursor(distance);
                if (placementTransform != null)
                {
                    validPlacement = false;
                    placementErrorMessage = "Placement blocked";
                }
            }
        }

        bool showPlaceAction = attachmentSurface.valid && affordCurrentlyPlacing && validPlacement;
        // A cost failure takes precedence over a placement error in the message.
        string placeOptionErrorMessage = !affordCurrentlyPlacing ? "Can't afford" : (!validPlacement ? placementErrorMessage : "");
        
        gameHud.ChangeLeftClickPrompt("Place", showPlaceAction, placeOptionErrorMessage);
        gameHud.SetCrosshairStyle(showPlaceAction ? CrosshairStyle.Candle : CrosshairStyle.CandleError);
        // Surface validity is left out here because the hologram is hidden right below when the
        // surface is invalid.
        hologramInstance.GetComponentInChildren<HologramProp>().SetState(affordCurrentlyPlacing && validPlacement);

        if (!attachmentSurface.valid)
        {
            // This overwrites the prompt set just above with the surface error.
            gameHud.ChangeLeftClickPrompt("Place", false, "Can't place here");
            hologramInstance.SetActive(false);
            return false;
        }

        gameHud.ChangeScrollWheelPrompt("Rotate", true, "");
        rotationAmount += Input.mouseScrollDelta.y*rotateSpeed;

        ShowHologramOnSurface(hologramInstance, attachmentSurface, rotationAmount);
        // The hologram's scale is forced to one on every frame it is shown.
        hologramInstance.transform.localScale = Vector3.one;
            
        if (cameFromSuperTool) // no clue how to let go of super tools, so you can always right click to get back
        {
            if (InputFixed.GetMouseButtonDown(1))
            {
                InteractionModeSelector modeSelector = FindObjectOfType<InteractionModeSelector>();
                modeSelector.SkipToMode(0);
                return false;
            }            
        }

        // A click is acted on only when the subclass and blocking checks passed.
        if (!validPlacement)
            return false;

        if (InputFixed.GetMouseButtonDown(0))
        {
            PiperMain.p.game.inputActionManager.add(new PlacePropWithCostData()
            {
                propPrototypeId = currentlyPlacing,
                position = attachmentSurface.position,
                eulerRotation = hologramInstance.transform.eulerAngles
            });
            // Returns true on the frame a placement is queued.
            return true;
        }

        return false;
    }

    /// <summary>
    /// Also used by the move mode for the prop it carries.
    /// </summary>
    public static void ShowHologramOnSurface(GameObject hologramInstance, Utils.PlacementInfo attachmentSurface, float rotationAmount)
    {
        // Puts the hologram 0.01 above the surface so it does not sit exactly on it. LookAt points
        // its forward axis along the normal, and the 90-degree turn about X then brings its up
        // axis onto the normal. The final turn spins it about that normal by rotationAmount
        // degrees.
        hologramInstance.SetActive(true);
        hologramInstance.transform.position = attachmentSurface.position + attachmentSurface.normal * 0.01f;
        hologramInstance.transform.LookAt(attachmentSurface.position + attachmentSurface.normal);
        hologramInstance.transform.Rotate(new Vector3(90f, 0f, 0f)); // no clue why model is rotated by default
        hologramInstance.transform.Rotate(new Vector3(0f, rotationAmount, 0f));
    }

    /// <summary>
    /// By default every valid surface is allowed, with an empty reason.
    /// </summary>
    protected virtual bool IsPlacementAllowed(Utils.PlacementInfo placement, out string reason)
    {
        reason = "";
        return true;
    }
    
    /// <summary>
    /// Called every frame with the current surface, including invalid ones, before any validity
    /// checks.
    /// </summary>
    protected virtual void OnPlacementUpdate(Utils.PlacementInfo placement)
    {
    }

    /// <summary>
    /// Runs on deactivation after the hologram has been destroyed.
    /// </summary>
    protected virtual void OnDeactivateCleanup()
    {
    }
}
