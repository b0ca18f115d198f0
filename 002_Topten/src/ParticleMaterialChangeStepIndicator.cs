/*
 * Steps through a list of materials on the particle system's renderer, with one material per step
 * from 0 to materials.Length - 1.
 */
using System;
using UnityEngine;

public class ParticleMaterialChangeStepIndicator : BaseStep
{
  public Material[] materials;
  public ParticleSystem target;

  public void Awake()
  {
    Debug.Assert(this.materials.Length >= 2, "MaterialChangeStepIndicator on " + this.gameObject.name + " needs at least 2 materials");
    Debug.Assert(this.target != null, "MaterialChangeStepIndicator on " + this.gameObject.name + " needs a target");
    this.maxState = this.materials.Length - 1;
  }

  protected override void UpdateSetStates()
  {
    // The renderer is looked up again on each change.
    this.target.GetComponent<Renderer>().material = this.materials[this.state];
  }
}
