/*
 * Tweens a transform's scale to onScale times its Awake scale when turned on, and back again when
 * turned off. The children are switched on or off only after each tween finishes.
 */
using DG.Tweening;
using UnityEngine;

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
    // Killing the running sequence first stops an on tween and an off tween from fighting over the
    // scale when the state flips mid-tween.
    if (this.sequence != null)
      this.sequence.Kill();
    this.sequence = DOTween.Sequence();
    this.sequence.Append(this.controlledTransform.DOScale(this._startLocalScale * this.onScale, this.scaleTime).SetEase(this.ease)).AppendCallback(() => this.SetChildrenState(true)).Play();
  }

  private void StartScaleToStart()
  {
    if (this.sequence != null)
      this.sequence.Kill();
    this.sequence = DOTween.Sequence();
    this.sequence.Append(this.controlledTransform.DOScale(this._startLocalScale, this.scaleTime).SetEase(this.ease)).AppendCallback(() => this.SetChildrenState(false)).Play();
  }

  protected override void SetStateOn(bool skip = false) => this.StartScaleToTarget();

  protected override void SetStateOff(bool skip = false) => this.StartScaleToStart();

  /// <summary>
  /// Killing the sequence on disable or destroy keeps its callback from touching the children
  /// afterward.
  /// </summary>
  private void OnDestroy() => this.sequence?.Kill();

  private void OnDisable() => this.sequence?.Kill();
}
