/*
 * Binds MultiSourceBehaviour to the SourceMultiOperations prototype without adding anything.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class SourceMultiOperationsBehavior : MultiSourceBehaviour {

    public SourceMultiOperationsBehavior() : base(PropPrototypeId.SourceMultiOperations) {}
}
