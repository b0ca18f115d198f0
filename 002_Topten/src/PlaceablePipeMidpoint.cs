using UnityEngine;


public class PlaceablePipeMidpoint : PlaceableNodeBody{
    public ConnectionPointBody start;
    public ConnectionPointBody end;

    /// <summary>
    /// Returns colliders overlapping this object's sphere collider, in world space; a
    /// SphereCollider is required on the object.
    /// </summary>
    public Collider[] GetColliding() {
  SphereCollider sphereCollider = GetComponent<SphereCollider>();
        Vector3 worldCenter = sphereCollider.transform.TransformPoint(sphereCollider.center);
        // Radius is used as is, without the transform's scale.
        return Physics.OverlapSphere(worldCenter, sphereCollider.radius);
    }

}
