/*
 * An empty component that adds no fields or behaviour to MonoBehaviour.
 */
using Unity.Mathematics;
using UnityEngine;

public class RespawnTransform : MonoBehaviour {
}
