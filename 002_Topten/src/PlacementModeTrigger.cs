/*
 * Interactable object that switches the player into a placement mode for one prop prototype and
 * shows whether that prototype is locked, unaffordable or available. Interact points
 * ObjectPlacerInteraction or DistanceBasedOPI at the prototype and asks InteractionModeSelector to
 * switch to it. Update computes a state every frame, and SetState shows the matching indicator
 * object and tweens the child light toward that state's colour.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using Unity.Jobs;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;

public class PlacementModeTrigger : MonoBehaviour, IInteractable, TooltipProvider {
    public PropPrototypeId whatToPlace;
    public ResearchId enablingResearch = ResearchId.Base;
    public string primaryVerb = "Build";

    /// <summary>
    /// When true, the resolved placement mode is fetched from DistanceBasedOPI
    /// instead of ObjectPlacerInteraction (e.g. for Warehouses and Houses).
    /// </summary>
    public bool useDistanceBased = false;

    public bool doToolTip = true;

    /// <summary>
    /// active if satisified, else deactivated.
    /// </summary>
    public GameObject availableObject;
    public GameObject lockedObject;
    public GameObject cantAffordGameObject;

    public Color availableColor = Color.lawnGreen;
    public Color lockedColor = Color.red;
    public Color cantAffordColor = Color.orange;
    /// <summary>
    /// 0 is locked, 1 is unlocked but unaffordable, and 2 is available. The value -1 comes only
    /// from OnEnable and hides all three indicator objects.
    /// </summary>
    public int lastState = 0;

    private Tween colorTween;

    private void OnEnable() {
        // -1 matches no state, so all indicators stay hidden until the first Update sets the real
        // state. The light keeps its current colour.
        SetState(-1, true); // update state
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage) {
        text = primaryVerb + $" ({PropPrototypes.instance[whatToPlace].name})";
        var world = PiperMain.p.game.world.data;

        // Enabled only when the research is unlocked; cost is not checked here.
        actionEnabled = world.researchData.getUnlocked(enablingResearch);
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode) {
        ObjectPlacerBase opb;
        if (useDistanceBased) {
            
            DistanceBasedOPI goToThis = GameObject.FindObjectOfType<DistanceBasedOPI>();
            if (goToThis == null) {
                Debug.LogError("PlacementModeTrigger: useDistanceBased is true but no DistanceBasedOPI found in scene. Add the component and register it in InteractionModeSelector.allModes.");
                return;
            }
            opb = goToThis;
        } else {
            opb = GameObject.FindObjectOfType<ObjectPlacerInteraction>();
        }
        // Both fields are set before the switch, so the mode starts with the chosen prototype.
        opb.cameFromSuperTool = true;
        opb.currentlyPlacing = whatToPlace;

        var selector = GameObject.FindObjectOfType<InteractionModeSelector>();
        // The switch happens only if the placer is in allModes; otherwise an error is logged and
        // nothing changes.
        bool isRegistered = selector.allModes.Contains(opb);
        if (!isRegistered) {
            Debug.LogError("PlacementModeTrigger: " + opb.GetType().Name + " is not in InteractionModeSelector.allModes. Add it to the list in the inspector.");
        } else {
            selector.SkipToMode(opb);
        }
    }

    public bool IsInteractable(InteractionMode interactionMode) {
        var world = PiperMain.p.game.world.data;

        return world.researchData.getUnlocked(enablingResearch);
    }

    public GameObject GetGameObject() {
        return gameObject;
    }

    
    void Update() {
        var world = PiperMain.p.game.world;
        var obtainium = InventoryItemPrototypeId.Obtainium;
        var cost = PropPrototypes.instance[whatToPlace].craftCost;

        // The cost is compared with the Obtainium count. With a cost of 50, holding 30 gives state
        // 1 and holding 50 gives state 2.
        int state = world.data.researchData.getUnlocked(enablingResearch)
            ? (world.data.inventory.getCount(obtainium) >= cost ? 2 : 1)
            : 0;
        SetState(state);
    }

    /// <summary>
    /// Visibility and the colour tween are applied on every call, not only when the state changes.
    /// </summary>
    private void SetState(int newState, bool force = false) {
        if (newState != lastState || force) {
            lastState = newState;
        }

        var availableActive = (lastState == 2);
        if (availableObject != null) {
            availableObject.SetActive(availableActive);
        }

        var cantAffordActive = (lastState == 1);
        if (cantAffordGameObject != null) {
            cantAffordGameObject.SetActive(cantAffordActive);
        }

        var lockedActive = (lastState == 0);
        if (lockedObject != null) {
            lockedObject.SetActive(lockedActive);
        }

        switch (lastState) {
            case 0: TweenColorTo(lockedColor); break;
            case 1: TweenColorTo(cantAffordColor); break;
            case 2: TweenColorTo(availableColor); break;
            default: break;
        }
    }

    private void TweenColorTo(Color color) {
        // Without a child light nothing is tweened. Any running tween is killed, so the new
        // one-second tween starts from the light's current colour.
        if (GetComponentInChildren<Light>() == null) return;

        if (colorTween != null) colorTween.Kill();
        Light light = GetComponentInChildren<Light>();
        colorTween = light.DOColor( color, 1.0f);
    }


    public List<VisualElement> createTooltips() {
        // Returns an empty list when doToolTip is off; otherwise it returns one element showing
        // the cost and the required research.
        if (!doToolTip) return new List<VisualElement>();

        var el = new TooltipElement();
        PropPrototypes.AddPropTooltipWithCostAndTech(el, whatToPlace, enablingResearch, PropPrototypes.instance[whatToPlace].craftCost);
        var tooltips = new List<VisualElement>();
        tooltips.Add(el);
        return tooltips;
    }

    public void updateTooltips() {

    }
}
