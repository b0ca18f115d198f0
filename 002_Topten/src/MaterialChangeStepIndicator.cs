/*
 * Shows one material per step on a MeshRenderer. maxState is set from the material count, so steps
 * run from 0 to materials.Length - 1.
 */
using System;
using UnityEngine;

public class MaterialChangeStepIndicator : BaseStep
{
  public Material[] materials;
  public MeshRenderer target;

  public void Awake()
  {
    Debug.Assert(this.materials.Length >= 2, "MaterialChangeStepIndicator on " + this.gameObject.name + " needs at least 2 materials");
    Debug.Assert(this.target != null, "MaterialChangeStepIndicator on " + this.gameObject.name + " needs a target");
    // Example: three materials give steps 0, 1 and 2.
    this.maxState = this.materials.Length - 1;
  }

  protected override void UpdateSetStates() => this.target.material = this.materials[this.state];
}
