/*
 * Builds a tabbed settings panel with Audio, Graphics and Controls pages. Each page reads its
 * starting values from the live settings and its defaults from a freshly constructed Settings.
 * Every control writes back to the live settings, applies the change to the system that uses it,
 * and saves at once. Reset buttons assign the default to the control, which fires the same change
 * callback as user input, so resets are applied and saved the same way. A bar on each page runs
 * all of that page's resets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class SettingsPanel : MenuViewPanel
{
    public SettingsPanel()
    {
        AddToClassList("menu-view-panel--settings");

        var title = new Label("Settings");
        // Reuses the load panel's title class so both titles share one style.
        title.AddToClassList("load-game-title");
        Add(title);

        var tabBar = new VisualElement();
        tabBar.AddToClassList("settings-tab-bar");
        Add(tabBar);

        var audioContent    = MakeContent();
        var displayContent  = MakeContent();
        var controlsContent = MakeContent();
        Add(audioContent);
        Add(displayContent);
        Add(controlsContent);

        var audioTab    = MakeTab("Audio");
        var displayTab  = MakeTab("Graphics");
        var controlsTab = MakeTab("Controls");
        tabBar.Add(audioTab);
        tabBar.Add(displayTab);
        tabBar.Add(controlsTab);

        var tabs     = new[] { audioTab, displayTab, controlsTab };
        var contents = new[] { audioContent, displayContent, controlsContent };

        // Marks one tab as selected and its matching content as active by index, so the two arrays
        // must stay in the same order.
        void Select(int index)
        {
            for (int i = 0; i < tabs.Length; i++)
            {
                tabs[i].EnableInClassList("selected", i == index);
                contents[i].EnableInClassList("active", i == index);
            }
        }

        audioTab.RegisterCallback<ClickEvent>(_    => Select(0));
        displayTab.RegisterCallback<ClickEvent>(_  => Select(1));
        controlsTab.RegisterCallback<ClickEvent>(_ => Select(2));

        BuildAudio(audioContent);
        BuildGraphics(displayContent);
        BuildControls(controlsContent);

        // Starts on the Audio page; until Select runs, no tab or content carries its class.
        Select(0);
    }

    private static Button MakeTab(string text)
    {
        var tab = new Button { text = text };
        tab.AddToClassList("settings-tab");
        return tab;
    }

    private static VisualElement MakeContent()
    {
        var v = new VisualElement();
        v.AddToClassList("settings-content");
        return v;
    }

    // ------------------------------------------------------------------ Audio

    private static void BuildAudio(VisualElement content)
    {
        var live     = PiperMain.p.settings;
        // This new Settings supplies the defaults that Reset buttons restore.
        var defaults = new Settings();
        var resets   = new List<Action>();

        // AudioListener.volume scales all audio globally, so master volume takes effect
        // immediately.
        resets.Add(AddSliderRow(content, "Master Volume", 0f, 1f,
            live.masterVolume, defaults.masterVolume,
            v => Mathf.RoundToInt(v * 100f) + "%",
            v => { PiperMain.p.settings.masterVolume = v; AudioListener.volume = v; PiperMain.p.settings.save(); }));

        // The game or music manager may not exist yet; the value is still saved, and MusicManager
        // reads it from settings when it is constructed.
        resets.Add(AddSliderRow(content, "Music Volume", 0f, 1f,
            live.musicVolume, defaults.musicVolume,
            v => Mathf.RoundToInt(v * 100f) + "%",
            v => { PiperMain.p.settings.musicVolume = v; PiperMain.p.game?.musicManager?.SetMusicVolume(v); PiperMain.p.settings.save(); }));

        AddResetBar(content, resets);
    }

    // --------------------------------------------------------------- Graphics

    private static void BuildGraphics(VisualElement content)
    {
        var live     = PiperMain.p.settings;
        var defaults = new Settings();
        var resets   = new List<Action>();

        // Controls are created here rather than in the row helpers because the visibility logic
        // and the reset list need direct references to them.
        var vsyncToggle  = new Toggle { value = live.vsyncEnabled };
        var limitFpsToggle = new Toggle { value = live.limitFramerate };
        var targetFpsField = new IntegerField { value = live.targetFramerate };

        var vsyncRow    = MakeToggleRow("VSync", vsyncToggle, defaults.vsyncEnabled);
        var limitFpsRow = MakeToggleRow("Limit Framerate", limitFpsToggle, defaults.limitFramerate);
        var targetFpsRow = MakeIntRow("Target Framerate", targetFpsField, defaults.targetFramerate);

        content.Add(vsyncRow);
        content.Add(limitFpsRow);
        content.Add(targetFpsRow);

        // Assigning a value fires the matching callback below, which applies and saves the
        // default.
        resets.Add(() => vsyncToggle.value = defaults.vsyncEnabled);
        resets.Add(() => limitFpsToggle.value = defaults.limitFramerate);
        resets.Add(() => targetFpsField.value = defaults.targetFramerate);

        // Framerate limiting applies only without VSync: with VSync on both rows hide; with VSync
        // off and limiting off only the Limit row shows; with VSync off and limiting on the target
        // row appears as well.
        void UpdateFpsRowsVisibility()
        {
            limitFpsRow.style.display  = vsyncToggle.value ? DisplayStyle.None : DisplayStyle.Flex;
            targetFpsRow.style.display = (!vsyncToggle.value && limitFpsToggle.value) ? DisplayStyle.Flex : DisplayStyle.None;
        }

        vsyncToggle.RegisterValueChangedCallback(evt =>
        {
            PiperMain.p.settings.vsyncEnabled = evt.newValue;
            PiperMain.p.ApplyDisplaySettings();
            PiperMain.p.settings.save();
            UpdateFpsRowsVisibility();
        });

        limitFpsToggle.RegisterValueChangedCallback(evt =>
        {
            PiperMain.p.settings.limitFramerate = evt.newValue;
            PiperMain.p.ApplyDisplaySettings();
            PiperMain.p.settings.save();
            UpdateFpsRowsVisibility();
        });

        targetFpsField.RegisterValueChangedCallback(evt =>
        {
            // Entries below 1 become 1, so 0 or -30 gives 1; SetValueWithoutNotify shows the
            // corrected number without firing this callback again.
            int clamped = Mathf.Max(1, evt.newValue);
            if (clamped != evt.newValue)
                targetFpsField.SetValueWithoutNotify(clamped);
            PiperMain.p.settings.targetFramerate = clamped;
            PiperMain.p.ApplyDisplaySettings();
            PiperMain.p.settings.save();
        });

        // Sets the initial row visibility from the loaded values, since the callbacks run only on
        // later changes.
        UpdateFpsRowsVisibility();

        // Range 0.15 to 0.65 is shown as a percentage, so 0.4 reads as 40%.
        resets.Add(AddSliderRow(content, "Ambient Light", 0.15f, 0.65f,
            live.ambientBrightness, defaults.ambientBrightness,
            v => Mathf.RoundToInt(v * 100f) + "%",
            v => { PiperMain.p.settings.ambientBrightness = v; PiperMain.p.ApplyDisplaySettings(); PiperMain.p.settings.save(); }));

        AddResetBar(content, resets);
    }

    // ---------------------------------------------------------------- Controls

    private static void BuildControls(VisualElement content)
    {
        var live     = PiperMain.p.settings;
        var defaults = new Settings();
        var resets   = new List<Action>();

        // With no game or player object, the null-conditional calls skip applying the change, but
        // the setting is still stored and saved.
        resets.Add(AddSliderRow(content, "Move Speed", 5f, 25f,
            live.moveSpeed, defaults.moveSpeed,
            v => Mathf.RoundToInt(v).ToString(),
            v => { PiperMain.p.settings.moveSpeed = v; PiperMain.p.game?.playerObject?.ApplySettings(PiperMain.p.settings); PiperMain.p.settings.save(); }));

        // Shown with one decimal, so 3.14 reads as 3.1.
        resets.Add(AddSliderRow(content, "Mouse Sensitivity", 0.5f, 5f,
            live.mouseSensitivity, defaults.mouseSensitivity,
            v => v.ToString("F1"),
            v => { PiperMain.p.settings.mouseSensitivity = v; PiperMain.p.game?.playerObject?.ApplySettings(PiperMain.p.settings); PiperMain.p.settings.save(); }));

        resets.Add(AddSliderRow(content, "Field of View", 60f, 110f,
            live.fieldOfView, defaults.fieldOfView,
            v => Mathf.RoundToInt(v) + "°",
            v => { PiperMain.p.settings.fieldOfView = v; PiperMain.p.game?.playerObject?.ApplySettings(PiperMain.p.settings); PiperMain.p.settings.save(); }));

        AddResetBar(content, resets);
    }

    // ---------------------------------------------------------------- Helpers

    // Returns an Action that resets the slider to the supplied default value.
    private static Action AddSliderRow(
        VisualElement content, string labelText,
        float min, float max, float value, float defaultValue,
        Func<float, string> format, Action<float> onChange)
    {
        var row = new VisualElement();
        row.AddToClassList("settings-row");

        var label = new Label(labelText);
        label.AddToClassList("settings-row-label");
        row.Add(label);

        // The initial value is set before the callback is registered, so building the row neither
        // calls onChange nor saves.
        var slider = new Slider { lowValue = min, highValue = max, value = value };
        row.Add(slider);

        var valueLbl = new Label(format(value));
        valueLbl.AddToClassList("settings-row-value");
        row.Add(valueLbl);

        slider.RegisterValueChangedCallback(evt =>
        {
            // The label and the setting both follow every slider change, including those made by
            // the Reset buttons.
            valueLbl.text = format(evt.newValue);
            onChange(evt.newValue);
        });

        // This button and the returned action do the same thing; if the slider already holds the
        // default, no change event fires and nothing is saved.
        var resetBtn = new Button(() => slider.value = defaultValue) { text = "Reset" };
        resetBtn.AddToClassList("settings-reset-btn");
        row.Add(resetBtn);

        content.Add(row);

        return () => slider.value = defaultValue;
    }

    private static void AddResetBar(VisualElement content, List<Action> resets)
    {
        var bar = new VisualElement();
        bar.AddToClassList("settings-action-bar");

        // Runs each page reset in order; each fires its control's callback, so every changed value
        // is applied and saved individually.
        var resetAll = new Button(() => { foreach (var r in resets) r(); }) { text = "Reset to Defaults" };
        resetAll.AddToClassList("settings-reset-all-btn");
        bar.Add(resetAll);

        content.Add(bar);
    }

    /// <summary>
    /// Unlike AddSliderRow, this only builds the row; the caller adds it to the page, keeps it for
    /// visibility changes, and registers its own reset action.
    /// </summary>
    private static VisualElement MakeToggleRow(string labelText, Toggle toggle, bool defaultValue)
    {
        var row = new VisualElement();
        row.AddToClassList("settings-row");

        var label = new Label(labelText);
        label.AddToClassList("settings-row-label");
        row.Add(label);

        row.Add(toggle);

        var spacer = new VisualElement();
        // The spacer takes up spare width so the reset button sits at the end of the row.
        spacer.style.flexGrow = 1f;
        row.Add(spacer);

        var resetBtn = new Button(() => toggle.value = defaultValue) { text = "Reset" };
        resetBtn.AddToClassList("settings-reset-btn");
        row.Add(resetBtn);

        return row;
    }

    private static VisualElement MakeIntRow(string labelText, IntegerField field, int defaultValue)
    {
        var row = new VisualElement();
        row.AddToClassList("settings-row");

        var label = new Label(labelText);
        label.AddToClassList("settings-row-label");
        row.Add(label);

        row.Add(field);

        // Assigning the field fires the caller's callback, which clamps, applies and saves the
        // default.
        var resetBtn = new Button(() => field.value = defaultValue) { text = "Reset" };
        resetBtn.AddToClassList("settings-reset-btn");
        row.Add(resetBtn);

        return row;
    }
}
