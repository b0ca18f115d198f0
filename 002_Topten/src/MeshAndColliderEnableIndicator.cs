/*
 * Extends mesh enabling so that a collider is switched on and off together with the renderer.
 */
using System;
using DG.Tweening.Core;
using UnityEngine;

public class MeshAndColliderEnableIndicator : MeshEnableIndicator
{
  public Collider colliderTarget;

  public override void Awake()
  {
    base.Awake();
    Debug.Assert(this.colliderTarget != null, "MeshAndColliderEnablerIndicator: " + this.gameObject.name + " on " + this.transform.parent.gameObject.name + " has no collider set", this.gameObject);
    // The collider starts out matching the renderer set up in the base Awake: it is enabled only
    // when the indicator is inverted.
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
