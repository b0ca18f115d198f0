/*
 * Binds PropBehaviour to the SourceSingle prototype with an editor-only fluid type, and exposes
 * its prop handle.
 */
using UnityEngine.UIElements;
using UnityEngine;

public class SourceSingleBehaviour : PropBehaviour {
    public FluidPrototypeId editorOnly_fluidType = FluidPrototypeId.Spark;

    public SourceSingleBehaviour() : base(PropPrototypeId.SourceSingle) { }
    
    public PropHandle GetHandle() { return this.propHandle; }
}
