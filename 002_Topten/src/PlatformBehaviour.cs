/*
 * Keeps a platform's strip stretched toward its previous platform. Update refreshes it on one tick
 * in twelve, offset by instance id so that platforms spread their work across ticks.
 * resetVisualisation refreshes this platform and its next and previous neighbours right away.
 */
using UnityEngine;

public unsafe partial class PlatformBehaviour : PropBehaviour {
    public GameObject strip;
    public GameObject landing;

    public PlatformBehaviour() : base(PropPrototypeId.Platform) {

    }


    public void Update() {
        // tick-based (for g.o.i)
        ulong tickSeparation = 12;
        // For example, instance id 25 and tick 37 both give 1 modulo 12, so this platform updates
        // on that tick.
        if (((ulong)gameObject.GetInstanceID()) % tickSeparation != PiperMain.p.game.world.data.currentTick % tickSeparation) return;

        updateVisuals();
    }

    public void updateVisuals() {
        var prop = this.tryGetPlatform(this.propHandle);
        var prev = prop != null ? this.tryGetPlatform(prop->data.platform.previous) : null;
        strip.SetActive(prev != null);
        // With no previous platform, or no prop for this handle, the strip is hidden.
        if (prev == null) return;

        Vector3 prevPosition = (Vector3)prev->position;
        strip.transform.position = transform.position;
        strip.transform.LookAt(prevPosition);
        // The z scale is set to the distance, so the strip spans from this platform to the
        // previous one.
        strip.transform.localScale = new Vector3(1, 1, Vector3.Distance(transform.position, prevPosition));
    }

    private Prop* tryGetPlatform(PropHandle handle) { 
        return PiperMain.p.game.world.tryGet(handle, PropPrototypeId.Platform);
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer) {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        updateVisuals();

        var prop = this.tryGetPlatform(this.propHandle);
        // Neighbours are refreshed as well, so their strips follow when this platform changes.
        var next = PiperMain.p.game.syncer.propSyncer.tryGet(prop->data.platform.next) as global::PlatformBehaviour;
        var prev = PiperMain.p.game.syncer.propSyncer.tryGet(prop->data.platform.previous) as global::PlatformBehaviour;
   
        if (next != null) next.updateVisuals();
        if (prev != null) prev.updateVisuals();
    }
}
