/*
 * Each LateUpdate sets the object's forward to match the main camera found at Awake, if there was
 * one.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    private Camera _mainCamera;

    private void Awake()
    {
        _mainCamera = Camera.main;
    }

    private void LateUpdate()
    {
        if (_mainCamera == null) return;

        transform.forward = _mainCamera.transform.forward;
    }
}
