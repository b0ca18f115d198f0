/*
 * A prop whose Update refreshes its open socket's visuals while the world still holds prop data
 * for it. It can be disintegrated by queuing a network input action, but only while the inventory
 * holds a disintegrator charge.
 */
using UnityEngine;

public class OpenableBehavior : PropBehaviour, IDisintegrate
{
    public ItemSocket openSocket;

    public OpenableBehavior(PropPrototypeId id) : base(id)
    {
    }

    public override unsafe void Update()
    {
        if (this.openSocket == null)
            return;
        // Skips the refresh when the world has no prop for this handle and prototype, so the
        // socket is never updated for a missing prop.
        Prop* prop = PiperMain.p.game.world.tryGet(this.propHandle, this.PropPrototypeId);
        if (prop == null)
            return;
        this.openSocket.UpdateVisuals();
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
        return PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.DisintegratorCharge) > 0;
    }

    public InventoryItemPrototypeId GetCost(InteractionMode interactionMode)
    {
        return InventoryItemPrototypeId.DisintegratorCharge;
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }
}
