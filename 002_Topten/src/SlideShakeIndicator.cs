/*
 * Builds a DOTween position shake on the target at Start, using the base tween's duration and
 * first-time delay, and stores it paused in the base tween field.
 */
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

public class SlideShakeIndicator : BaseTweenIndicator
{
  public Transform target;
  public Vector3 shakeStrength = Vector3.one;
  public int vibrato = 1;
  public float randomness = 1f;
  public bool fadeOut = true;
  public ShakeRandomnessMode mode;

  public override void Start() => this.SetTween();

  private void SetTween()
  {
    // Any earlier tween is killed first, so only one shake exists at a time.
    if (this.tween != null)
      this.tween.Kill(false);
    this.tween = this.target.DOShakePosition(this.duration, this.shakeStrength, this.vibrato, this.randomness, false, this.fadeOut, this.mode);
    this.tween.SetDelay(this.firstTimeDelay);
    this.tween.Pause();
  }
}
