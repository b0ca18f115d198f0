/*
 * Moves the target from baseLocalPos toward baseLocalPos + endLocalOffset as state goes from 0 to
 * 1.
 */
using UnityEngine;

public class ContinuousToMovement : BaseContinuousIndicator
{
    public Vector3 endLocalOffset;
    public Vector3 baseLocalPos;

    public Transform target;

    public override void SetState(float newState)
    {
        base.SetState(newState);
        target.localPosition = baseLocalPos + (endLocalOffset * state);
    }
}
