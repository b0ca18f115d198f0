/*
 * A movable lamp prop that switches on a Light in its children on every visual reset. It can
 * always be disintegrated at no cost by queuing a network disintegrate action.
 */
using UnityEngine;

public class PlaceableLampBehavior : PropBehaviour, IAmMovable, IDisintegrate
{
    public PlaceableLampBehavior() : base(PropPrototypeId.PlaceableLamp)
    {
    }

    public PropHandle GetHandle()
    {
        return this.propHandle;
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        // GetComponentInChildren checks this object and its active children and returns the first
        // Light it finds, or null when there is none.
        this.GetComponentInChildren<Light>().enabled = true;
    }

    public void Disintegrate(InteractionMode interactionMode)
    {
        PiperMain.p.game.inputActionManager.add(new DisintegrateData()
        {
            prop = new PropNetworkIdentifier(this)
        });
    }

    public bool CanBeDisintegrated(InteractionMode interactionMode)
    {
        return true;
    }

    public InventoryItemPrototypeId GetCost(InteractionMode interactionMode)
    {
        return InventoryItemPrototypeId.None;
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }
}
