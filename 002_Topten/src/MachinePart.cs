using UnityEngine;

/// <summary>
/// Part of a <see cref="Prop"/> that should be visually updated as the prop is updated.
/// </summary>
public class MachinePart : MonoBehaviour
{
    /// <summary>
    /// Must be set before resetVisualization runs; the base method asserts on it.
    /// </summary>
    public GameObject owner;
    
    /// <summary>
    /// Should update <see cref="GameObject.active"/> if the child object should be hidden.
    /// Use transform code if the object needs to be alive but invisible.
    /// </summary>
    public virtual void updateVisualization() {}
    
    /// <summary>
    /// Use this to initialize the states so updateVisualization() works properly.
    /// Like first asigning <see cref="GameObject.active"/>, and setting storing some values it checks later.
    /// </summary>
    public virtual void resetVisualization()
    {
        // Overrides must call this base first so a missing owner is reported before they
        // dereference it.
        Debug.Assert(owner != null, "MachinePart on " + transform.parent.gameObject.name + "->" + gameObject.name + " should have a owner");
        // NOTE: Every overridden .cs file MUST overwrite the virtual method and add itself as the first line.
    }
}
