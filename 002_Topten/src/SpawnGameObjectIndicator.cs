using System;
using DG.Tweening.Core;
using UnityEngine;

#nullable disable
public class SpawnGameObjectIndicator : BaseIndicator
{
  public GameObject upEdgePrefab;
  public GameObject downEdgePrefab;

  protected override void SetStateOn(bool skip = false)
  {
    // Each edge spawns its own prefab at this position with no rotation; an unset prefab means no
    // spawn on that edge.
    if (!((UnityEngine.Object) this.upEdgePrefab != (UnityEngine.Object) null))
      return;
    UnityEngine.Object.Instantiate((UnityEngine.Object) this.upEdgePrefab, this.transform.position, Quaternion.identity);
  }

  protected override void SetStateOff(bool skip = false)
  {
    if (!((UnityEngine.Object) this.downEdgePrefab != (UnityEngine.Object) null))
      return;
    UnityEngine.Object.Instantiate((UnityEngine.Object) this.downEdgePrefab, this.transform.position, Quaternion.identity);
  }
}
