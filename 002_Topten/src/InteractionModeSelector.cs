/*
 * Keeps the list of interaction modes, builds the toolbar of mode icons, and each frame decides
 * which mode is active before running that mode's update. setupUi must run before the first
 * doUpdate, because switching modes selects icons on the toolbar it creates. currentModeIndex is
 * the shared state: -1 means no mode has been activated yet, and SkipToMode deactivates the old
 * mode before activating the new one. Number keys 1 to 0 pick the first ten modes, V toggles pipe
 * vision, and a mode that becomes locked falls back to mode 0.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using System.Linq;
using System;

public class InteractionModeSelector : MonoBehaviour
{
    public List<InteractionMode> allModes;
    public bool interactionActive = true;
    public UIDocument uiRoot;

    private VisualElements.ToolbarElement toolbar;

    public bool DEBUG_UNLOCK = false;

    private int currentModeIndex = -1;

    public void setupUi()
    {
        UnityEngine.Debug.Assert(uiRoot != null, "InteractionModeSelector on " + gameObject.name + " needs a uiRoot");

        Debug.Log("Setup UI");
        var bottomCenter = uiRoot.rootVisualElement.Q<VisualElement>("bottom-center");
        // Calling setupUi again replaces the old toolbar instead of adding a second one.
        if (toolbar != null)
            bottomCenter.Remove(toolbar);
        toolbar = new VisualElements.ToolbarElement()
        {
            name = "mode-toolbar"
        };

        int i = 0;
        foreach (var mode in allModes)
        {
            // The label counts every mode, hidden ones included, so it matches the key for that
            // index: index 0 shows "1" and answers to Alpha1. SetupMode also runs for hidden
            // modes, since it comes before the skip.
            i += 1;
            mode.SetupMode(uiRoot.rootVisualElement);
            if (!mode.visibleOnToolbar)
                continue;
            var iconElement = new VisualElement()
            {
                name = "icon-" + mode.uiID,

            };
            iconElement.AddToClassList("square-icon");
            iconElement.style.backgroundImage = new StyleBackground(mode.toolbarSprite);
            iconElement.Add(new Label { text = i.ToString() });
            toolbar.AddSelectableElementToArray(iconElement);
        }
        bottomCenter.Add(toolbar);
    }

    public void doUpdate()
    {
        World world = PiperMain.p.game.world;

        if (currentModeIndex == -1)
        {
            // first time in a game, and the ui needs to be setup to get to a valid state
            SkipToMode(0);
        }
        else
        {
            // With interaction switched off nothing below runs, not even the current mode's
            // update.
            if (!interactionActive)
                return;

            if (!DEBUG_UNLOCK)
            {
                if (!allModes[currentModeIndex].IsUnlocked())
                {
                    // kicks us out of "super mode" when you don't have it... for the tutorial
                    SkipToMode(0);
                    return;
                }

                for (int i = 0; i < allModes.Count; i++)
                {
                    var mode = allModes[i];
                    if (!mode.visibleOnToolbar)
                        continue;
                    var element = uiRoot.rootVisualElement.Q<VisualElement>("icon-" + mode.uiID);
                    // Locked modes keep their slot in allModes; only their icons are hidden, and
                    // only while DEBUG_UNLOCK is off.
                    element.style.display = mode.IsUnlocked() ? DisplayStyle.Flex : DisplayStyle.None;
                }
            }

            var allKeyCodes = new KeyCode[]
            {
            KeyCode.Alpha1,
            KeyCode.Alpha2,
            KeyCode.Alpha3,
            KeyCode.Alpha4,
            KeyCode.Alpha5,
            KeyCode.Alpha6,
            KeyCode.Alpha7,
            KeyCode.Alpha8,
            KeyCode.Alpha9,
            KeyCode.Alpha0
            };

            // Only the first ten modes have keys; e.g. with 12 modes, indices 10 and 11 are
            // reachable only through SkipToMode.
            for (int i = 0; i < Math.Min(allModes.Count, allKeyCodes.Length); i++)
            {
                KeyCode keyCode = allKeyCodes[i];
                if (InputFixed.GetKeyDown(keyCode) && allModes.Count >= i && currentModeIndex != i && allModes[i].IsUnlocked() && allModes[i].visibleOnToolbar)
                {
                    SkipToMode(i);
                    return;
                }
            }

            if (InputFixed.GetKeyDown(KeyCode.V))
            {
                // Switch to PipeVision on keydown
                for (int i = 0; i < allModes.Count; i++)
                {
                    if (allModes[i] is PipeVisionInteractionMode)
                    {
                        // Pressing V while already in pipe vision returns to mode 0.
                        if (currentModeIndex == i)
                            SkipToMode(0);
                        else
                            SkipToMode(i);
                        break;
                    }
                }
            }

            // The crosshair goes back to Default each frame before the mode runs, so a mode must
            // set its own style on every frame it wants one.
            PiperMain.p.game.hud.SetCrosshairStyle(CrosshairStyle.Default);
            if (allModes[currentModeIndex] != null)
                allModes[currentModeIndex].ModeUpdate();
        }
    }

    public void SkipToMode(int mode)
    {
        InteractionMode nextMode = allModes[mode];
        // The unlock check is skipped on the very first activation, so mode 0 comes up even if it
        // is locked.
        if (currentModeIndex != -1 && !nextMode.IsUnlocked())
            return;
        if (currentModeIndex != -1)
            allModes[currentModeIndex].DeactivateMode();
        nextMode.ActivateMode();
        if (nextMode.visibleOnToolbar) {
            toolbar.SelectByElementName("icon-" + nextMode.uiID);
        }
        currentModeIndex = mode % allModes.Count;
    }

    public void SkipToMode(InteractionMode mode)
    {
        for (int i = 0; i < allModes.Count; ++i)
        {
            // Matches by reference; a mode not in allModes leaves the current mode as it is.
            if (allModes[i] == mode)
            {
                SkipToMode(i);
                return;
            }
        }
    }

    public void ResetMode()
    {
        if (currentModeIndex == -1)
            return;
        InteractionMode currentMode = allModes[currentModeIndex];
        // Reactivating the same mode returns it to its activated state without changing
        // currentModeIndex.
        currentMode.DeactivateMode();
        currentMode.ActivateMode();
        if (currentMode.visibleOnToolbar) {
            toolbar.SelectByElementName("icon-" + currentMode.uiID);
        }
    }
}
