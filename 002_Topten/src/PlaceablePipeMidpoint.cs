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
        // The radius grows with the largest axis of the transform's scale, as the collider's does.
        Vector3 scale = sphereCollider.transform.lossyScale;
        return Physics.OverlapSphere(worldCenter, sphereCollider.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z))));
    }

}
