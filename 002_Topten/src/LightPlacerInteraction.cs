/*
 * Places and removes lamps. Each frame it updates the prompts from the surface at the cursor and
 * from any lamp hit within interactDistance. A left click on a valid surface, with at least one
 * LightUnit in the inventory, queues a lamp placement aligned to the surface normal. A right click
 * on a lamp disintegrates it.
 */
using UnityEngine;

public class LightPlacerInteraction : InteractionMode
{
    public override ResearchId requiredResearch { get; } = ResearchId.LightMakerUnlock;

    public override string GetUIID()
    {
        return "light-mode";
    }

    public override string GetEnglishName()
    {
        return "Spawn Light mode";
    }

    public override bool ModeUpdate()
    {
        // first test to see if head is about to place light
        Utils.PlacementInfo attachmentSurface = Utils.GetAttachSurfaceAtCursor(interactDistance);
        PlaceableLampBehavior target = null;
        
        // The place prompt depends only on surface validity; the LightUnit count is checked only
        // when clicking.
        gameHud.ChangeLeftClickPrompt(attachmentSurface.valid ? "Place Light" : "", true, "");
        
        // A lamp is found only through the nearest raycast hit within interactDistance.
        if (PiperMain.p.game.playerObject.raycastHitsCount > 0 &&
            PiperMain.p.game.playerObject.raycastHits[0].distance <= interactDistance)
            target = Utils.getPropBehaviour<PlaceableLampBehavior>(PiperMain.p.game.playerObject.raycastHits[0].transform);
        
        gameHud.ChangeRightClickPrompt(target != null ? "Remove Lamp" : "", true, "");
        
        if (InputFixed.GetMouseButtonDown(0) && attachmentSurface.valid && PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.LightUnit) > 0)
        {
            PiperMain.p.game.inputActionManager.add(new PlacePropWithCostData()
            {
                propPrototypeId = PropPrototypeId.PlaceableLamp,
                position = attachmentSurface.position,
                eulerRotation = Utils.alignObjectToSurface(attachmentSurface.normal)
            });

            // Returning true marks the frame on which a placement was queued; removal below does
            // the same.
            return true;
        }

        if (InputFixed.GetMouseButtonDown(1) && target != null)
        {
            target.GetComponent<IDisintegrate>().Disintegrate(this);

            return true;
        }

        return false;
    }
}
