/*
 * Plays the attached particle system when turned on. When turned off, it stops and clears the
 * system depending on its two flags. It also offers setters for the burst size, the emission rate
 * and the start color.
 */
using DG.Tweening.Core;
using UnityEngine;

public class ParticleSystemIndicator : BaseIndicator
{
  public bool loopingParticles = true;
  public bool killOnStop = false;
  private ParticleSystem _particleSystem;

  public override void Awake()
  {
    base.Awake();
    this._particleSystem = this.GetComponent<ParticleSystem>();
  }

  protected override void SetStateOn(bool skip = false)
  {
    this._particleSystem.Play();
    base.SetStateOn(false);
  }

  protected override void SetStateOff(bool skip = false)
  {
    // Only looping systems are stopped; otherwise the system keeps playing after the indicator
    // turns off.
    if (this.loopingParticles)
      this._particleSystem.Stop();
    if (this.killOnStop)
      this._particleSystem.Clear();
    base.SetStateOff(false);
  }

  public void SetBurstAmount(int amount)
  {
    ParticleSystem.EmissionModule emission = this._particleSystem.emission;
    // Overwrites the first burst with one that fires the given amount of particles at time zero.
    emission.SetBurst(0, new ParticleSystem.Burst(0.0f, (ParticleSystem.MinMaxCurve) (float) amount));
  }

  public void SetEmissionRate(float amount)
  {
    ParticleSystem.EmissionModule emission = this._particleSystem.emission;
    emission.rateOverTime = new ParticleSystem.MinMaxCurve(amount);
  }

  public void SetColor(Color color)
  {
    ParticleSystem.MainModule main = this._particleSystem.main;
    main.startColor = color;
  }
}
