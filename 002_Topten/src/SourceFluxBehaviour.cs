/*
 * Binds PropBehaviour to the SourceFlux prototype without adding anything.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class SourceFluxBehaviour : PropBehaviour {

    public SourceFluxBehaviour() : base(PropPrototypeId.SourceFlux) {}
}
