/*
 * Sets the target's scale to baseScale + scaleMod × (endScale − startScale) × state; with a 1→3
 * range, state 0.5 adds scaleMod once.
 */
using UnityEngine;

public class ContinuousToScale : BaseContinuousIndicator
{
    public Vector3 baseScale;
    public float startScale;
    public float endScale;

    public Vector3 scaleMod;

    public Transform target;

    public override void SetState(float newState)
    {
        base.SetState(newState);
        target.localScale = baseScale + (scaleMod * ((endScale - startScale) * state));
    }
}
