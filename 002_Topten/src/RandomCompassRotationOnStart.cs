/*
 * Rotate sets local yaw to 0, 90, 180 or 270 degrees at random.
 */
using UnityEngine;

public class RandomCompassRotationOnStart : MonoBehaviour
{
    public void Rotate()
    {
        transform.localEulerAngles = new Vector3(0, Random.Range(0, 4) * 90, 0);
    }
}
