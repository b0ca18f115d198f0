/*
 * Scales the particle start size by the continuous state, relative to the start size multiplier
 * read at Awake.
 */
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

public class ParticleStartSizeIndicator : BaseContinuousIndicator
{
  private ParticleSystem _system;
  private float _baseStartSize;

  private void Awake()
  {
    this._system = this.GetComponent<ParticleSystem>();
    this._baseStartSize = this._system.main.startSizeMultiplier;
  }

  public override void SetState(float newState)
  {
    base.SetState(newState);
    ParticleSystem.MainModule main = this._system.main;
    // Example: a base multiplier of 2 at state 0.25 gives 0.5, and state 0 gives new particles
    // zero size.
    main.startSizeMultiplier = this.state * this._baseStartSize;
  }
}
