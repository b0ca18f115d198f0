/*
 * Pressing B toggles the PipeVision component on this object; if there is none, the press is
 * ignored.
 */
using Unity.VisualScripting;
using UnityEngine;

public class CutscenePipeVisionController : MonoBehaviour
{
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.B)) {
            PipeVision pipeVision = this.GetComponent<PipeVision>();
            if (pipeVision == null) return;
            pipeVision.enabled = !pipeVision.enabled;
        }
    }
}
