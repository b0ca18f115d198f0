using DG.Tweening.Core;
using UnityEngine;

#nullable disable
public class MeshEnableIndicator : BaseIndicator
{
  public MeshRenderer target;

  /// <summary>
  /// Until the first change, the renderer is visible only when inverted is set.
  /// </summary>
  public override void Awake() => ((Renderer) this.target).enabled = this.inverted;

  protected override void SetStateOn(bool skip = false)
  {
    base.SetStateOn(false);
    ((Renderer) this.target).enabled = true;
  }

  protected override void SetStateOff(bool skip = false)
  {
    ((Renderer) this.target).enabled = false;
    base.SetStateOff(false);
  }
}
