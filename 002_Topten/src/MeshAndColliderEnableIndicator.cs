using System;
using DG.Tweening.Core;
using UnityEngine;

#nullable disable
public class MeshAndColliderEnableIndicator : MeshEnableIndicator
{
  public Collider colliderTarget;

  public override void Awake()
  {
    base.Awake();
    Debug.Assert((UnityEngine.Object) this.colliderTarget != (UnityEngine.Object) null, "MeshAndColliderEnablerIndicator: " + this.gameObject.name + " on " + this.transform.parent.gameObject.name + " has no collider set", (UnityEngine.Object) this.gameObject);
    // Before the first state change, the collider's starting enabled state equals inverted,
    // matching the mesh state that the base Awake sets.
    this.colliderTarget.enabled = this.inverted;
  }

  protected override void SetStateOn(bool skip = false)
  {
    base.SetStateOn(false);
    this.colliderTarget.enabled = true;
  }

  protected override void SetStateOff(bool skip = false)
  {
    base.SetStateOff(false);
    this.colliderTarget.enabled = false;
  }
}
