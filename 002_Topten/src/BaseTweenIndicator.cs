using DG.Tweening;
using UnityEngine;

/**
 * THE BASE CLASS OF ALL TWEEN BASED INDICATORS.
 * All Indicators with tween based reactions will inherit from BaseTweenIndicator. This
 * contains all the DOTween information that will be required by any indicator. Add support for 
 * more varriables as needed here.
 * 
 * The primary thing that it keeps track of is the progress parameter, which the underlying
 * tween drives from 0 to 1. With this, child indicators can be assured that their code
 * is in the right synch with the underlying tween.
 */
public class BaseTweenIndicator : BaseIndicator
{
    protected Tween tween;

    public float duration = 2f;
    public float firstTimeDelay = 0f;
    public Ease ease = Ease.Linear;

    protected float progress = 0f;
    private bool playingWhenDisabled;

    public override void Init(bool startingState)
    {
        // The tween is built once and kept paused so later state changes only play it forwards or
        // backwards; a new Init replaces the one an earlier Init built.
        tween.Kill(false);
        tween = DOTween.To(x => progress = x, 0f, 1f, duration);
        tween.SetDelay(firstTimeDelay);
        tween.SetEase(ease);
        // Auto-kill is off so the tween lives on after finishing and can be played back.
        tween.SetAutoKill(false);
        tween.Pause();

        base.Init(startingState);
    }

    protected override void SetStateOn(bool skip = false)
    {
        base.SetStateOn(skip);

        if (!skip)
            tween.PlayForward();

        // Goto jumps straight to the end with playback left paused, so progress becomes 1 that
        // same frame.
        if (skip)
            tween.Goto(1f, false);
    }

    protected override void SetStateOff(bool skip = false)
    {
        base.SetStateOff(skip);

        if (!skip)
            tween.PlayBackwards();

        if (skip)
            tween.Goto(0f, false);
    }

    void OnDestroy()
    {
        tween.Kill(false);
    }

    void OnEnable()
    {
        if (playingWhenDisabled)
            tween.Play();
    }

    /// <summary>
    /// The tween is paused on disable and plays on when enabled again, or with the next state change.
    /// </summary>
    void OnDisable()
    {
        playingWhenDisabled = tween.IsPlaying();
        tween.Pause();
    }
}
