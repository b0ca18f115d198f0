/*
 * Mirrors the satisfied flag of the first node body onto every BaseIndicator under
 * indicatorTransform. Reset gathers and initialises the indicators, and each visual update pushes
 * the current state.
 */
using UnityEngine;

public class PipePuzzleBehaviour : PropBehaviour
{
    public Transform indicatorTransform;
    private BaseIndicator[] indicators;

    public PipePuzzleBehaviour() : base(PropPrototypeId.PipePuzzle)
    {
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        indicators = indicatorTransform.GetComponentsInChildren<BaseIndicator>();

        foreach(BaseIndicator indicate in indicators)
        {
            indicate.Init((*myNodeBodies[0].getNode()).satisfied);
        }
    }

    /// <summary>
    /// Needs resetVisualisation to have filled indicators first; before that the array is null and
    /// the loop cannot run.
    /// </summary>
    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();

        foreach(BaseIndicator indicate in indicators)
        {
            indicate.SetState((*myNodeBodies[0].getNode()).satisfied, false);
        }
    }
}
