/*
 * Contract for objects that can switch a highlight on and off and expose their GameObject.
 */
using UnityEngine;

public interface IGetHighlighted
{
    void HighlightOn();
    void HighlightOff();
    GameObject GetGameObject();
}
