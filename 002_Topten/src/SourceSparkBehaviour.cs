/*
 * Binds MultiSourceBehaviour to the SourceSpark prototype without adding anything.
 */
using UnityEngine;

public class SourceSparkBehaviour : MultiSourceBehaviour {

    public SourceSparkBehaviour() : base(PropPrototypeId.SourceSpark) {}
}
