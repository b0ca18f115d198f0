/*
 * Teleports the player to another pad of the same group. Interact checks node 0 of this prop
 * directly, then moves the player to the first other allocated TeleportPad in slab order whose
 * group matches. Update assigns the group's material once per spawn and caches node 0's
 * satisfaction for the verb text. Clearing matSet in resetVisualisation lets a pooled object that
 * is reused for a different pad pick up that pad's group material.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class TeleportPadBehavior : PropBehaviour, IInteractable {
    [FormerlySerializedAs("group")]public int editorOnly_group;
    [FormerlySerializedAs("fluidRequired")]public FluidPrototypeId editorOnly_fluidRequired;
    
    /// <summary>
    /// Refreshed each Update, and read by GetPrimaryVerb instead of the prop itself.
    /// </summary>
    private bool satisfied = false;
    public Material[] groupMaterials;
    private bool matSet = false;

    public TeleportPadBehavior() : base(PropPrototypeId.TeleportPad) { }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer) {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        // Forces the next Update to assign the material again for the prop this object now
        // represents.
        matSet = false;
    }
    
    

    #region ToolTips
    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage) {
        text = "Teleport";
        actionEnabled = satisfied;
        errorMessage = satisfied? "" : "Missing fluid input";
    }

    public void Interact(InteractionMode interactionMode) {
        unsafe {
            Prop* thisProp = propHandle.p;
            // Rechecks the node directly rather than relying on the cached satisfied flag.
            if (!(*(*thisProp).getNode(0).p).satisfied) return;
            World world = PiperMain.p.game.world;
            for (int i = 0; i < world.props.slabs.size; i++) {
                Prop* prop = world.props.slabs.get(i);
                if (!prop->slabHeader.allocated) continue;

                // The first match wins: with three pads in a group, the player always goes to the
                // lowest-slab pad other than this one.
                if (prop->prototypeId == PropPrototypeId.TeleportPad && prop->data.telepad.group == thisProp->data.telepad.group && prop != thisProp) {
                    PiperMain.p.game.playerObject.teleport(prop->position);
                    return;
                }
            }
            // Reached only when no other allocated pad shares this group.
            SUtil.ReleaseAssert(false, "A player interacted with a pad and no destinations were found, this should never happen");
        }
    }

    public bool IsInteractable(InteractionMode interactionMode) {
        return true;
    }

    public GameObject GetGameObject() {
        return gameObject;
    }
    #endregion
    public override unsafe void Update() {
        base.Update();
        Prop* prop = propHandle.p;
        // Materials are set once per spawn, because the group is fixed for the life of the prop. The
        // group must be a valid index into groupMaterials.
        if (!matSet) {
            matSet = true;
            foreach (var renderer in GetComponentsInChildren<MeshRenderer>()) {
                renderer.material = groupMaterials[prop->data.telepad.group];
            }
        }
        // Uses the same node 0 that Interact checks.
        satisfied = PiperMain.p.game.world.get(prop->getNode(0))->satisfied;
    }

    /// <summary>
    /// The tooltip shows in both normal and pipe views.
    /// </summary>
    public TooltipVisibilityFlags getVisibilityFlags() { return TooltipVisibilityFlags.Normal | TooltipVisibilityFlags.PipeView; }
}
