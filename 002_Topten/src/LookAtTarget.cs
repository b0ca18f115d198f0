using UnityEngine;

// A simple script to focus an object onto a target, such as a camera focusing on an object etc.
public class LookAtTarget : MonoBehaviour
{
    [SerializeField]
    private Transform target;
    [SerializeField]
    private bool lockXAxis = false;
    [SerializeField]
    private bool lockZAxis = false;

    private void Update()
    {
        if (target == null) return; 

        // Locking an axis zeroes that component of the direction, so the object turns only in the
        // remaining plane.
        var direction = target.position - transform.position;

        if (lockXAxis) {
            direction.x = 0f;
        }
        if (lockZAxis) {
            direction.z = 0f;
        }

        // LookRotation is skipped for a zero vector, which happens when the target sits at the
        // same spot or lies along only locked axes.
        if (direction != Vector3.zero) {
            transform.rotation = Quaternion.LookRotation(direction);
        }
    }
}
