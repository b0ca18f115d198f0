/*
 * TooltipElement is an empty base type for tooltip content. TooltipManagerElement holds the
 * tooltips shown each update. In pipe vision mode it shows the single tooltip that mode returns;
 * otherwise it asks the TooltipProvider on the nearest raycast hit within range for its tooltips
 * and refreshes them on each call. Switching modes clears everything, and MarkTooltipDirty
 * schedules a full rebuild a number of ticks later.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class TooltipElement : VisualElement {}

public class TooltipManagerElement : VisualElement {
    readonly List<VisualElement> currentTooltips = new();
    TooltipProvider previousTooltipProvider;
    public TooltipVisibilityFlags currentVisibilityFlags = TooltipVisibilityFlags.Normal;
    public bool canTipThroughWalls = false;
    public float tipViewDistance = 5;

    PipeVisionInteractionMode pipeVision;
    bool pipeVisionWasEnabled = false;

    public TooltipManagerElement() { 
        // Looked up once at construction; update reads its enabled flag on every call.
        pipeVision = Object.FindFirstObjectByType<PipeVisionInteractionMode>();
    }

    /// <summary>
    /// Tick of the last MarkTooltipDirty call, where 0 means no rebuild is pending;
    /// dirtyRefreshTime is how many ticks to wait. Example: marked on tick 100, the rebuild runs on
    /// the first update after tick 120.
    /// </summary>
    ulong wasDirtyOnTick = 0;
    ulong dirtyRefreshTime = 20;

    public void MarkTooltipDirty() {
        wasDirtyOnTick = PiperMain.p.game.world.data.currentTick;
    }

    public void update()
    {
        // A mode change drops the remembered provider, so normal mode builds its tooltips from
        // scratch.
        if (pipeVisionWasEnabled != pipeVision.enabled) {
            previousTooltipProvider = null;
            ClearAll();
        }
        if (pipeVision.enabled) pipeVisionUpdate(); else normalModeUpdate();
        pipeVisionWasEnabled = pipeVision.enabled;
    }

    public void pipeVisionUpdate () {
        var ct = pipeVision.createOrUpdateTooltip();
        var shownTooltip = currentTooltips.Count > 0 ? currentTooltips[0] : null;
        // Compared by reference: if the same tooltip object comes back, it stays in place rather
        // than being re-added.
        if (shownTooltip != ct) {
            ClearAll();
            if (ct != null){
                Add(ct);
                currentTooltips.Add(ct);
            }
        }
    }

    public void normalModeUpdate () {
        // get first tip from view
        TooltipProvider currentToolTipProvider = null;
        currentToolTipProvider = getTooltipProviderUnderCrosshair();

        // A changed provider, including a change to null, clears the old tooltips; the same
        // provider keeps them.
        if (currentTooltips.Count > 0 && !ReferenceEquals(currentToolTipProvider, previousTooltipProvider)) ClearAll();

        // if we have a provider and the provider has changed
        if (currentToolTipProvider != null && !ReferenceEquals(currentToolTipProvider, previousTooltipProvider)) {
            foreach (var t in currentToolTipProvider.createTooltips()) {
                Add(t);
                currentTooltips.Add(t);
            }
        }

        // if we have tooltips, update them
        if (currentTooltips.Count > 0) {
            var currentTick = PiperMain.p.game.world.data.currentTick;
            if (wasDirtyOnTick > 0 && currentTick > wasDirtyOnTick + dirtyRefreshTime) {
                wasDirtyOnTick = 0;

                ClearAll();
                
                foreach (var t in currentToolTipProvider.createTooltips()) {
                    Add(t);
                    currentTooltips.Add(t);
                }
            } else {
                currentToolTipProvider.updateTooltips();
            }
            // Tooltips with no children are hidden, not removed.
            foreach (var t in currentTooltips) t.visible = t.childCount == 0 ? false : true;
        }

        previousTooltipProvider = currentToolTipProvider;
    }

    void ClearAll () {
        currentTooltips.Clear();
        this.Clear();
    }

    TooltipProvider getTooltipProviderUnderCrosshair() {
        var player = PiperMain.p.game.playerObject;
        // Only the first raycast hit is looked at, and nothing is returned when it lies beyond
        // tipViewDistance.
        if (player.raycastHitsCount == 0) return null;
        var hit = player.raycastHits[0];
        if (hit.distance > tipViewDistance) return null;
        // skip if not on the right layer
        if (1 << hit.collider.gameObject.layer == Constants.LAYER_TERRAIN) return null;
        // skip if not TooltipProvider
        if (hit.collider.GetComponent<TooltipProvider>() == null) return null;
        return hit.collider.GetComponent<TooltipProvider>();
    }

    public void ClearTooltip() {
        ClearAll();
    }
}
