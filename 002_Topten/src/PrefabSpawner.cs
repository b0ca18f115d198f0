/*
 * Rebuilds its children: it destroys the current ones, then instantiates quantityOfEach copies of
 * every prefab under this transform, keeping their world positions.
 */
using UnityEngine;

public class PrefabSpawner : MonoBehaviour {
    public GameObject[] prefabs;
    public int quantityOfEach = 20;

    public void Generate()
    {
        // The loop runs backwards over the children, and Destroy takes effect at the end of the
        // frame, so the old children remain until then.
        for (int i = transform.childCount - 1; i >= 0; --i)
        {
            Destroy(transform.GetChild(i).gameObject);
        }

        foreach (var prefab in prefabs)
        {
            for (int i = 0; i < quantityOfEach; i++)
            {
                GameObject go = Instantiate(prefab, transform, true);
            }
        }
    }
}
