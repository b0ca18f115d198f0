/*
 * Shows exactly one of several pipe meshes, chosen by the index stored in the prop's junk data.
 */
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class BrokenPipeBehaviour : PropBehaviour {
	public GameObject[] pipeObjects;
	public int meshIndex = 0;
	public BrokenPipeBehaviour() : base(PropPrototypeId.BrokenPipe) { }

	public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer) {
		base.resetVisualisation(isNewlyPlacedByPlayer);
		Prop* propPtr = PiperMain.p.game.world.tryGet(propHandle, PropPrototypeId.BrokenPipe);
		// An index outside the array leaves every mesh hidden.
		for (int i = 0; i < pipeObjects.Length; i++) {
			pipeObjects[i].SetActive(propPtr->data.junk.meshIndex == i);
		}
	}
}
