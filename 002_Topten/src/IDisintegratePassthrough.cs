/*
 * Forwards every IDisintegrate call to the IDisintegrate component on a separate target object, so
 * this object can stand in for it. Awake asserts that the target is set, is not this object
 * itself, and carries an IDisintegrate. Each call looks the component up again with GetComponent
 * instead of caching it.
 */
using UnityEngine;

public class IDisintegratePassthrough : MonoBehaviour, IDisintegrate
{
    public GameObject target;

    private void Awake()
    {
        Debug.Assert(target != null, $"Passthrough on {gameObject} requires target", gameObject);
        Debug.Assert(target != gameObject, $"Passthrough on {gameObject} should not target itself", gameObject);
        Debug.Assert(target.GetComponent<IDisintegrate>() != null, $"Passthrough on {gameObject} should target an IDisintegrate", gameObject);
    }

    public void Disintegrate(InteractionMode interactionMode)
    {
        target.GetComponent<IDisintegrate>().Disintegrate(interactionMode);
    }

    public bool CanBeDisintegrated(InteractionMode interactionMode) {
        return target.GetComponent<IDisintegrate>().CanBeDisintegrated(interactionMode);
    }

    public InventoryItemPrototypeId GetCost(InteractionMode interactionMode)
    {
        return target.GetComponent<IDisintegrate>().GetCost(interactionMode);
    }

    /// <summary>
    /// Returns the target's object rather than this one, so callers end up acting on the target.
    /// </summary>
    public GameObject GetGameObject() {
        return target.GetComponent<IDisintegrate>().GetGameObject();
    }
}
