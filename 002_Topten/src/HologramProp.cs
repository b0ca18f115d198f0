/*
 * Builds a placement preview from a prop prefab. SpawnHologram loads PropPrefabs/<id>, strips its
 * scripts, Animator and colliders, parents it under this transform and paints it with the correct
 * or wrong material, while objects named Arrow keep the arrow material. Only one hologram exists
 * at a time: SpawnHologram does nothing until DestroyHologram clears lastHologram. The welded
 * preview meshes are created here and destroyed along with the hologram. SetState and
 * UpdateMaterials act on the renderers cached by the last spawn.
 */
using System.Collections.Generic;
using UnityEngine;

public class HologramProp : MonoBehaviour
{
    public GameObject lastHologram;
    public Material correctMaterial;
    public Material wrongMaterial;
    public Material arrowMaterial;
    private MeshRenderer[] myRenderers;
    private bool state;

    public void SpawnHologram(PropPrototypeId id)
    {
        // A hologram already on show blocks a new one, even for a different id.
        if (lastHologram != null)
            return;

        // Resources.Load returns null when no prefab has that name, and Instantiate then throws.
        var hologram =
            Resources.Load<GameObject>("PropPrefabs/" + id.ToString());

        // Instantiating under an inactive parent keeps the copy inactive, so its scripts do not
        // wake before they are stripped.
        var tempParent = new GameObject();
        tempParent.SetActive(false);

        var instance = Instantiate(hologram, tempParent.transform);

        // DestroyImmediate removes every MonoBehaviour at once, before the copy leaves the
        // inactive parent.
        foreach (var a in instance.GetComponentsInChildren<MonoBehaviour>())
            DestroyImmediate(a);

        // Animator is not a MonoBehaviour, so it has to be removed on its own.
        var anim = instance.GetComponent<Animator>();
        if (anim != null)
            DestroyImmediate(anim);

        // Moving the copy under this transform takes it out of the inactive parent before that
        // parent is destroyed.
        instance.transform.SetParent(transform);

        Destroy(tempParent);

        lastHologram = instance;

        lastHologram.transform.localPosition = Vector3.zero;
        lastHologram.transform.localRotation = Quaternion.identity;

        var renderers = lastHologram.GetComponentsInChildren<MeshRenderer>();
        var meshRenderers = new List<MeshRenderer>();
        foreach (var r in renderers)
        {
            // Renderers on objects named exactly Arrow get the arrow material in every slot and
            // are left out of myRenderers, so later tinting never touches them.
            if (r.gameObject.name == "Arrow")
            {
                var arrowMaterials = new List<Material>();
                r.GetMaterials(arrowMaterials);

                for (var i = 0; i < arrowMaterials.Count; i++)
                {
                    arrowMaterials[i] = arrowMaterial;
                }

                r.SetMaterials(arrowMaterials);
            }
            else
            {
                meshRenderers.Add(r);
            }
        }

        myRenderers = meshRenderers.ToArray();

        // Each new hologram starts in the correct state, so the next SetState(true) is a no-op.
        state = true;

        UpdateMaterials(true);
        
        // Destroy takes effect at the end of the frame, so the colliders still exist for the rest
        // of this frame.
        foreach (var c in instance.GetComponentsInChildren<Collider>())
        {
            Destroy(c);
        }

        // Holograms are only a preview, so they don't cast or receive shadows.
        // Their meshes are also welded to a single vertex per position: the imported prop
        // meshes carry duplicate vertices along UV/normal seams, which splits a smooth
        // slope into facets on the construction preview.
        foreach (var hr in myRenderers)
        {
            hr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            hr.receiveShadows = false;

            // Only renderers with a MeshFilter and a mesh are welded. Assigning .mesh gives this
            // filter the new mesh, which DestroyHologram later finds as its sharedMesh.
            var meshFilter = hr.GetComponent<MeshFilter>();
            if (meshFilter != null && meshFilter.sharedMesh != null)
                meshFilter.mesh = WeldMesh(meshFilter.sharedMesh);
        }
    }

