/*
 * Maps a continuous state onto a gradient and uses the sampled color as the particle start color.
 */
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

public class ParticleContinuousColorIndicator : BaseContinuousIndicator
{
  public Gradient gradient;
  private ParticleSystem _system;

  private void Awake() => this._system = this.GetComponent<ParticleSystem>();

  public override void SetState(float newState)
  {
    base.SetState(newState);
    ParticleSystem.MainModule main = this._system.main;
    // Samples the gradient with newState exactly as it was passed in.
    main.startColor = this.gradient.Evaluate(newState);
  }
}
