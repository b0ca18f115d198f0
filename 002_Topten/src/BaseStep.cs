/*
 * Keeps an integer step state capped at maxState and runs the UpdateSetStates hook on Init and on
 * every change that passes the equality check.
 */
using System;
using UnityEngine;

public class BaseStep : MonoBehaviour
{
  public bool startsFull;
  public int state = 0;
  public int maxState = 1;

  public void Init()
  {
    if (this.startsFull)
      this.state = this.maxState;
    this.UpdateSetStates();
  }

  public virtual void SetState(int newState)
  {
    if (this.state == newState)
      return;
    // Values above maxState are clamped down to it, but negative values are stored as given.
    this.state = Math.Min(newState, this.maxState);
    this.UpdateSetStates();
  }

  protected virtual void UpdateSetStates()
  {
  }
}
