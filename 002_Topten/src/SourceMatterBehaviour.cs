/*
 * Binds PropBehaviour to the SourceMatter prototype without adding anything.
 */
using UnityEngine.UIElements;

public class SourceMatterBehaviour : PropBehaviour {

    public SourceMatterBehaviour() : base(PropPrototypeId.SourceMatter) {}
}
