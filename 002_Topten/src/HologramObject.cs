/*
 * Switches every material slot of each MeshRenderer under this object between a correct and a
 * wrong material, and can show or hide the whole object. Renderers are cached in Awake, so ones
 * added later are not recolored. state starts true and SetState repaints only on a real change, so
 * a first SetState(true) does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class HologramObject : MonoBehaviour
{
    public Material correctMaterial;
    public Material wrongMaterial;

    private MeshRenderer[] myRenderers;

    public void HologramVisibility(bool visable)
    {
        gameObject.SetActive(visable);
    }

    private bool state = true;
    
    public void SetState(bool newState)
    {
        if (state == newState)
            return;

        state = newState;
        
        UpdateMaterials(state);
    }

    private void Awake()
    {
        myRenderers = GetComponentsInChildren<MeshRenderer>();
    }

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
