/*
 * Carries a prop prototype, position and Euler rotation, and converts implicitly into an
 * InputAction of type PlacePropWithCost.
 */
using UnityEngine;

public struct PlacePropWithCostData
{
    public PropPrototypeId propPrototypeId;
    public Vector3 position;
    public Vector3 eulerRotation;

    public static implicit operator InputAction(PlacePropWithCostData data)
    {
        return new InputAction { type = InputActionType.PlacePropWithCost, u = { placePropWithCost = data } };
    }
}
