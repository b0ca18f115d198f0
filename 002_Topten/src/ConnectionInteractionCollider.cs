/*
 * Returns the ConnectionPointBody assigned in the Inspector, and asserts at Awake that one was
 * assigned.
 */
using UnityEngine;

public class ConnectionInteractionCollider : MonoBehaviour
{
    public ConnectionPointBody body;
    
    void Awake()
    {
        Debug.Assert(body != null, "ConnectionInteractionCollider on "+gameObject.name+" needs a ConnectionPointBody");
    }

    public ConnectionPointBody GetConnectionPoint()
    {
        return body;
    }
}
