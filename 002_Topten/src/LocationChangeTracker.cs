/*
 * Each frame, finds which TrackedLocation bounds contain the player and reports changes of main
 * and sub location to the HUD. Setup must run before Update, since locations is null until then.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class LocationChangeTracker : MonoBehaviour
{
    public void Setup() {
        locations = FindObjectsByType<TrackedLocation>(FindObjectsSortMode.None);
        foreach (TrackedLocation loc in locations)
            loc.Setup();
    }

    TrackedLocation[] locations;
    TrackedLocation currentMainLocation;
    TrackedLocation currentSubLocation;
    void Update()
    {
        Vector3 playerPos = PiperMain.p.game.playerObject.transform.position;
        // Starts from the current main location, so leaving every main bounds keeps the last name;
        // when several bounds match, the last one in the array wins.
        TrackedLocation newMainLocation = currentMainLocation;
        TrackedLocation newSubLocation = null;
        foreach (var loc in locations) {
            if (loc.locationBounds.Contains(playerPos)) {
                if (loc.isSubLocation){
                    newSubLocation = loc;
                }
                else
                    newMainLocation = loc;
            }
        }
        if (newMainLocation != currentMainLocation) {
            currentMainLocation = newMainLocation;
            PiperMain.p.game.hud.SetLocation(currentMainLocation != null ? currentMainLocation.locationName : "");
        }
        if (newSubLocation != currentSubLocation) {
            currentSubLocation = newSubLocation;
            if (newSubLocation != null)
                PiperMain.p.game.hud.SetSubLocation(currentSubLocation != null ? currentSubLocation.locationName : "");
        }
    }
}
