/*
 * Unity component holding a text-asset complex mesh and a triangle mesh.
 */
using UnityEngine;

public class WireframeData : MonoBehaviour
{
    public TextAsset complexMesh;
    public Mesh triangleMesh;
}
