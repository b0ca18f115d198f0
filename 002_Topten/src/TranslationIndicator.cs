/*
 * Creates a paused tween at Start that moves the target from its starting world position by
 * onOffset.
 */
using DG.Tweening;
using UnityEngine;

public class TranslationIndicator : BaseTweenIndicator
{
  public Transform target;
  public Vector3 onOffset = Vector3.zero;
  private Vector3 _offPosition;

  public override void Start()
  {
    this._offPosition = this.target.position;
    // SetAutoKill(false) keeps the tween alive after it completes, so it can be played again.
    this.tween = this.target.DOMove(this._offPosition + this.onOffset, this.duration).SetEase(this.ease).SetDelay(this.firstTimeDelay).SetAutoKill(false);
    this.tween.Pause();
  }
}
