/*
 * Maps an integer step state onto a list of on/off indicators. Each listed indicator is on when
 * its index is at or below the current state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BaseStepIndicator : BaseStep
{
  public List<BaseStepIndicator.IntBaseIndicatorPair> indicators = new List<BaseStepIndicator.IntBaseIndicatorPair>();

  protected override void UpdateSetStates()
  {
    // Example: with state 2, the pairs at indexes 0, 1 and 2 turn on and the pair at index 3 turns
    // off.
    foreach (BaseStepIndicator.IntBaseIndicatorPair indicator in this.indicators)
      indicator.indicator.SetState(indicator.index <= this.state, false);
  }

  [Serializable]
  public class IntBaseIndicatorPair
  {
    public int index;
    public BaseIndicator indicator;
  }
}
