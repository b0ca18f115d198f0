/*
 * On each visual reset, moves and rotates the child transforms named Start and End to the two
 * endpoints stored in the prop's passthrough data.
 */
using UnityEngine;

public class PipePassThroughBehaviour : PropBehaviour
{
    public FluidPrototypeId editorOnly_fluidType;

    public PipePassThroughBehaviour() : base(PropPrototypeId.PipePassThrough)
    {

    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        // Transform.Find returns null when no such child exists, so the prefab needs children
        // named Start and End.
        transform.Find("Start").position = (*propHandle.p).data.passthrough.pos1;
        transform.Find("End").position = (*propHandle.p).data.passthrough.pos2;

        transform.Find("Start").eulerAngles = (*propHandle.p).data.passthrough.rot1;
        transform.Find("End").eulerAngles = (*propHandle.p).data.passthrough.rot2;
    }

    public PropHandle GetHandle()
    {
        return this.propHandle;
    }
}
