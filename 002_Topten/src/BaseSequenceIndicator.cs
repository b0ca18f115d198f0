/*
 * Subclasses override BuildToSequence and BuildFromSequence to fill the shared sequence field,
 * which the on and off handlers then play forward. The base builders only log a message. Neither
 * handler uses skip or forwards the state to child indicators.
 */
using DG.Tweening;
using UnityEngine;

public class BaseSequenceIndicator : BaseIndicator
{
    protected Sequence sequence;

    protected override void SetStateOn(bool skip = false)
    {
        sequence.Kill(false);
        BuildToSequence();

        // A new sequence is built on every change; the earlier one is killed first.
        sequence.PlayForward();
    }

    protected override void SetStateOff(bool skip = false)
    {
        sequence.Kill(false);
        BuildFromSequence();

        sequence.PlayForward();
    }

    protected virtual void BuildToSequence()
    {
        sequence = DOTween.Sequence();

        sequence.AppendCallback(() => { Debug.Log("Sequence Indicator on " + gameObject.name + " playing its ToSequence"); });
    }

    protected virtual void BuildFromSequence()
    {
        sequence = DOTween.Sequence();

        sequence.AppendCallback(() => { Debug.Log("Sequence Indicator on " + gameObject.name + " playing its FromSequence"); });
    }

    /// <summary>
    /// Kills the last built sequence so it does not keep running after this object is gone.
    /// </summary>
    void OnDestroy()
    {
        sequence.Kill(false);
    }
}
