/*
 * Swaps the target MeshFilter's mesh between onMesh and an off mesh captured from the filter at
 * Awake.
 */
using DG.Tweening.Core;
using UnityEngine;

public class MeshChangeIndicator : BaseIndicator
{
  public Mesh onMesh;
  public Mesh offMesh;
  public MeshFilter target;

  /// <summary>
  /// Any offMesh assigned in the Inspector is overwritten here.
  /// </summary>
  public override void Awake() => this.offMesh = this.target.mesh;

  protected override void SetStateOn(bool skip = false)
  {
    this.target.mesh = this.onMesh;
    base.SetStateOn(false);
  }

  protected override void SetStateOff(bool skip = false)
  {
    this.target.mesh = this.offMesh;
    base.SetStateOff(false);
  }
}
