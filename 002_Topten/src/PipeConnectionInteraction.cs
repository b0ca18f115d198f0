using UnityEngine;

/// <summary>
/// Behaviour with empty lifecycle hooks.
/// </summary>
public class PipeConnectionInteraction : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
