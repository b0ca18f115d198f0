/*
 * Assigns a given material to this object's MeshRenderer, which must exist.
 */
using UnityEngine;

public class DoorSectorMaterialChanger : MonoBehaviour
{

    public int target;

    public void SetMaterial(Material material){
        MeshRenderer renderer = this.GetComponent<MeshRenderer>();
        renderer.material = material;
    }

}
