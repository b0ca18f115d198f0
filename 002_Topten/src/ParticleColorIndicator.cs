/*
 * Sets the particle system's start color to onColor while on, and back to the color it had at
 * Awake while off.
 */
using DG.Tweening.Core;
using UnityEngine;

public class ParticleColorIndicator : BaseIndicator
{
  public ParticleSystem system;
  public Color onColor = Color.red;
  private Color _offColor;

  public override void Awake()
  {
    base.Awake();
    this._offColor = this.system.main.startColor.color;
  }

  protected override void SetStateOn(bool skip = false)
  {
    base.SetStateOn(false);
    // MainModule is a struct handle; assigning through a local copy still writes to the particle
    // system.
    ParticleSystem.MainModule main = this.system.main;
    main.startColor = this.onColor;
  }

  protected override void SetStateOff(bool skip = false)
  {
    base.SetStateOff(false);
    ParticleSystem.MainModule main = this.system.main;
    main.startColor = this._offColor;
  }
}
