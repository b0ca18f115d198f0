/*
 * Spawns a rigidbody prefab on each on or off edge. Each spawned object gets the velocity of the
 * nearest Rigidbody found among up to four ancestors, so spawned pieces keep moving with the body
 * that carries this indicator.
 */
using System;
using DG.Tweening.Core;
using UnityEngine;

public class SpawnRigidbodyIndicator : BaseIndicator
{
  public GameObject upEdgePrefab;
  public GameObject downEdgePrefab;
  [SerializeField]
  private Rigidbody parentRigidbody;

  /// <summary>
  /// Start is overridden as empty, so the base Start logic does not run for this indicator.
  /// </summary>
  public override void Start()
  {
  }

  public override void Awake()
  {
    base.Awake();
    Transform ancestor = this.transform.parent;
    // Checks the parent and then up to three more ancestors, stopping at the first Rigidbody; if
    // none is found, the serialized value stays as it was.
    for (int index = 0; index < 4 && ancestor != null; ++index)
    {
      Rigidbody body = ancestor.GetComponent<Rigidbody>();
      if (body != null)
      {
        this.parentRigidbody = body;
        break;
      }
      ancestor = ancestor.parent;
    }
  }

  protected override void SetStateOn(bool skip = false)
  {
    if (this.upEdgePrefab == null)
      return;
    GameObject spawned = UnityEngine.Object.Instantiate(this.upEdgePrefab, this.transform.position, Quaternion.identity);
    // The prefab must carry a Rigidbody for its velocity to be copied.
    spawned.GetComponent<Rigidbody>().linearVelocity = this.parentRigidbody.linearVelocity;
  }

  protected override void SetStateOff(bool skip = false)
  {
    if (this.downEdgePrefab == null)
      return;
    GameObject spawned = UnityEngine.Object.Instantiate(this.downEdgePrefab, this.transform.position, Quaternion.identity);
    spawned.GetComponent<Rigidbody>().linearVelocity = this.parentRigidbody.linearVelocity;
  }
}
