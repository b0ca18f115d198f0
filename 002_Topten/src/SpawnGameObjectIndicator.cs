/*
 * Spawns one prefab at this object's position when turned on and another when turned off. A
 * missing prefab means nothing spawns on that edge.
 */
using System;
using DG.Tweening.Core;
using UnityEngine;

public class SpawnGameObjectIndicator : BaseIndicator
{
  public GameObject upEdgePrefab;
  public GameObject downEdgePrefab;

  protected override void SetStateOn(bool skip = false)
  {
    if (this.upEdgePrefab == null)
      return;
    // Spawned objects get identity rotation, whatever this object's own rotation is.
    UnityEngine.Object.Instantiate(this.upEdgePrefab, this.transform.position, Quaternion.identity);
  }

  protected override void SetStateOff(bool skip = false)
  {
    if (this.downEdgePrefab == null)
      return;
    UnityEngine.Object.Instantiate(this.downEdgePrefab, this.transform.position, Quaternion.identity);
  }
}
