/*
 * Assigns the attached MeshFilter one mesh picked at random from meshOptions, then destroys this
 * component so the pick happens only once.
 */
using Unity.Mathematics;
using UnityEngine;

public class RandomMeshOnStart : MonoBehaviour
{
    public Mesh[] meshOptions;

    public void Generate()
    {
        GetComponent<MeshFilter>().mesh = meshOptions[UnityEngine.Random.Range(0, meshOptions.Length)];
        Destroy(this);
    }
}
