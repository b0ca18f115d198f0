using System;
using DG.Tweening.Core;
using UnityEngine;

#nullable disable
public class MultiMeshAndColliderEnableIndicator : BaseIndicator
{
  public GameObject[] targets;

  public override void Awake()
  {
    base.Awake();
    Debug.Assert(this.targets.Length != 0, "MultiMeshAndColliderEnablerIndicator: " + this.gameObject.name + " on " + this.transform.parent.gameObject.name + " needs targets", (UnityEngine.Object) this.gameObject);
    // Each target may have a Collider, a MeshRenderer, both, or neither; only the components
    // present are switched, and a target with neither has no effect.
    foreach (GameObject target in this.targets)
    {
      Collider component1 = target.GetComponent<Collider>();
      MeshRenderer component2 = target.GetComponent<MeshRenderer>();
      if ((UnityEngine.Object) component1 != (UnityEngine.Object) null)
        component1.enabled = this.inverted;
      if ((UnityEngine.Object) component2 != (UnityEngine.Object) null)
        ((Renderer) component2).enabled = this.inverted;
    }
  }

  protected override void SetStateOn(bool skip = false)
  {
    base.SetStateOn(false);
    // Components are looked up again on every change, so a collider or renderer added later is
    // still switched.
    foreach (GameObject target in this.targets)
    {
      Collider component1 = target.GetComponent<Collider>();
      MeshRenderer component2 = target.GetComponent<MeshRenderer>();
      if ((UnityEngine.Object) component1 != (UnityEngine.Object) null)
        component1.enabled = true;
      if ((UnityEngine.Object) component2 != (UnityEngine.Object) null)
        ((Renderer) component2).enabled = true;
    }
  }

  protected override void SetStateOff(bool skip = false)
  {
    base.SetStateOff(false);
    foreach (GameObject target in this.targets)
    {
      Collider component1 = target.GetComponent<Collider>();
      MeshRenderer component2 = target.GetComponent<MeshRenderer>();
      if ((UnityEngine.Object) component1 != (UnityEngine.Object) null)
        component1.enabled = false;
      if ((UnityEngine.Object) component2 != (UnityEngine.Object) null)
        ((Renderer) component2).enabled = false;
    }
  }
}
