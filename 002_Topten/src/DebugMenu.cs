/*
 * Builds a debug panel of UI Toolkit buttons, toggles and fields that F1 shows and hides, with
 * cheats for inventory, techs, noclip and placement, and controls for loading replays and save
 * files. Setup creates every element and must run before doUpdate or SetMenuState, because the
 * containers are null until then. Inventory buttons do not act at once: they queue work in
 * callbacks, and doUpdate runs it at the start of its next call. While the panel is open, doUpdate
 * rebuilds the replay and cutscene lists from disk on every call. Those lists' slot buttons read
 * the speed, scene, recording and step fields only when clicked, so they use whatever the other
 * controls last set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.UIElements.Experimental;
using UnityEngine.Windows;

public class DebugMenu : MonoBehaviour
{
    /// <summary>
    /// Kept so the Clear Inv action can find the inventory list anywhere under the document root,
    /// not only inside this panel.
    /// </summary>
    private VisualElement uiRoot;
    public StyleSheet styleSheet;

    /// <summary>
    /// Calling this a second time would add another full panel to the root. The
    /// one-element-per-control blocks below keep each button's local variable scoped, so its
    /// callback can capture it safely.
    /// </summary>
    public void Setup()
    {
        VisualElement root = GetComponent<UIDocument>().rootVisualElement;
        uiRoot = root;
        uiRoot.styleSheets.Add(styleSheet);
        container = new VisualElement();
        uiRoot.Add(container);
        container.AddToClassList("menu");
        container.AddToClassList("debug");
        rightContainer = new VisualElement();
        leftContainer = new VisualElement();
        container.Add(leftContainer);
        container.Add(rightContainer);
        
        rightContainer.AddToClassList("column");
        leftContainer.AddToClassList("column");

        {
            Button giveItems = new Button() { name = "give_items" };
            giveItems.text = "Give Items";
            giveItems.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) =>
            {
                // The click handler only queues this action. doUpdate runs it at the start of its
                // next call, so the inventory is changed during the game's update step rather than
                // inside UI event dispatch.
                callbacks.Add(() =>
                {
                    foreach (InventoryItemPrototypeId itemId in Enum.GetValues(typeof(InventoryItemPrototypeId)))
                    {
                        // None and MAX_VALUE are sentinels, not real items, so they are
                        // skipped.
                        if (itemId == InventoryItemPrototypeId.None || itemId == InventoryItemPrototypeId.MAX_VALUE)
                        {
                            continue;
                        }
                        // Every real item gets a count of 9001 and is marked seen.
                        PiperMain.p.game.world.data.inventory.setCount(itemId, 9001);
                        PiperMain.p.game.world.data.inventory.setSeen(itemId, true);
                    }
                });
            });
            leftContainer.Add(giveItems);
        }

        {
            Button clearInventory = new Button() { name = "give_items" };
            clearInventory.text = "Clear Inv";
            clearInventory.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) =>
            {
                callbacks.Add(() =>
                {
                    foreach (InventoryItemPrototypeId itemId in Enum.GetValues(typeof(InventoryItemPrototypeId)))
                    {
                        if (itemId == InventoryItemPrototypeId.None || itemId == InventoryItemPrototypeId.MAX_VALUE)
                        {
                            continue;
                        }
                        PiperMain.p.game.world.data.inventory.setCount(itemId, 0);
                        PiperMain.p.game.world.data.inventory.setSeen(itemId, false);
                    }
                    // After every count is zeroed, the first InventoryListElement under the root
                    // is reset so it does not keep showing the old entries.
                    uiRoot.Q<InventoryListElement>().ResetElement();
                });
            });
            leftContainer.Add(clearInventory);
        }

        {
            Button noclipButton = new Button() { name = "noclip" };
            // Left blank here because doUpdate rewrites it as "Noclip: ON" or "Noclip: OFF" on
            // every open frame.
            noclipButton.text = "";
            noclipButton.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) =>
            {
                // Unlike the inventory buttons, this flips the flag directly inside the click
                // handler.
                FirstPersonController player = PiperMain.p.game.playerObject;
                player.noclip = !player.noclip;
            });
            leftContainer.Add(noclipButton);
        }

        {
            Button allTech = new Button() { name = "unlockTechs" };
            // The label shows the current flag, for example "Toggle All Techs False", and is
            // rewritten after each flip so it stays in step.
            allTech.text = $"Toggle All Techs {PiperMain.p.game.world.data.goalData.debugTechCheat}";
            allTech.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) =>
            {
                PiperMain.p.game.world.data.goalData.debugTechCheat =
                    !PiperMain.p.game.world.data.goalData.debugTechCheat;
                allTech.text = $"Toggle All Techs {PiperMain.p.game.world.data.goalData.debugTechCheat}";
            });
            leftContainer.Add(allTech);
        }

        {
            Button toggleUi = new Button() { name = "toggleUi" };
            // A GameHud must already exist when Setup runs, because its visible flag is read here
            // for the first label.
            toggleUi.text = $"Toggle ui: {FindObjectOfType<GameHud>().visible}";
            toggleUi.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) =>
            {
                FindObjectOfType<GameHud>().toggleHud();
                toggleUi.text = $"Toggle ui: {FindObjectOfType<GameHud>().visible}";
            });
            leftContainer.Add(toggleUi);
        }

        {
            Button finishSubstrate = new Button(){name = "finishSubstrateButton"};
            finishSubstrate.text = "Finish Substrate";
            finishSubstrate.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) =>
            {
                // This assigns rather than adds, so any earlier research progress is replaced by
                // exactly juicePerSubstrate.
                PiperMain.p.game.world.data.goalData.researchPointsProduced = Constants.juicePerSubstrate;
            });
            leftContainer.Add(finishSubstrate);
        }

        // Empty placeholder that SetUpReplayList finds by the name "replays" and refills.
        rightContainer.Add(new VisualElement() { name = "replays" });

        // The panel starts hidden, which matches menuOpen starting false.
        container.style.display = DisplayStyle.None;

        {
            TextField textField = new TextField() { name = "speed" };
            textField.value = replaySpeed.ToString();
            textField.RegisterCallback<ChangeEvent<string>>(evt =>
            {
                // An empty field falls back to normal speed. For example, clearing "2.5" makes
                // replays run at 1 while the box shows nothing.
                if (evt.newValue == null || evt.newValue == "")
                {
                    replaySpeed = 1;
                    return;
                }

                // Text that is not a number yet, for example while "-1" is half typed, keeps the
                // last speed.
                if (float.TryParse(evt.newValue, out float speed))
                    replaySpeed = speed;
            });

            rightContainer.Add(textField);
        }

        {
            Toggle recordToggle = new Toggle { name = "record-toggle" };
            recordToggle.text = "Start recording on load";
            recordToggle.value = false; // default to unchecked
            // Only loads started afterwards from the replay or cutscene slot buttons use this
            // flag.
            recordToggle.RegisterCallback<ChangeEvent<bool>>(evt => { startRecordingOnLoad = evt.newValue; });
            rightContainer.Add(recordToggle);
        }

        {
            DropdownField sceneNamesDropdown = new DropdownField { name = "sceneSelector" };

            // 1. Populate choices
            sceneNamesDropdown.choices = new() { };
            sceneNamesDropdown.choices.Add("LoadingScene");
            sceneNamesDropdown.choices.Add("AnimationTestScene");
            // 2. Detect changes
            sceneNamesDropdown.RegisterCallback<ChangeEvent<string>>(evt => { replaySceneName = evt.newValue; });

            rightContainer.Add(sceneNamesDropdown);
        }

        {
            // Placeholder that SetUpCutsceneList finds by name and refills.
            rightContainer.Add(new VisualElement() { name = "cutscenes" });

            TextField textField = new TextField() { name = "cutsceneStep" };
            textField.value = cutsceneStepSeconds.ToString();
            textField.RegisterCallback<ChangeEvent<string>>(evt =>
            {
                // An empty box falls back to 0.5 seconds. Text that does not parse keeps the last
                // good value.
                if (evt.newValue == null || evt.newValue == "")
                    cutsceneStepSeconds = 0.5f;
                else if (float.TryParse(evt.newValue, out float step))
                    cutsceneStepSeconds = step;
            });

            rightContainer.Add(textField);
        }


        {
            Button placeAether = new Button() { name = "placeAether" };
            placeAether.text = "Place Aether";
            placeAether.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) =>
            {
                ObjectPlacerInteraction mode = FindObjectOfType<ObjectPlacerInteraction>();
                // The placer is configured before SkipToMode so the mode is already set to place
                // the single source prop when it becomes active.
                mode.cameFromSuperTool = true;
                mode.currentlyPlacing = PropPrototypeId.SourceSingle;
                FindObjectOfType<InteractionModeSelector>().SkipToMode(mode);
            });
            leftContainer.Add(placeAether);
        }
        {
            Button debugHudBtn = new Button() { name = "debugHud" };
            {
                var dbg = FindObjectOfType<GameHud>().debugHudPanel;
                // The label reads OFF when the HUD has no debug panel.
                debugHudBtn.text = "Debug HUD: " + (dbg != null && dbg.visible ? "ON" : "OFF");
            }
            debugHudBtn.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) =>
            {
                var dbg = FindObjectOfType<GameHud>().debugHudPanel;
                // With no panel, the click does nothing and the label stays as it is.
                if (dbg == null) return;
                dbg.visible      = !dbg.visible;
                // The new visibility is written to settings and saved on every click, so it
                // carries over to later runs.
                PiperMain.p.settings.debugHudPanelOpen = dbg.visible;
                PiperMain.p.settings.save();
                debugHudBtn.text = "Debug HUD: " + (dbg.visible ? "ON" : "OFF");
            });
            leftContainer.Add(debugHudBtn);
        }
        {
            Button placeSpark = new Button() { name = "placeSpark" };
            placeSpark.text = "Place Spark";
            placeSpark.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) =>
            {
                ObjectPlacerInteraction mode = FindObjectOfType<ObjectPlacerInteraction>();
                mode.cameFromSuperTool = true;
                mode.currentlyPlacing = PropPrototypeId.SourceSpark;
                FindObjectOfType<InteractionModeSelector>().SkipToMode(mode);
            });
            leftContainer.Add(placeSpark);
        }

        {
            Toggle saveLoadToggle = new Toggle { name = "saveLoad" };
            saveLoadToggle.text = "Save/Load Enabled";
            saveLoadToggle.value = true;
            saveLoadToggle.RegisterCallback<ChangeEvent<bool>>(evt =>
            {
                FindFirstObjectByType<EscapeMenu>().saveLoadEnabled = evt.newValue;
            });
            // The flag is pushed once at Setup, so save and load start enabled whatever value
            // EscapeMenu had before. After that, the flag follows the toggle.
            FindFirstObjectByType<EscapeMenu>().saveLoadEnabled = saveLoadToggle.value;
            leftContainer.Add(saveLoadToggle);
        }

        {
            Toggle recordReplayToggle = new Toggle { name = "recordReplay" };
            recordReplayToggle.text = "Record Replay";
            // The toggle starts unchecked and is not read back from the game. Checking it starts
            // recording and unchecking it stops recording.
            recordReplayToggle.RegisterCallback<ChangeEvent<bool>>(evt =>
            {
                if (evt.newValue)
                    PiperMain.p.game.startRecordingReplay();
                else
                    PiperMain.p.game.stopRecordingReplay();
            });
            leftContainer.Add(recordReplayToggle);
        }

        {
            Toggle vsyncToggle = new Toggle { name = "vsync" };
            vsyncToggle.text = "VSync";
            // Starts from the saved setting. Each change saves the setting and applies display
            // settings at once.
            vsyncToggle.value = PiperMain.p.settings.vsyncEnabled;
            vsyncToggle.RegisterCallback<ChangeEvent<bool>>(evt =>
            {
                PiperMain.p.settings.vsyncEnabled = evt.newValue;
                PiperMain.p.settings.save();
                PiperMain.p.ApplyDisplaySettings();
            });
            leftContainer.Add(vsyncToggle);
        }
    }

    /// <summary>
    /// Work queued by UI handlers. doUpdate runs every queued action, then clears the list.
    /// </summary>
    private List<Action> callbacks = new List<Action>();

    /// <summary>
    /// Empties the "replays" section, then fills it from the replays folder: a heading, and one row
    /// per file with slot buttons 0 to 7. If the folder is missing, the section stays empty with no
    /// heading.
    /// </summary>
    private void SetUpReplayList()
    {
        VisualElement replaysSection = rightContainer.Q<VisualElement>("replays");
        replaysSection.Clear();
        DirectoryInfo directoryInfo = new DirectoryInfo(Constants.replaysFolder);
        if (!directoryInfo.Exists)
        {
            return;
        }

        FileInfo[] Files = directoryInfo.GetFiles();
        Label label = new Label() { name = "replayheading" };
        label.text = "Load Replay";
        label.AddToClassList("heading");
        replaysSection.Add(label);
        foreach (FileInfo file in Files)
        {
            VisualElement item = new VisualElement() { name = file.Name };
            item.AddToClassList("replay-item");
            replaysSection.Add(item);
            item.Add(new Label() { text = file.Name });
            for (int i = 0; i < 8; i++)
            {
                Button slotButt = new Button();
                slotButt.text = i.ToString();
                // i is copied into slot so each lambda captures its own number. If the lambdas
                // captured i itself, every button would see 8.
                int slot = i;
                slotButt.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) =>
                {
                    // tagsToRemove stays null except for AnimationTestScene, which gets an empty
                    // array. The value is passed on to goToReplay.
                    string[] tagsToRemove = null;
                    if (replaySceneName == "AnimationTestScene")
                        tagsToRemove = new string[] { };

                    // The file name is stored on PiperMain before goToReplay runs. The speed,
                    // scene and recording values are read at click time, not when the list is
                    // built.
                    PiperMain.p.replayToUse = file.Name;
                    PiperMain.p.goToReplay(replaySceneName, tagsToRemove, slot, replaySpeed, startRecordingOnLoad);
                });
                item.Add(slotButt);
            }
        }
    }

    /// <summary>
    /// Default replay speed. The speed field sets it, and empty text resets it to 1.
    /// </summary>
    private float replaySpeed = 1.0f;
    private string replaySceneName = "LoadingScene";
    private bool startRecordingOnLoad = false;

    /// <summary>
    /// Step time in seconds passed to goToLoadGame. It is 0.5 by default and whenever the cutscene
    /// field is empty.
    /// </summary>
    private float cutsceneStepSeconds = 0.5f;

    /// <summary>
    /// Works like SetUpReplayList but reads the save game folder. Each slot button loads that save
    /// through goToLoadGame with true, the current step time, the slot and the recording flag.
    /// </summary>
    private void SetUpCutsceneList()
    {
        VisualElement cutscenesSection = rightContainer.Q<VisualElement>("cutscenes");
        cutscenesSection.Clear();
        DirectoryInfo directoryInfo = new DirectoryInfo(Constants.saveGameFolder);
        if (!directoryInfo.Exists)
        {
            return;
        }

        FileInfo[] Files = directoryInfo.GetFiles();
        Label label = new Label() { name = "cutsceneheading" };
        label.text = "Cutscene From Save";
        label.AddToClassList("heading");
        cutscenesSection.Add(label);
        foreach (FileInfo file in Files)
        {
            VisualElement item = new VisualElement() { name = file.Name };
            item.AddToClassList("replay-item");
            cutscenesSection.Add(item);
            item.Add(new Label() { text = file.Name });
            for (int i = 0; i < 8; i++)
            {
                Button slotButt = new Button();
                slotButt.text = i.ToString();
                int slot = i;
                slotButt.RegisterCallback<MouseUpEvent>((MouseUpEvent evt) =>
                {
                    PiperMain.p.goToLoadGame(file.Name, true, cutsceneStepSeconds, slot, startRecordingOnLoad);
                });
                item.Add(slotButt);
            }
        }
    }

    /// <summary>
    /// Expected to run once per frame. Queued actions run first, then F1 may flip the panel, and
    /// only an open panel rebuilds its lists and noclip label.
    /// </summary>
    public void doUpdate()
    {
        foreach (Action callback in callbacks)
        {
            callback();
        }

        // Clearing after the loop makes each queued action run exactly once.
        callbacks.Clear();
        if (InputFixed.GetKeyDown(KeyCode.F1))
        {
            // SetMenuState also tells the first-person controller, so its menu state flips in step
            // with the panel.
            SetMenuState(!menuOpen);
        }

        if (!menuOpen) return;
        SetUpCutsceneList();
        SetUpReplayList();
        {
            Button noclipButt = container.Q<Button>("noclip");
            // Refreshed on every open frame, so the label also follows noclip changes made by
            // anything other than the button.
            noclipButt.text = $"Noclip: {(PiperMain.p.game.playerObject.noclip ? "ON" : "OFF")}";
        }
    }

    private VisualElement container;

    /// <summary>
    /// Shows the panel with Flex or hides it with None, then forwards the same state to the first
    /// FirstPersonController found.
    /// </summary>
    public void SetMenuState(bool state)
    {
        menuOpen = state;
        container.style.display = menuOpen ? DisplayStyle.Flex : DisplayStyle.None;
        FindFirstObjectByType<FirstPersonController>().SetMenuState(state);
    }

    private VisualElement rightContainer;
    private VisualElement leftContainer;

    private bool menuOpen;
}
