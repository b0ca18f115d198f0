/*
 * Junk prop the player can disintegrate, sometimes at the cost of an inventory item. The request
 * is queued as an input action, and the prop's mesh is picked by an index stored in the prop data.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class JunkObjectBehavior : PropBehaviour, IDisintegrate
{
    [FormerlySerializedAs ("givenItem")]
    public InventoryItemPrototypeId editorOnly_givenItem;

    [FormerlySerializedAs ("neededItem")]
    public InventoryItemPrototypeId editorOnly_neededItem = InventoryItemPrototypeId.None;

    public Mesh[] meshes;

    [FormerlySerializedAs("meshIndex")]
    public int editorOnly_meshIndex = 0;

    public JunkObjectBehavior() : base(PropPrototypeId.JunkObject)
    {

    }

    /// <summary>
    /// Queues a DisintegrateData action for this prop instead of changing any state directly.
    /// </summary>
    public void Disintegrate(InteractionMode interactionMode)
    {
        PiperMain.p.game.inputActionManager.add(new DisintegrateData()
        {
            prop = new PropNetworkIdentifier(this)
        });
    }

    /// <summary>
    /// Allowed when the prop data needs no item, or when the inventory holds at least one of the
    /// needed item.
    /// </summary>
    public unsafe bool CanBeDisintegrated(InteractionMode interactionMode)
    {
        InventoryItemPrototypeId cost = propHandle.p->data.junk.neededItem;
        return cost == InventoryItemPrototypeId.None ||
               PiperMain.p.game.world.data.inventory.getCount(cost) > 0;
    }

    public unsafe InventoryItemPrototypeId GetCost(InteractionMode interactionMode)
    {
        return propHandle.p->data.junk.neededItem;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        
        // The meshIndex read from prop data has to fall within the meshes array.
        int meshIndex = propHandle.p->data.junk.meshIndex;
        GetComponent<MeshFilter>().mesh = meshes[meshIndex];
    }
}
