/*
 * Destroys its own collider and then itself as soon as it wakes.
 */
using UnityEngine;

public class LevelChunk : MonoBehaviour
{
    void Awake()
    {
        Destroy(GetComponent<Collider>());
        Destroy(this);
    }
}
