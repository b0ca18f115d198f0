/*
 * Defines what the move mode needs from an object: its prop handle and GameObject. Default methods
 * keep the object out of super-tool access and allow deleting it from the move mode.
 */
using UnityEngine;

public interface IAmMovable
{
    PropHandle GetHandle();
    GameObject GetGameObject();

    public bool isSuperAccessable()
    {
        return false;
    }

    public bool CanBeDeletedViaMove()
    {
        return true;
    }
}
