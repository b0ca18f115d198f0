/*
 * Rotates the target by onRotation when turned on, and restores the local rotation captured at
 * Awake when turned off.
 */
using DG.Tweening.Core;
using UnityEngine;

public class TransformRotateIndicator : BaseIndicator
{
  public Transform target;
  public Vector3 onRotation;
  private Quaternion _offRotation;

  public override void Awake()
  {
    base.Awake();
    this._offRotation = this.target.localRotation;
  }

  protected override void SetStateOn(bool skip = false)
  {
    base.SetStateOn(false);
    // Rotate applies onRotation as Euler degrees relative to the current rotation.
    this.target.Rotate(this.onRotation);
  }

  protected override void SetStateOff(bool skip = false)
  {
    base.SetStateOff(false);
    this.target.localRotation = this._offRotation;
  }
}
