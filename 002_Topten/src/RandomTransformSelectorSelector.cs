/*
 * Draws points across all RandomTransformSelectors in the scene whose deckType matches this one's,
 * leaving out a given origin deck. ResetDecks must run first to fill the list. Each draw picks a
 * non-empty deck, draws a point from it, counts the draw, and marks the deck empty once it has no
 * undrawn points.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RandomTransformSelectorSelector : MonoBehaviour
{
    List<DrawableSelector> decks;
    public string deckType = "default";

    public void ResetDecks(RandomTransformSelector origin)
    {
        this.decks = new List<DrawableSelector>();
        // FindObjectsOfType without arguments returns components on active objects only, so
        // inactive decks are not collected.
        List<RandomTransformSelector> selectors = FindObjectsOfType<RandomTransformSelector>().ToList();
        selectors.Remove(origin);
        foreach (var selector in selectors)
        {
            if (selector.deckType == this.deckType)
            {
                this.decks.Add(new DrawableSelector { selector = selector });
            }
        }
    }

    public Transform DrawRandomTransform()
    {
        // The deck choice is uniform, not weighted by points left: a deck with 1 point is as
        // likely to be chosen as one with 10.
        DrawableSelector[] leftoverTransforms = this.decks.Where(dd => !dd.empty).ToArray();
        int index = UnityEngine.Random.Range(0, leftoverTransforms.Count());
        DrawableSelector drawn = leftoverTransforms[index];
        RandomTransformSelector deck = drawn.selector;
        Transform transform = deck.DrawRandomTransform();
        // drawnTimes counts draws from both methods, so plain draws also count toward a later
        // maxTimes limit.
        drawn.drawnTimes++;
        if(deck.GetUndrawn() == 0)
        {
            drawn.empty = true;
        }
        return transform;
    }
    public Transform DrawRandomTransformWithTimes(int maxTimes)
    {
        // A deck stays eligible while drawnTimes is at most maxTimes; with maxTimes 1, a deck
        // serves two draws before it drops out.
        DrawableSelector[] leftoverTransforms = this.decks.Where(dd => !dd.empty && !(dd.drawnTimes > maxTimes)).ToArray();
        if (leftoverTransforms.Length <= 0) Debug.Log("No Selectors to draw from!");
        int index = UnityEngine.Random.Range(0, leftoverTransforms.Count());
        DrawableSelector drawn = leftoverTransforms[index];
        RandomTransformSelector deck = drawn.selector;
        Transform transform = deck.DrawRandomTransform();
        drawn.drawnTimes++;
        if(deck.GetUndrawn() == 0)
        {
            drawn.empty = true;
        }
        return transform;
    }
}

public class DrawableSelector
{
    public RandomTransformSelector selector;
    public bool empty = false;
    public int drawnTimes = 0;
}
