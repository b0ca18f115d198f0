/*
 * Contract for objects that can be disintegrated in an interaction mode, with an item cost and a
 * GameObject.
 */
using UnityEngine;

public interface IDisintegrate
{
    void Disintegrate(InteractionMode interactionMode);
    bool CanBeDisintegrated(InteractionMode interactionMode);
    InventoryItemPrototypeId GetCost(InteractionMode interactionMode);
    GameObject GetGameObject();
}
