/*
 * Tweener holding waypoints, each with its own target, time and ease; starting or killing first
 * captures the start pose through the base class, then kills any running sequence.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class MultiPointOTT : ObjectTransformTweener
{

    public TweenTargetWaypoint[] targets;
    public Ease sequenceEase = Ease.Linear;

    Sequence sequence;

    public override void StartTween(Action onComplete)
    {
        base.StartTween(onComplete);
        sequence?.Kill();
    }
    public override void KillTween()
    {
        base.KillTween();
        sequence?.Kill();
    }
}

[Serializable]
public class TweenTargetWaypoint {
    public GameObject target;
    public float time = 1.0f;
    public Ease easeFunc = Ease.Linear;
}
