/*
 * Lets a ScreenController on the same object be driven by the finger mode. A left click arrives
 * through Interact, while right click and scroll are polled in this component's own Update. That
 * polling happens only while HighlightOn has set the highlighted flag and HighlightOff has not yet
 * cleared it. On highlight, it writes the screen's verbs into the HUD prompts.
 */
using UnityEngine;

public class InteractableSCPassthrough : MonoBehaviour, IInteractable, IGetHighlighted
{
    protected ScreenController target;
    GameHud gameHud;
    FingerInteraction fingerInteraction;
    bool highlighted;

    void Awake()
    {
        target = GetComponent<ScreenController>();
        Debug.Assert(target != null, $"InteractableSCPassthrough on {gameObject} requires target", gameObject);
        // The HUD and the finger mode are looked up once at Awake, so objects created later are
        // not picked up.
        gameHud = FindObjectOfType<GameHud>();
        fingerInteraction = FindObjectOfType<FingerInteraction>();
    }

    // Update is called once per frame
    void Update()
    {
        // Right click and scroll are handled here because FingerInteraction only reacts to the
        // left button.
        if (highlighted && target != null)
        {
            if (target.RightClickEnabled && Input.GetKeyDown(KeyCode.Mouse1))
            {
                target.BasicInteraction(fingerInteraction, SCInputButton.Right);
            }
            if (target.ScrollEnabled && Input.mouseScrollDelta.y != 0)
            {
                target.BasicInteraction(fingerInteraction, SCInputButton.Scroll);
            }
        }
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        // With no ScreenController, the verb is empty and the action is disabled.
        text = target != null ? target.LeftClickVerb : "";
        actionEnabled = target != null && target.LeftClickEnabled;
        errorMessage = "";
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public void HighlightOn()
    {
        highlighted = true;
        if (gameHud == null || target == null)
            return;
        gameHud.ChangeLeftClickPrompt(target.LeftClickVerb, target.LeftClickEnabled, "", false);
        // A disabled right-click or scroll action gets an empty label rather than a greyed one.
        gameHud.ChangeRightClickPrompt(target.RightClickEnabled ? target.RightClickVerb : "", true, "", false);
        gameHud.ChangeScrollWheelPrompt(target.ScrollEnabled ? target.ScrollVerb : "", true, "");
    }

    public void HighlightOff()
    {
        highlighted = false;
        // Only the scroll prompt is cleared here; the modes clear the click prompts themselves
        // when nothing is highlighted.
        gameHud?.ChangeScrollWheelPrompt("", true, "");
    }

    public void Interact(InteractionMode interactionMode)
    {
        target?.BasicInteraction(interactionMode, SCInputButton.Left);
    }

    public bool IsHighlightable(InteractionMode interactionMode)
    {
        return interactionMode is FingerInteraction;
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        // The object counts as interactable if any one of its three inputs is enabled, not only
        // the left click.
        return target != null && (target.LeftClickEnabled || target.RightClickEnabled || target.ScrollEnabled);
    }
}
