/*
 * Passes its own Init and state changes on to every BaseIndicator found on this object and its
 * children, skipping itself.
 */
using System;
using DG.Tweening.Core;
using UnityEngine;

public class MultiIndicator : BaseIndicator
{
  public override void Init(bool startingState)
  {
    base.Init(startingState);
    // GetComponentsInChildren also returns components on this object, including this one. The self
    // check stops the call from recursing into itself.
    foreach (BaseIndicator indicator in this.GetComponentsInChildren<BaseIndicator>())
    {
      if (indicator != this)
        indicator.Init(startingState);
    }
  }

  protected override void SetStateOn(bool skip = false)
  {
    base.SetStateOn(skip);
    foreach (BaseIndicator indicator in this.GetComponentsInChildren<BaseIndicator>())
    {
      if (indicator != this)
        indicator.SetState(true, false);
    }
  }

  protected override void SetStateOff(bool skip = false)
  {
    base.SetStateOff(skip);
    foreach (BaseIndicator indicator in this.GetComponentsInChildren<BaseIndicator>())
    {
      if (indicator != this)
        indicator.SetState(false, false);
    }
  }
}
