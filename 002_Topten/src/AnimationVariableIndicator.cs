/*
 * Each frame copies the inherited tween progress into the Animator's "motion" float.
 */
using UnityEngine;

public class AnimationVariableIndicator : BaseTweenIndicator
{
	public Animator targetAnimator;

	void Update()
	{
		targetAnimator.SetFloat("motion", progress);
	}
}
