/*
 * Switches the Camera component on this same object on or off.
 */
using UnityEngine;

public class CutsceneCamera : MonoBehaviour
{
    public int index = 0;

    public void SetCameraState(bool state){
        this.GetComponent<Camera>().enabled = state;
    }
}
