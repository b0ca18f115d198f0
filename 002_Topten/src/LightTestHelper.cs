/*
 * Toggles every enabled child Light with the W key, starting with all lights on. The lights are
 * looked up again on each toggle, so lights added later are included.
 */
using UnityEngine;

public class LightTestHelper : MonoBehaviour
{
    private bool state = true;
    private void Start()
    {
        SetLights(state);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.W))
        {
            state = !state;
            SetLights(state);
        }
    }

    private void SetLights(bool newState)
    {
        Light[] lights = GetComponentsInChildren<Light>();
        foreach (var light in lights)
        {
            light.enabled = newState;
        }
    }
}
