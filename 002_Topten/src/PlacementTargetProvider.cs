/*
 * Base placement target that returns hit points unchanged and declares, as flags, which kinds of
 * object may be placed on it.
 */
using Unity.VisualScripting;
using UnityEngine;

public class PlacementTargetProvider : MonoBehaviour {
    [System.Flags]
    public enum PlacementTypes {
        None = 0, //not placeable on anything lol
        Pipes = 1 << 0,
        Buildings = 1 << 1,
    }

    public PlacementTypes AllowedPlacementTypes = PlacementTypes.None;

    private void Awake() {
        
    }
    public virtual Vector3 GetPlacementPosition(Vector3 hitPoint) {
        return hitPoint;
    }

    public virtual Vector3 GetPlacementNormal(Vector3 hitPoint) {
        return hitPoint;
    }

    /// <summary>
    /// True if any needed flag is allowed; None on either side gives false.
    /// </summary>
    public bool CanNeededBePlacedHere(PlacementTypes needed) {
        return (AllowedPlacementTypes & needed) != 0;
    }

}
