/*
 * Acts as a grab zone that opens and closes through the Animator's "open" bool when highlighted,
 * reports the handle of the PropBehaviour on it or a parent, and always counts as
 * super-accessible.
 */
using UnityEngine;

public class SuperGrabZone : MonoBehaviour, IAmMovable, IGetHighlighted
{
    public void HighlightOn()
    {
        GetComponent<Animator>().SetBool("open", true);
    }

    public void HighlightOff()
    {
        GetComponent<Animator>().SetBool("open", false);
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public PropHandle GetHandle()
    {
        return GetComponentInParent<PropBehaviour>().propHandle;
    }

    public bool isSuperAccessable()
    {
        return true;
    }
}
