/*
 * Treats the direct children present at Awake as a deck of points. DrawRandomTransform picks
 * uniformly among undrawn children and marks the pick drawn, so no point is returned twice. Drawn
 * flags are not reset after Awake, and GetTransforms returns the live list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RandomTransformSelector : MonoBehaviour
{
    public int size { get => this.transforms.Count; }
    private List<DrawableTransform> transforms = new List<DrawableTransform>();
    public string deckType = "default";

    void Awake()
    {
        ResetTransformDeck();
    }

    public Transform DrawRandomTransform()
    {
        // Filtering on every call keeps draws uniform over what is left: with 5 points and 2
        // drawn, each remaining one has a 1 in 3 chance.
        DrawableTransform[] leftoverTransforms = this.transforms.Where(dtf => !dtf.drawn).ToArray();
        int index = UnityEngine.Random.Range(0, leftoverTransforms.Count());
        DrawableTransform transform = leftoverTransforms[index];
        transform.drawn = true;
        return transform.transform;
    }

    void ResetTransformDeck()
    {
        this.transforms = new List<DrawableTransform>();
        for (int i = 0; i < this.transform.childCount; i++)
        {
            this.transforms.Add(new DrawableTransform { transform = this.transform.GetChild(i) });
        }
    }

    public int GetUndrawn()
    {
        return this.transforms.Where(dd => !dd.drawn).Count();
    }

    public List<DrawableTransform> GetTransforms()
    {
        return this.transforms;
    }
}

public class DrawableTransform
{
    public Transform transform;
    public bool drawn;
}
