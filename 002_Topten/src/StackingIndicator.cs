/*
 * Turns on only the indicator group at the current step: every group is switched off first, then
 * the group at index state is switched on.
 */
using System;
using UnityEngine;

public class StackingIndicator : BaseStep
{
  public StackingIndicator.IndicatorCollection[] indicatorStack;

  protected override void UpdateSetStates()
  {
    foreach (StackingIndicator.IndicatorCollection indicatorCollection in this.indicatorStack)
    {
      foreach (BaseIndicator indicator in indicatorCollection.indicators)
        indicator.SetState(false, false);
    }
    // indicatorStack needs at least maxState + 1 groups so that every reachable state has a group.
    foreach (BaseIndicator indicator in this.indicatorStack[this.state].indicators)
      indicator.SetState(true, false);
  }

  [Serializable]
  public class IndicatorCollection
  {
    public BaseIndicator[] indicators;
  }
}
