using System;
using DG.Tweening.Core;
using UnityEngine;

#nullable disable
/// <summary>
/// Drives every BaseIndicator below it in the hierarchy, excluding itself, with the same state.
/// </summary>
public class MultiIndicator : BaseIndicator
{
  public override void Init(bool startingState)
  {
    base.Init(startingState);
    // GetComponentsInChildren includes this object's own components, so the loops skip this
    // instance to avoid recursing into itself.
    foreach (BaseIndicator componentsInChild in this.GetComponentsInChildren<BaseIndicator>())
    {
      if (!((UnityEngine.Object) componentsInChild == (UnityEngine.Object) this))
        componentsInChild.Init(startingState);
    }
  }

  protected override void SetStateOn(bool skip = false)
  {
    base.SetStateOn(skip);
    foreach (BaseIndicator componentsInChild in this.GetComponentsInChildren<BaseIndicator>())
    {
      if (!((UnityEngine.Object) componentsInChild == (UnityEngine.Object) this))
        componentsInChild.SetState(true, false);
    }
  }

  protected override void SetStateOff(bool skip = false)
  {
    base.SetStateOff(skip);
    foreach (BaseIndicator componentsInChild in this.GetComponentsInChildren<BaseIndicator>())
    {
      if (!((UnityEngine.Object) componentsInChild == (UnityEngine.Object) this))
        componentsInChild.SetState(false, false);
    }
  }
}