    // Rebuilds the mesh with one vertex per distinct position, keeping the UV of the
    // first source vertex found at each position.
    static Mesh WeldMesh(Mesh source)
    {
        // The first pass maps each source vertex to a new index, keyed by quantized position; the
        // second pass rewrites every submesh's triangles through that map. For example, two seam
        // vertices at (1,0,0) become one.
        var sourceVertices = source.vertices;
        var sourceUvs = source.uv;

        var map = new int[sourceVertices.Length];
        var newVertices = new List<Vector3>(sourceVertices.Length);
        // UVs are carried over only when the source has any; vertex colors, tangents and extra UV
        // sets are not copied.
        List<Vector2> newUvs = sourceUvs.Length != 0 ? new List<Vector2>(sourceVertices.Length) : null;
        var indexByPosition = new Dictionary<Vector3, int>(sourceVertices.Length);

        for (var i = 0; i < sourceVertices.Length; i++)
        {
            // The key is the rounded position, but the stored vertex is the first unrounded one
            // found.
            var key = QuantizeVertex(sourceVertices[i]);

            int index;
            if (!indexByPosition.TryGetValue(key, out index))
            {
                index = newVertices.Count;
                indexByPosition[key] = index;
                newVertices.Add(sourceVertices[i]);
                // The index check covers a UV array that is shorter than the vertex array.
                newUvs?.Add(i < sourceUvs.Length ? sourceUvs[i] : Vector2.zero);
            }

            map[i] = index;
        }

        var mesh = new Mesh();
        mesh.vertices = newVertices.ToArray();
        if (newUvs != null)
            mesh.uv = newUvs.ToArray();

        // The submesh count is copied so each material slot keeps its own triangles.
        mesh.subMeshCount = source.subMeshCount;
        for (var sub = 0; sub < source.subMeshCount; sub++)
        {
            var triangles = source.GetTriangles(sub);
            // A triangle whose corners weld together stays in the list with repeated indices.
            for (var i = 0; i < triangles.Length; i++)
                triangles[i] = map[triangles[i]];
            
            mesh.SetTriangles(triangles, sub);
        }

        // normals/bounds recomputed after the fact since the old ones are tied to the old
        // vertex layout
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    /// <summary>
    /// Rounds each coordinate to 4 decimal places, so 0.12344 becomes 0.1234 and 0.12346 becomes
    /// 0.1235. Points on either side of a boundary such as 0.12345 may land in different buckets.
    /// </summary>
    static Vector3 QuantizeVertex(Vector3 v)
    {
        return new Vector3(
            Mathf.Round(v.x * 10000f) / 10000f,
            Mathf.Round(v.y * 10000f) / 10000f,
            Mathf.Round(v.z * 10000f) / 10000f);
    }

    public void DestroyHologram()
    {
        // Does nothing when no hologram is shown.
        if (lastHologram == null)
            return;

        // Destroys the welded meshes made in SpawnHologram, which are not destroyed along with the
        // GameObject.
        foreach (var hr in myRenderers)
        {
            var meshFilter = hr.GetComponent<MeshFilter>();
            if (meshFilter != null)
                Destroy(meshFilter.sharedMesh);
        }

        Destroy(lastHologram);
        // Clearing this lets the next SpawnHologram build a new hologram.
        lastHologram = null;
    }

    public void SetState(bool newState)
    {
        if (newState == state)
            return;

        state = newState;
        
        UpdateMaterials(state);
    }

    /// <summary>
    /// Every slot on each cached renderer is replaced; Arrow renderers are not in myRenderers and
    /// keep their material.
    /// </summary>
    private void UpdateMaterials(bool greenState)
    {

        foreach (MeshRenderer r in myRenderers)
        {
            var materials = new List<Material>();
            r.GetMaterials(materials);

            for (var i = 0; i < materials.Count; i++)
            {
                materials[i] = greenState ? correctMaterial : wrongMaterial;
            }

            r.SetMaterials(materials);
        }
    }
}
