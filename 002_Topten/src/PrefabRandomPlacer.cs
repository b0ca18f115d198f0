/*
 * Spawns prefabs at points drawn without replacement from a RandomTransformSelector, copying each
 * point's world position and rotation. OneOfEach places every prefab once; OneRandomChoice places
 * a single randomly picked prefab.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class PrefabRandomPlacer : MonoBehaviour
{
    public enum PlaceMode {
        OneOfEach,
        OneRandomChoice
    }

    public PlaceMode mode;
    public GameObject[] objectsToPlace;

    public RandomTransformSelector positionDeck;

    public void Place()
    {
        // size counts all points in the deck, whether already drawn or not.
        Debug.Assert(objectsToPlace.Length <= positionDeck.size, 
            "Not enough positions for all objects that " + gameObject.name + " sector wants to place.");

        if (mode == PlaceMode.OneOfEach) {
            foreach (GameObject prefab in objectsToPlace)
            {
                Transform position = positionDeck.DrawRandomTransform();
                GameObject gameObject = Instantiate(prefab);
                gameObject.transform.position = position.position;
                gameObject.transform.rotation = position.rotation;
            }
        } else if (mode == PlaceMode.OneRandomChoice) {
            // Random.Range with int arguments excludes the upper bound, so every index from 0 to
            // Length-1 can be picked.
            GameObject prefab = objectsToPlace[UnityEngine.Random.Range(0, objectsToPlace.Length)];
            Transform position = positionDeck.DrawRandomTransform();
            GameObject gameObject = Instantiate(prefab);
            gameObject.transform.position = position.position;
            gameObject.transform.rotation = position.rotation;
        }
    }
}
