/*
 * Scales the particle emission rate with a continuous state. The system plays while the state is
 * positive, and it is stopped and cleared at zero or below.
 */
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

public class ParticleEmissionCountIndicator : BaseContinuousIndicator
{
  public float minEmission = 1f;
  public float maxEmission = 4f;
  private ParticleSystem _system;
  private float _variableEmission;

  private void Awake()
  {
    this._system = this.GetComponent<ParticleSystem>();
    this._variableEmission = this.maxEmission - this.minEmission;
    Debug.Assert(this._variableEmission > 0f, "ParticleEmissionCountIndicator: maximum emission needs to be higher than minimum emission on " + this.gameObject.name);
  }

  public override void SetState(float newState)
  {
    base.SetState(newState);
    ParticleSystem.EmissionModule emission = this._system.emission;
    if (this.state > 0f)
    {
      // The rate rises linearly from minEmission; example: with min 1, max 4 and state 0.5, the
      // rate is 1 + 0.5 * 3 = 2.5 per second.
      emission.rateOverTime = new ParticleSystem.MinMaxCurve(this.state * this._variableEmission + this.minEmission);
      if (this._system.isPlaying)
        return;
      this._system.Play();
    }
    else
    {
      this._system.Stop();
      this._system.Clear();
    }
  }
}
