/*
 * Swaps a material on the target's MeshRenderer when the indicator turns on or off. A
 * materialIndex of -1 replaces the renderer's main material. Any other value replaces only that
 * slot in the renderer's material list and leaves the other slots as they were.
 */
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

public class MaterialChangeIndicator : BaseIndicator
{
  public int materialIndex = -1;
  public Material onMaterial;
  public Material offMaterial;
  public GameObject target;
  private MeshRenderer _stateRenderer;

  public override void Awake()
  {
    base.Awake();
    Debug.Assert(this.target != null, "MaterialChangeIndicators require a target with a MeshRenderer");
    this._stateRenderer = this.target.GetComponent<MeshRenderer>();
    Debug.Assert(this._stateRenderer != null, "MaterialChangeIndicator on " + this.name + " require a target with a MeshRenderer");
  }

  protected override void SetStateOn(bool skip = false)
  {
    base.SetStateOn(false);
    // The renderer is looked up again on each change, so this code does not depend on the one
    // cached in Awake.
    this._stateRenderer = this.target.GetComponent<MeshRenderer>();
    if (this.materialIndex == -1)
    {
      this._stateRenderer.material = this.onMaterial;
    }
    else
    {
      // Copies the current materials, replaces one slot and writes the list back; materialIndex
      // must name an existing slot, or the list indexer throws.
      List<Material> materials = new List<Material>();
      this._stateRenderer.GetMaterials(materials);
      materials[this.materialIndex] = this.onMaterial;
      this._stateRenderer.SetMaterials(materials);
    }
  }

  protected override void SetStateOff(bool skip = false)
  {
    base.SetStateOff(false);
    this._stateRenderer = this.target.GetComponent<MeshRenderer>();
    if (this.materialIndex == -1)
    {
      this._stateRenderer.material = this.offMaterial;
    }
    else
    {
      List<Material> materials = new List<Material>();
      this._stateRenderer.GetMaterials(materials);
      materials[this.materialIndex] = this.offMaterial;
      this._stateRenderer.SetMaterials(materials);
    }
  }
}
