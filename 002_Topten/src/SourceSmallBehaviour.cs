/*
 * Binds PropBehaviour to the SourceSmall prototype and exposes its handle. FormerlySerializedAs
 * keeps fluid values saved under the field's old name.
 */
using UnityEngine.UIElements;
using UnityEngine;
using UnityEngine.Serialization;

public class SourceSmallBehaviour : PropBehaviour {
    [FormerlySerializedAs("fluidType")] public FluidPrototypeId editorOnly_fluidType = FluidPrototypeId.FixerFoam;

    public SourceSmallBehaviour() : base(PropPrototypeId.SourceSmall) { }
    
    public PropHandle GetHandle() { return this.propHandle; }
}
