using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

#nullable disable
public class ScaleTweenIndicator : BaseSequenceIndicator
{
  public Transform controlledTransform;
  public float onScale;
  public float scaleTime;
  public Ease ease;
  private Vector3 _startLocalScale;

  public override void Awake()
  {
    base.Awake();
    this._startLocalScale = this.controlledTransform.localScale;
  }

  private void StartScaleToTarget()
  {
    // The running sequence is killed first so that the on and off tweens never fight over the
    // scale.
    if (this.sequence != null)
      this.sequence.Kill();
    this.sequence = DOTween.Sequence();
    // Children switch on only after the scale has reached its target; killing the sequence early
    // means they are never switched.
    this.sequence.Append((Tween) this.controlledTransform.DOScale(this._startLocalScale * this.onScale, this.scaleTime).SetEase<TweenerCore<Vector3, Vector3, VectorOptions>>(this.ease)).AppendCallback((TweenCallback) (() => this.SetChildrenState(true))).Play<Sequence>();
  }

  private void StartScaleToStart()
  {
    if (this.sequence != null)
      this.sequence.Kill();
    this.sequence = DOTween.Sequence();
    this.sequence.Append((Tween) this.controlledTransform.DOScale(this._startLocalScale, this.scaleTime).SetEase<TweenerCore<Vector3, Vector3, VectorOptions>>(this.ease)).AppendCallback((TweenCallback) (() => this.SetChildrenState(false))).Play<Sequence>();
  }

  protected override void SetStateOn(bool skip = false) => this.StartScaleToTarget();

  protected override void SetStateOff(bool skip = false) => this.StartScaleToStart();

  /// <summary>
  /// Both teardown paths kill the sequence so it cannot keep driving the transform or fire the
  /// child callback later.
  /// </summary>
  private void OnDestroy() => this.sequence?.Kill();

  private void OnDisable() => this.sequence?.Kill();
}
