/*
 * Shows every listed SpriteRenderer while on and hides them while off, updating the renderers
 * before the base state change runs.
 */
using DG.Tweening.Core;
using UnityEngine;

public class SpriteEnablerIndicator : BaseIndicator
{
  public SpriteRenderer[] renderers;

  protected override void SetStateOn(bool skip = false)
  {
    foreach (SpriteRenderer renderer in this.renderers)
      renderer.enabled = true;
    base.SetStateOn(false);
  }

  protected override void SetStateOff(bool skip = false)
  {
    foreach (SpriteRenderer renderer in this.renderers)
      renderer.enabled = false;
    base.SetStateOff(false);
  }
}
