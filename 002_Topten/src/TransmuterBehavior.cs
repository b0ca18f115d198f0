/*
 * Movable slot crafter built on the Fabricator prototype that exposes its handle and GameObject
 * and reports the Normal and PipeView tooltip visibility flags.
 */
using Unity.VisualScripting;

public class TransmuterBehavior : SlotCrafterBehavior, IAmMovable
{

    public TransmuterBehavior() : base(PropPrototypeId.Fabricator)
    {
        
    }
    public PropHandle GetHandle()
    {
        return propHandle;
    }

    public UnityEngine.GameObject GetGameObject()
    {
        return gameObject;
    }

    public TooltipVisibilityFlags getVisibilityFlags()
    {
        return TooltipVisibilityFlags.Normal | TooltipVisibilityFlags.PipeView;
    }
}
