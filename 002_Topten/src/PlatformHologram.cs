/*
 * Switches every child mesh renderer, inactive ones included, between a good material and an error
 * material. The renderers are gathered once at Awake, so ones added later are missed.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class PlatformHologram : MonoBehaviour
{
    public GameObject landing;
    public GameObject strip;
    public Material goodMaterial;
    public Material errorMaterial;

    MeshRenderer[] renderers;

    public void Awake()
    {
        renderers = GetComponentsInChildren<MeshRenderer>(true);
    }

    public void setError(bool error)
    {
        foreach (var renderer in renderers)
            renderer.material = error ? errorMaterial : goodMaterial;
    }
}
