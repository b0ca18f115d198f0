/*
 * Implements IGetHighlighted by turning a separate highlight object on or off, and reports its own
 * GameObject.
 */
using UnityEngine;

// A simple example highlight script
public class BasicHighlight : MonoBehaviour, IGetHighlighted
{
    public GameObject highlightObject;

    public void HighlightOn()
    { 
        highlightObject.SetActive(true);
    }

    public void HighlightOff()
    {
        highlightObject.SetActive(false);
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
