/*
 * Shows the target renderer while the indicator is on and hides it while off; at Awake the
 * renderer starts visible only when the indicator is inverted.
 */
using DG.Tweening.Core;
using UnityEngine;

public class MeshEnableIndicator : BaseIndicator
{
  public MeshRenderer target;

  public override void Awake() => this.target.enabled = this.inverted;

  protected override void SetStateOn(bool skip = false)
  {
    base.SetStateOn(false);
    this.target.enabled = true;
  }

  protected override void SetStateOff(bool skip = false)
  {
    this.target.enabled = false;
    base.SetStateOff(false);
  }
}
