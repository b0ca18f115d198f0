/*
 * Scales the particle start lifetime by the continuous state, using the constant lifetime read at
 * Awake as the full-scale value.
 */
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

public class ParticleLifetimeIndicator : BaseContinuousIndicator
{
  private ParticleSystem _system;
  private float _baseLifetime;

  private void Awake()
  {
    this._system = this.GetComponent<ParticleSystem>();
    this._baseLifetime = this._system.main.startLifetime.constant;
  }

  public override void SetState(float newState)
  {
    base.SetState(newState);
    ParticleSystem.MainModule main = this._system.main;
    // Example: a base lifetime of 2 seconds at state 0.5 gives 1 second.
    main.startLifetimeMultiplier = this.state * this._baseLifetime;
  }
}
