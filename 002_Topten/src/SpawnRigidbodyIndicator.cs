using System;
using DG.Tweening.Core;
using UnityEngine;

#nullable disable
public class SpawnRigidbodyIndicator : BaseIndicator
{
  public GameObject upEdgePrefab;
  public GameObject downEdgePrefab;
  [SerializeField]
  private Rigidbody parentRigidbody;

  /// <summary>
  /// The empty override means the base Start never runs for this indicator.
  /// </summary>
  public override void Start()
  {
  }

  public override void Awake()
  {
    base.Awake();
    Transform transform = this.transform.parent;
    // Up to four ancestors are searched for a Rigidbody; if none is found, any value set in the
    // inspector is kept.
    for (int index = 0; index < 4 && transform != null; ++index)
    {
      Rigidbody component = transform.GetComponent<Rigidbody>();
      if ((UnityEngine.Object) component != (UnityEngine.Object) null)
      {
        this.parentRigidbody = component;
        break;
      }
      transform = transform.parent;
    }
  }

  protected override void SetStateOn(bool skip = false)
  {
    if (!((UnityEngine.Object) this.upEdgePrefab != (UnityEngine.Object) null))
      return;
    GameObject gameObject = UnityEngine.Object.Instantiate((UnityEngine.Object) this.upEdgePrefab, this.transform.position, Quaternion.identity) as GameObject;
    // The spawned object starts with the velocity of the found body. The prefab needs a Rigidbody.
    gameObject.GetComponent<Rigidbody>().linearVelocity = this.parentRigidbody.linearVelocity;
  }

  protected override void SetStateOff(bool skip = false)
  {
    if (!((UnityEngine.Object) this.downEdgePrefab != (UnityEngine.Object) null))
      return;
    GameObject gameObject = UnityEngine.Object.Instantiate((UnityEngine.Object) this.downEdgePrefab, this.transform.position, Quaternion.identity) as GameObject;
    gameObject.GetComponent<Rigidbody>().linearVelocity = this.parentRigidbody.linearVelocity;
  }
}
