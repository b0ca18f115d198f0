/*
 * Enables or disables both the Collider and the MeshRenderer of each target GameObject as the
 * indicator turns on or off. A target that lacks one of these components skips only that part. At
 * Awake, every target starts enabled only when the indicator is inverted.
 */
using System;
using DG.Tweening.Core;
using UnityEngine;

public class MultiMeshAndColliderEnableIndicator : BaseIndicator
{
  public GameObject[] targets;

  public override void Awake()
  {
    base.Awake();
    // The assert message reads the parent's name, so this component expects to sit under a parent
    // transform.
    Debug.Assert(this.targets.Length != 0, "MultiMeshAndColliderEnablerIndicator: " + this.gameObject.name + " on " + this.transform.parent.gameObject.name + " needs targets", this.gameObject);
    foreach (GameObject target in this.targets)
    {
      Collider targetCollider = target.GetComponent<Collider>();
      MeshRenderer targetRenderer = target.GetComponent<MeshRenderer>();
      if (targetCollider != null)
        targetCollider.enabled = this.inverted;
      if (targetRenderer != null)
        targetRenderer.enabled = this.inverted;
    }
  }

  protected override void SetStateOn(bool skip = false)
  {
    base.SetStateOn(false);
    foreach (GameObject target in this.targets)
    {
      // The components are looked up on every change rather than cached, so the targets may gain
      // or lose a collider or renderer between changes.
      Collider targetCollider = target.GetComponent<Collider>();
      MeshRenderer targetRenderer = target.GetComponent<MeshRenderer>();
      if (targetCollider != null)
        targetCollider.enabled = true;
      if (targetRenderer != null)
        targetRenderer.enabled = true;
    }
  }

  protected override void SetStateOff(bool skip = false)
  {
    base.SetStateOff(false);
    foreach (GameObject target in this.targets)
    {
      Collider targetCollider = target.GetComponent<Collider>();
      MeshRenderer targetRenderer = target.GetComponent<MeshRenderer>();
      if (targetCollider != null)
        targetCollider.enabled = false;
      if (targetRenderer != null)
        targetRenderer.enabled = false;
    }
  }
}
