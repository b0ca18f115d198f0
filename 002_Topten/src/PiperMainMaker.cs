/*
 * Ensures a PiperMain exists, creating and initialising one if needed, then triggers its per-scene
 * setup and removes itself.
 */
using UnityEngine;

public class PiperMainMaker : MonoBehaviour {
	private void Awake() {
		if (FindFirstObjectByType<PiperMain>() == null) {
			var mainObject = new GameObject("PiperMain");
			var piperMain = mainObject.AddComponent<PiperMain>();
			piperMain.init();
		}

		PiperMain.p.sceneAwake();

		Destroy(gameObject);
	}
}
