/*
 * Drives a Light's intensity from the base tween's progress, moving linearly from offIntensity to
 * onIntensity.
 */
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

public class LightFadeIndicator : BaseTweenIndicator
{
  public float onIntensity = 1f;
  public float offIntensity = 0.0f;

  public override void Awake()
  {
    base.Awake();
    Debug.Assert(this.GetComponent<Light>() != null, "LightFadeIndicator on " + this.gameObject.name + " needs a Light component", this.gameObject);
  }

  private void Update()
  {
    if (this.tween == null)
      return;
    // Example: with off 0 and on 2, a progress of 0.25 gives an intensity of 0.5.
    this.GetComponent<Light>().intensity = (this.onIntensity - this.offIntensity) * this.progress + this.offIntensity;
  }
}
