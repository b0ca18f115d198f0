/*
 * Loops this object's position and rotation between its captured start pose and copyFrom's pose,
 * both tweens sharing duration, ease and loop type and repeating without end.
 */
using DG.Tweening;
using UnityEngine;

public class SinglePointOTT : ObjectTransformTweener
{
    public Transform copyFrom;
    public float duration = 20;
    public Ease ease = Ease.InOutQuad;
    public LoopType loopType = LoopType.Yoyo;

    Tween posTween;
    Tween rotTween;

    public override void StartTween(System.Action onComplete)
    {
        base.StartTween(onComplete);
        posTween?.Kill();
        rotTween?.Kill();
        // Snapping back to the start pose keeps a restart from tweening out of a mid-loop
        // position.
        transform.position = startPos;
        transform.eulerAngles = startEuler;
        posTween = transform.DOMove(copyFrom.transform.position, duration).SetLoops(-1, loopType).SetEase(ease).Play();
        if (onComplete != null)
        {
            // An infinite loop never completes, so onComplete runs once, after the first position
            // leg, and this flag blocks later steps.
            bool firedOnce = false;
            posTween.OnStepComplete(() => {
                if (!firedOnce) {
                    firedOnce = true;
                    onComplete();
                }
            });
        }
        rotTween = transform.DORotate(copyFrom.transform.eulerAngles, duration).SetLoops(-1, loopType).SetEase(ease).Play();
    }
    public override void KillTween()
    {
        base.KillTween();
        posTween?.Kill();
        rotTween?.Kill();
    }
    public override void Initialize()
    {
        base.Initialize();
    }
}
