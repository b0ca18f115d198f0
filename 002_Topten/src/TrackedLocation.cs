/*
 * Setup copies its BoxCollider's world bounds into locationBounds and then destroys the collider,
 * so it needs one and should run once.
 */
using UnityEngine;

public class TrackedLocation : MonoBehaviour
{
    public Bounds locationBounds;
    public bool isSubLocation = false;
    public string locationName = "Unnamed Location";

    public void Setup() {
        BoxCollider collider = GetComponent<BoxCollider>();
        locationBounds = collider.bounds;
        Destroy(collider);
    }
}
