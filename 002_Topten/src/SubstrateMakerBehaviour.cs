/*
 * Shows substrate production. Substrate counts as ready whenever PropLogic reports more than zero
 * available substrates for the world, not for this prop alone. Each Update turns that flag and the
 * next completion fraction into indicator states, an animator bool and the visibility of the
 * upgrade adder. Upgrade slot 0 controls the workshop object. Interacting queues a
 * CollectSubstrateData action, plays the collect particles and marks the HUD tooltip dirty.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;
using static UnityEngine.ParticleSystem;

public class SubstrateMakerBehaviour : PropBehaviour, IInteractable {
    public BaseIndicator substrateReadyIndicator;
    public BaseIndicator substrateReadyIndicator2;
	public BaseContinuousIndicator substrateProgressIndicator;
	public BaseIndicator particleIndicator;
    public ParticleSystem collectSystem;
    public GameObject overclockerWorkshop;
    public UpgradeAddPart upgradeAdder;

    public SubstrateMakerBehaviour() : base(PropPrototypeId.SubstrateMaker) {}

    #region ToolTips

    public override System.Collections.Generic.List<VisualElement> createTooltips() {
        // The substrate item tooltip appears only while at least one substrate is available.
        if (PropLogic.getAvailableSubstrates(PiperMain.p.game.world) > 0)
            return new System.Collections.Generic.List<VisualElement>() { ItemTooltip.Create(InventoryItemPrototypeId.Substrate) };
        else
            return new System.Collections.Generic.List<VisualElement>();
    }

    public override void updateTooltips() {
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage) {
        text = "Take Tech Substrate";
        actionEnabled = PropLogic.getAvailableSubstrates(PiperMain.p.game.world) > 0;
        errorMessage = "";
    }

	public void Interact(InteractionMode interactionMode) {
        // Collection is queued as an action, so the count changes later, while the particles play
        // at once.
        PiperMain.p.game.inputActionManager.add(new CollectSubstrateData());
        collectSystem.Play();
        FindAnyObjectByType<GameHud>().MarkTooltipDirty();
    }

    /// <summary>
    /// Highlighting follows availability, even though IsInteractable always returns true.
    /// </summary>
    public bool IsHighlightable(InteractionMode interactionMode) {
        return PropLogic.getAvailableSubstrates(PiperMain.p.game.world) > 0;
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
        bool ready = PropLogic.getAvailableSubstrates(PiperMain.p.game.world) > 0;
        // The completion fraction is queried only when substrate is not ready; when ready, the
        // progress indicator is set to 1.
        float t = ready? 1 : PropLogic.GetNextSubstrateCompletion(PiperMain.p.game.world);
		substrateReadyIndicator.SetState(ready);
        substrateReadyIndicator2.SetState(ready);
        particleIndicator.SetState(!ready);
		substrateProgressIndicator.SetState(ready? 1: t);
		GetComponent<Animator>().SetBool("complete", ready);
        overclockerWorkshop.SetActive((*propHandle.p).getUpgraded(0));
        // The upgrade adder is hidden while substrate is ready.
        upgradeAdder.SetAllowVisibility(!ready);
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer) {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        bool ready = PropLogic.getAvailableSubstrates(PiperMain.p.game.world) > 0;
        // On reset, only the two ready indicators are initialised; the others wait for the next
        // Update.
        substrateReadyIndicator.Init(ready);
        substrateReadyIndicator2.Init(ready);
        overclockerWorkshop.SetActive((*propHandle.p).getUpgraded(0));
    }
}
