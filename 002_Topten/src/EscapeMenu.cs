/*
 * Builds an in-game pause menu with UI Toolkit and drives it from the game loop. Setup constructs
 * the whole element tree once and leaves it hidden, so it must run before doUpdate or SetMenuState
 * touch container. doUpdate is polled each frame: Escape toggles the menu, and while it is open
 * the method refreshes which buttons are shown and the mode label. The Load and Settings buttons
 * open side panels through OpenPanel and ClosePanel, which share the activePanel fields. Saving
 * reports back through a callback that flashes a timed notice.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using System;

public class EscapeMenu : MonoBehaviour
{
    private VisualElement uiRoot;
    public StyleSheet styleSheet;
    private bool menuOpen;
    private VisualElement container;
    private VisualElement contentRow;
    private VisualElement panelArea;

    // Secondary panels
    private LoadGamePanel loadGamePanel;
    private SettingsPanel settingsPanel;

    private Button loadBtn;
    private Button settingsBtn;

    // Panel slide state
    private MenuViewPanel activePanel;
    private Button activePanelBtn;
    /// <summary>
    /// Holds the button's label from before OpenPanel changed it to "Back", so ClosePanel can put
    /// it back.
    /// </summary>
    private string activePanelOriginalText;
    /// <summary>
    /// Set by ClosePanel so that a panel closed within the 16 ms show delay never receives the
    /// "visible" class afterwards.
    /// </summary>
    private bool pendingShowCancelled;

    // Game-saved notice
    private Label saveNotice;
    /// <summary>
    /// Counts save notices. Each scheduled hide acts only if no newer notice has started since it
    /// was scheduled.
    /// </summary>
    private int saveNoticeGeneration;

    /// <summary>
    /// Applied to the Save and Load buttons on each frame while the menu is open and no panel is
    /// open.
    /// </summary>
    public bool saveLoadEnabled = true;

    /// <summary>
    /// Only buttons go in this list, so OpenPanel and ClosePanel toggle these and leave the
    /// dividers and the wishlist element alone.
    /// </summary>
    private readonly List<Button> allButtons = new List<Button>();

    public void Setup()
    {
        // Requires a UIDocument on the same GameObject.
        uiRoot = GetComponent<UIDocument>().rootVisualElement;
        uiRoot.styleSheets.Add(styleSheet);

        container = new VisualElement();
        uiRoot.Add(container);
        container.AddToClassList("menu");
        container.AddToClassList("blackout");
        container.AddToClassList("escape-menu");

        var logo = new Label { text = "PIPERSPACE" };
        logo.AddToClassList("menu-logo");
        container.Add(logo);

        var logoDivider = new VisualElement();
        logoDivider.AddToClassList("menu-divider-tight");
        container.Add(logoDivider);

        contentRow = new VisualElement();
        contentRow.AddToClassList("escape-menu-content");
        container.Add(contentRow);

        // Left column — all buttons in one group
        var leftCol = new VisualElement();
        leftCol.AddToClassList("menu-button-group");
        contentRow.Add(leftCol);

        // View panel area sits to the right of the buttons
        panelArea = new VisualElement();
        panelArea.AddToClassList("escape-menu-panel-area");
        contentRow.Add(panelArea);

        // Create secondary panels (added but hidden)
        loadGamePanel = new LoadGamePanel();
        panelArea.Add(loadGamePanel);

        settingsPanel = new SettingsPanel();
        panelArea.Add(settingsPanel);

        var unstuckBtn = new Button { text = "Unstuck" };
        unstuckBtn.RegisterCallback<MouseUpEvent>(e =>
        {
            // The respawn point is looked up at click time, and the respawn goes into the input
            // action queue flagged as wasted instead of moving the player directly.
            Transform respawn = FindObjectOfType<RespawnTransform>().transform;
            PiperMain.p.game.inputActionManager.add(new RespawnData
            {
                respawnPosition = (Vec3f)respawn.position,
                respawnRotation = (Vec3f)respawn.rotation.eulerAngles,
                wasted = true
            });
        });
        leftCol.Add(unstuckBtn);
        allButtons.Add(unstuckBtn);

        var saveBtn = new Button { name = "save", text = "Save Game" };
        // ShowSavedNotice is handed over as the completion callback, so the notice appears only
        // when the deferred save calls it.
        saveBtn.RegisterCallback<MouseUpEvent>(e => PiperMain.p.game.SaveGameDeferred(ShowSavedNotice));
        leftCol.Add(saveBtn);
        allButtons.Add(saveBtn);

        loadBtn = new Button { name = "load", text = "Load Game" };
        loadBtn.RegisterCallback<MouseUpEvent>(e =>
        {
            // The same button opens the panel and, while it shows "Back", closes it again.
            if (activePanel == loadGamePanel)
                ClosePanel();
            else
                OpenPanel(loadGamePanel, loadBtn, () => loadGamePanel.RefreshList());
        });
        leftCol.Add(loadBtn);
        allButtons.Add(loadBtn);

        settingsBtn = new Button { text = "Settings" };
        settingsBtn.RegisterCallback<MouseUpEvent>(e =>
        {
            if (activePanel == settingsPanel)
                ClosePanel();
            else
                OpenPanel(settingsPanel, settingsBtn);
        });
        leftCol.Add(settingsBtn);
        allButtons.Add(settingsBtn);

        // The names "host", "stophosting", "save" and "load" are the keys doUpdate uses to find
        // these buttons with Q.
        var hostBtn = new Button { name = "host", text = "Begin Hosting" };
        hostBtn.RegisterCallback<MouseUpEvent>(e => PiperMain.p.game.StartHostingDeferred());
        leftCol.Add(hostBtn);
        allButtons.Add(hostBtn);

        var stopHostBtn = new Button { name = "stophosting", text = "End Hosting" };
        stopHostBtn.RegisterCallback<MouseUpEvent>(e => PiperMain.p.game.GoSingleplayerDeferred());
        leftCol.Add(stopHostBtn);
        allButtons.Add(stopHostBtn);

        var toMenuDivider = new VisualElement();
        toMenuDivider.AddToClassList("menu-divider");
        leftCol.Add(toMenuDivider);

        var toMenuBtn = new Button { text = "Quit to Menu" };
        toMenuBtn.RegisterCallback<MouseUpEvent>(e => PiperMain.p.goToMainMenu());
        leftCol.Add(toMenuBtn);
        allButtons.Add(toMenuBtn);

        var quitBtn = new Button();
        quitBtn.text = "Quit to Desktop";
        quitBtn.RegisterCallback<MouseUpEvent>(e => Application.Quit());
        leftCol.Add(quitBtn);
        allButtons.Add(quitBtn);

        var footer = new VisualElement();
        footer.AddToClassList("menu-footer");
        container.Add(footer);

        var footerLeft = new VisualElement();
        footerLeft.AddToClassList("menu-footer-left");
        footer.Add(footerLeft);
        footerLeft.Add(MakeSteamWishlistButton("https://store.steampowered.com/app/4057260/Piperspace/"));

        saveNotice = new Label("Game Saved");
        saveNotice.AddToClassList("escape-menu-save-notice");
        footer.Add(saveNotice);

        var footerRight = new VisualElement();
        footerRight.AddToClassList("menu-footer-right");
        footer.Add(footerRight);

        var statusGroup = new VisualElement();
        statusGroup.AddToClassList("menu-status");
        statusGroup.AddToClassList("escape-menu-status");
        var statusKey   = new Label { name = "status-key",   text = "Mode:" };
        // Left without text here. doUpdate fills it according to the current network mode.
        var statusValue = new Label { name = "status-value" };
        statusGroup.Add(statusKey);
        statusGroup.Add(statusValue);
        footerRight.Add(statusGroup);

        // Starts hidden, which matches menuOpen starting false.
        container.style.display = DisplayStyle.None;
    }

    // Opens a view panel. preShow runs after the prior panel is hidden but
    // before this one is shown — the place to (re)populate its contents.
    private void OpenPanel(MenuViewPanel panel, Button btn, Action preShow = null)
    {
        // Closing first restores the previous button's text and enables the buttons again before
        // this panel's state replaces it.
        if (activePanel != null) ClosePanel();

        // ClosePanel has just set this to true. It is cleared so this panel's own delayed show can
        // run.
        pendingShowCancelled = false;
        activePanel = panel;
        activePanelBtn = btn;
        activePanelOriginalText = btn.text;

        contentRow.AddToClassList("has-panel");
        panelArea.AddToClassList("open");
        btn.AddToClassList("menu-button--active");
        btn.text = "Back";

        // The active button stays enabled so it can act as Back, and everything else is locked
        // until ClosePanel.
        foreach (var b in allButtons)
            if (b != btn) b.SetEnabled(false);

        preShow?.Invoke();

        // Wait one frame for layout to commit so the dormant→closed-state transition animates correctly
        panel.pickingMode = PickingMode.Position;
        // 16 ms is about one frame at 60 fps. The flag check stops a panel that was closed in the
        // meantime from reappearing.
        panelArea.schedule.Execute(() =>
        {
            if (!pendingShowCancelled)
                panel.AddToClassList("visible");
        }).StartingIn(16);
    }

    private void ClosePanel()
    {
        // Does nothing when no panel is open, so Escape handling and SetMenuState(false) can call
        // it unconditionally.
        if (activePanel == null) return;

        pendingShowCancelled = true;

        contentRow.RemoveFromClassList("has-panel");
        panelArea.RemoveFromClassList("open");
        activePanel.Hide();

        activePanelBtn.RemoveFromClassList("menu-button--active");
        activePanelBtn.text = activePanelOriginalText;

        // This enables Save and Load regardless of saveLoadEnabled. While the menu is open,
        // doUpdate applies that flag again on the next frame.
        foreach (var b in allButtons)
            b.SetEnabled(true);

        activePanel = null;
        activePanelBtn = null;
    }

    private static VisualElement MakeSteamWishlistButton(string url)
    {
        var btn = new VisualElement();
        btn.AddToClassList("menu-steam-wishlist");
        btn.RegisterCallback<ClickEvent>(e => Application.OpenURL(url));

        var icon = new VisualElement();
        icon.AddToClassList("steam-icon");
        var tex = Resources.Load<Sprite>("Sprites/icon-steam");
        // If the sprite fails to load, the icon simply has no background and the label still
        // shows.
        if (tex != null)
            icon.style.backgroundImage = new StyleBackground(tex);
        btn.Add(icon);

        var label = new Label("Wishlist on Steam");
        label.AddToClassList("steam-label");
        btn.Add(label);

        return btn;
    }

    private void ShowSavedNotice()
    {
        // Example: saves finish at 0 s and 2 s, giving generations 1 and 2. At 3 s the first hide
        // sees 2 ≠ 1 and does nothing, so the notice stays until the second hide at 5 s.
        int generation = ++saveNoticeGeneration;
        saveNotice.AddToClassList("visible");
        saveNotice.schedule.Execute(() =>
        {
            if (saveNoticeGeneration == generation)   // don't hide on a success message from an earlier save
                saveNotice.RemoveFromClassList("visible");
        }).StartingIn(3000);
    }

    public void doUpdate()
    {
        if (InputFixed.GetKeyDown(KeyCode.Escape))
        {
            // Escape backs out of an open panel first and only toggles the whole menu when no
            // panel is open.
            if (activePanel != null)
                ClosePanel();
            else
                SetMenuState(!menuOpen);
        }

        // Everything below refreshes the visible menu, so it is skipped while the menu is closed.
        if (!menuOpen) return;

        bool single = PiperMain.p.game.IsSinglePlayer();
        bool hosting = PiperMain.p.game.IsHostingMP();
        bool clientInMP = PiperMain.p.game.IsClientInMP();

        // Begin Hosting appears only in single player, and End Hosting appears only while hosting.
        container.Q<Button>("host").style.display         = single  ? DisplayStyle.Flex : DisplayStyle.None;
        container.Q<Button>("stophosting").style.display  = hosting ? DisplayStyle.Flex : DisplayStyle.None;

        bool saveLoadAvailable = single || hosting;
        container.Q<Button>("load").style.display = saveLoadAvailable ? DisplayStyle.Flex : DisplayStyle.None;
        // If the mode changes to client while the load panel is open, the panel is closed because
        // loading is no longer offered.
        if (!saveLoadAvailable && activePanel == loadGamePanel) ClosePanel();

        // While a panel is open, OpenPanel has disabled Save and Load, or made Load the Back
        // toggle. Setting them here every frame would undo that.
        if (activePanel == null)
        {
            container.Q<Button>("save").SetEnabled(saveLoadEnabled);
            container.Q<Button>("load").SetEnabled(saveLoadEnabled);
        }

        // Status indicator
        var valueLabel = container.Q<Label>("status-value");
        // Each class is switched on or off by its own flag, so a stale mode class never lingers.
        valueLabel.EnableInClassList("status-single", single);
        valueLabel.EnableInClassList("status-hosting", hosting);
        valueLabel.EnableInClassList("status-client", clientInMP);
        // If more than one flag is true, the later assignment wins. If none is true, the label
        // keeps its previous text.
        if (single)   valueLabel.text = "Singleplayer";
        if (hosting)  valueLabel.text = "Hosting server";
        if (clientInMP) valueLabel.text = "Client joined";
    }

    public void SetMenuState(bool state)
    {
        menuOpen = state;
        // Hiding the menu also closes any panel, so reopening the menu starts from the plain
        // button list.
        if (!state)
            ClosePanel();
        container.style.display = menuOpen ? DisplayStyle.Flex : DisplayStyle.None;
        // The controller is looked up again on every call and receives the same open or closed
        // state.
        FindFirstObjectByType<FirstPersonController>().SetMenuState(state);
    }
}
