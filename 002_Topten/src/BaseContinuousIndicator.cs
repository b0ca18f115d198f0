using UnityEngine;

/** 
 * THE BASE CLASS OF ALL CONTINUOUS INDICATORS
 * Indicator components that receive continuous floating point values inherit from
 * BaseContinuousIndicator.
 * 
 * The most useful function to know is SetState(). It ignores values outside the range
 * 0 to _maxState as well as repeats of the current state, and otherwise stores the new state.
 */

public class BaseContinuousIndicator : MonoBehaviour
{
	public float state = 0f;
	private float _maxState = 1f;
	
	public virtual void SetState(float newState)
	{
		//Early outs for bad states
		if (newState > _maxState)
			return;

		if (newState < 0)
			return;

		//Early out for redundant states
		if (newState == state)
			return;

		state = newState;
	}
}
