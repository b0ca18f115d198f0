/*
 * Spins the object by axis degrees per second each frame.
 */
using UnityEngine;

public class ConstantRotateOnAxis : MonoBehaviour
{
    public Vector3 axis;

    void Update()
    {
        transform.Rotate(axis * Time.deltaTime);
    }
}
