using System.Collections.Generic;
using UnityEngine;

// Used during node construction to reduce triangles in view frustrum.
// Nodes are grey-boxed until they're built by the player.
// However, since many nodes are initially visible, the amount of triangles in the view frustrum can exceed safe levels.
// This pool allows us to reuse gameobjects while they are grey-boxed.
public class GameObjectPool<T> where T : MonoBehaviour
{
    private List<T> freeList = new List<T>();
    
    /// <summary>
    /// Reuses the most recently freed object when one exists; the prefab is only instantiated when
    /// the free list is empty.
    /// </summary>
    public T instantiate(T prefab, Transform parent = null)
    {
        T instance = null;

        if (freeList.Count > 0)
        {
            instance = freeList[freeList.Count-1];
            freeList.RemoveAt(freeList.Count-1);
            instance.gameObject.SetActive(true);
        }
        else
        {
            instance = Object.Instantiate(prefab);
        }
        
        // Parent is always reset, including to null, because freed objects sit under the shared
        // free-list holder.
        instance.transform.SetParent(parent);
        return instance;
    }

    /// <summary>
    /// The object stays alive but inactive and goes back on the free list; calling this twice on
    /// one object adds it twice.
    /// </summary>
    public void destroy(T obj)
    {
        obj.gameObject.SetActive(false);
        freeList.Add(obj);
        obj.transform.parent = PiperMain.p.game.freeListObject.transform;
    }
}
