/*
 * Marks a GameObject as placeable, with a display name, what it was placed on and whether it has
 * been placed.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlaceableObject : MonoBehaviour {
    public PlacementTargetProvider.PlacementTypes placedOn;
    public string placeableName = "default object";

    List<PlaceableObject> currentlyCollidingWith;
    public bool isPlaced = false;
}
