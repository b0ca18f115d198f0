/*
 * Turns and moves the local player's body each frame from mouse and axis input. Pitch lives on the
 * camera and yaw on the body, so looking up never tilts the body. Setup must run first: it finds
 * the camera and CharacterController, applies the settings and locks the cursor. While a menu is
 * open, input is ignored and the cursor is freed. setPosition and teleport place the body
 * directly.
 */
using System;
using UnityEngine;

public class FirstPersonController : MonoBehaviour
{
    public Camera characterCamera;
    public float interactionDistance = 30f;
    public float moveSpeed = 9f;
    public float mouseSensitivity = 2f;
    public bool noclip = false;

    /// <summary>
    /// Position that returnToFakePosition teleports back to.
    /// </summary>
    [HideInInspector]
    public Vector3 fakePosition;
    [HideInInspector]
    public RaycastHit[] raycastHits = new RaycastHit[64];
    [HideInInspector]
    public int raycastHitsCount = 0;

    private CharacterController characterController;
    private RaycastHitComparer raycastHitComparer = new RaycastHitComparer();
    private bool menuOpen = false;
    /// <summary>
    /// Camera pitch in degrees, kept here because Update rewrites the camera's local angles from it
    /// every frame.
    /// </summary>
    private float pitch = 0;

    public void Setup()
    {
        if (characterCamera == null)
            characterCamera = GetComponentInChildren<Camera>();
        characterController = GetComponent<CharacterController>();
        // ApplySettings sets the field of view, so the camera must be found before this call.
        ApplySettings(PiperMain.p.settings);
        SetMenuState(false);
    }

    public void ApplySettings(Settings settings)
    {
        moveSpeed = settings.moveSpeed;
        mouseSensitivity = settings.mouseSensitivity;
        characterCamera.fieldOfView = settings.fieldOfView;
    }

    public void SetMenuState(bool state)
    {
        menuOpen = state;
        // Closing the menu locks and hides the cursor so mouse motion steers the view.
        Cursor.lockState = state ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = state;
    }

    /// <summary>
    /// Every collider along the view ray up to interactionDistance, nearest first; callers filter
    /// by layer and distance themselves.
    /// </summary>
    public void updateRaycast()
    {
        Transform cam = characterCamera.transform;
        raycastHitsCount = Physics.RaycastNonAlloc(new Ray(cam.position, cam.forward), raycastHits, interactionDistance);
        // Only the first raycastHitsCount entries are sorted; older entries past them stay in the
        // array.
        Array.Sort(raycastHits, 0, raycastHitsCount, raycastHitComparer);
    }

    /// <summary>
    /// rot holds the view's euler angles: x is the camera pitch, y the body yaw.
    /// </summary>
    public void setPosition(Vec3f pos, Vec3f rot)
    {
        Vector3 euler = rot;
        teleport(pos);
        // DeltaAngle(0, x) maps, for example, 350 to -10, which puts pitch in the same signed
        // range that Update clamps to ±89.
        pitch = Mathf.DeltaAngle(0, euler.x);
        // Yaw goes on the body and pitch on the camera, the same split Update uses.
        transform.eulerAngles = new Vector3(0, euler.y, 0);
        characterCamera.transform.localEulerAngles = new Vector3(pitch, 0, 0);
    }

    public void teleport(Vector3 pos)
    {
        transform.position = pos;
    }

    public void returnToFakePosition()
    {
        teleport(fakePosition);
    }

    void Update()
    {
        if (menuOpen)
            return;

        // Mouse Y is subtracted because a negative x angle tilts the camera up in Unity. The clamp
        // at ±89 stops the view before it goes past straight up or straight down.
        pitch = Mathf.Clamp(pitch - Input.GetAxis("Mouse Y") * mouseSensitivity, -89f, 89f);
        transform.Rotate(0, Input.GetAxis("Mouse X") * mouseSensitivity, 0);
        characterCamera.transform.localEulerAngles = new Vector3(pitch, 0, 0);

        // In noclip the move follows the camera, so looking up and pressing forward climbs.
        // Otherwise it follows the body's level facing.
        Transform facing = noclip ? characterCamera.transform : transform;
        // Scaling by deltaTime makes moveSpeed a rate in units per second, e.g. 9 units over one
        // second at the default.
        Vector3 move = (facing.forward * Input.GetAxis("Vertical") + facing.right * Input.GetAxis("Horizontal")) * moveSpeed * Time.deltaTime;

        // With noclip, or with no CharacterController, the position is set directly and collisions
        // are skipped.
        if (noclip || characterController == null)
            transform.position += move;
        else
            characterController.Move(move);
    }
}
