/*
 * Caches, at Awake, the root visual element of the UIDocument on the ScreenUIHolder found in the
 * scene.
 */
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Unity.Mathematics;
using static Unity.Mathematics.math;
using System.Runtime.CompilerServices;

public class PlayerHudController : MonoBehaviour {
	public VisualElement rootVisualElement;

	private void Awake() {
		// This throws if the scene has no ScreenUIHolder.
		rootVisualElement = FindObjectOfType<ScreenUIHolder>().GetComponent<UIDocument>().rootVisualElement;
	}
}
