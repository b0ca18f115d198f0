/*
 * Turns a world-space TextMesh to face away from the player camera each frame, and rescales its
 * font by distance and field of view so its on-screen size stays roughly steady.
 */
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Unity.Mathematics;
using static Unity.Mathematics.math;
using System.Runtime.CompilerServices;

public class PlayerText : MonoBehaviour
{
    public TextMesh textMesh;
    private int originalFontSize;
    private string lastText;

    private void Start() {
        // The scaling in Update always starts from this first size, so it never compounds.
        originalFontSize = textMesh.fontSize;
    }

    private void Update() {
        Camera cam = PiperMain.p.game.playerObject.characterCamera;
        transform.rotation = Quaternion.LookRotation(transform.position - cam.transform.position);

        float distance = Vector3.Distance(cam.transform.position, transform.position);
        float frustumHeight = 2.0f * distance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        // For example, a frustum height of 10 on a 1080-pixel screen gives 10/1080*10*10, about
        // 0.93, which multiplies the original size.
        float fSize = (10 / (float)Screen.height) * frustumHeight * 10;

        textMesh.fontSize = Mathf.RoundToInt(originalFontSize * fSize);
    }

    public void setText(string text) {
        // Identical text is not reassigned to the mesh.
        if (text == lastText) return;
        textMesh.text = text;
        lastText = text;
    }
}
