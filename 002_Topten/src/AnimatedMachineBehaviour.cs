/*
 * Drives a prop's Animator from two overridable checks. Each visual update sets the "connected"
 * and "satisfied" flags, and each reset sets "constructed". Both checks return true here, so
 * subclasses narrow them.
 */
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class AnimatedMachineBehaviour : PropBehaviour {
	public AnimatedMachineBehaviour(PropPrototypeId id) : base(id) { }

	public override void updateVisualisation() {
		base.updateVisualisation();
		// A prop without an Animator skips the flag updates instead of failing.
		if (GetComponent<Animator>() != null) {
			GetComponent<Animator>().SetBool("connected", IsConnected());
			GetComponent<Animator>().SetBool("satisfied", IsSatisfied());
		}
	}

	public override void resetVisualisation(bool isNewlyPlacedByPlayer) {
		base.resetVisualisation(isNewlyPlacedByPlayer);
		if (GetComponent<Animator>() != null) {
			GetComponent<Animator>().SetBool("constructed", true);
		}
	}

	protected virtual bool IsConnected() {
		return true;
	}

	protected virtual bool IsSatisfied() {
		return true;
	}
}
