/*
 * Turns the children on after a random pause between minInterval and maxInterval once this
 * indicator turns on; turning off cancels the pending event.
 */
using System;
using DG.Tweening.Core;
using UnityEngine;

public class RandomPausePassthroughIndicator : BaseIndicator
{
  public float minInterval = 0.5f;
  public float maxInterval = 0.75f;
  private float _nextOnEvent = -1f;

  protected override void SetStateOn(bool skip = false)
  {
    this._nextOnEvent = Time.time + UnityEngine.Random.Range(this.minInterval, this.maxInterval);
  }

  protected override void SetStateOff(bool skip = false)
  {
    this._nextOnEvent = -1f;
    base.SetStateOff(false);
  }

  private void Update()
  {
    // -1 means no event is pending. Once the scheduled time passes, the children are set on every
    // frame until the indicator turns off.
    if (this._nextOnEvent <= -1f || this._nextOnEvent >= Time.time)
      return;
    this.SetChildrenState(true);
  }
}
