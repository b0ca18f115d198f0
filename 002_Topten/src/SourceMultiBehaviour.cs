/*
 * Binds PropBehaviour to the SourceMulti prototype with an editor-only fluid type and two item
 * sockets, and exposes its prop handle through GetHandle.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class SourceMultiBehaviour : PropBehaviour {
    [FormerlySerializedAs("fluidType")] public FluidPrototypeId editorOnly_fluidType = FluidPrototypeId.Spark;
    public ItemSocket upgrade0;
    public ItemSocket upgrade1;

    public SourceMultiBehaviour() : base(PropPrototypeId.SourceMulti) { }

    public PropHandle GetHandle() { return this.propHandle; }
}
