/*
 * Builds a UI Toolkit main menu under the UIDocument root and opens or closes it on request. Setup
 * must run first: it builds a column of buttons next to an area that holds four side panels, adds
 * a footer, and leaves the whole menu hidden. Plain buttons act at once (new game, continue, demo,
 * quit). Panel buttons open their panel, relabel themselves "Back" and disable every other menu
 * button until the panel closes. SetMenuState shows or hides the menu, shows Continue and Load
 * Game only when a .bin save exists, and passes the state on to the FirstPersonController, while
 * doUpdate lets Escape close an open panel.
 */
using DG.Tweening;
using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class MainMenu : MonoBehaviour
{
    private VisualElement uiRoot;
    public StyleSheet styleSheet;
    private bool menuOpen;

    /// <summary>
    /// Every button made by MakeButton and MakeMenuButton, in the order added. Gamepad navigation
    /// and FocusFirst walk this order, and OpenPanel and ClosePanel switch enabled state across it.
    /// Footer buttons are not in this list.
    /// </summary>
    private readonly List<Button> allButtons = new();
    // Which panel each active panel button owns
    private readonly Dictionary<Button, (string label, MenuViewPanel panel)> panelButtons = new();
    private VisualElement container;
    /// <summary>
    /// The panel button whose panel is open, or null when no panel is open. At most one panel is
    /// open at a time.
    /// </summary>
    private Button activeButton;
    private SettingsPanel settingsPanel;
    private JoinGamePanel joinGamePanel;
    private LoadGamePanel loadGamePanel;
    private CreditsPanel creditsPanel;
    private Button continueButton;
    private Button loadGameButton;

    public void Setup()
    {
        // Needs a UIDocument component on the same GameObject.
        uiRoot = GetComponent<UIDocument>().rootVisualElement;
        uiRoot.styleSheets.Add(styleSheet);

        container = new VisualElement();
        container.AddToClassList("menu");
        container.AddToClassList("main-menu");
        uiRoot.Add(container);

        // --- Main content row ---
        var mainContent = new VisualElement();
        mainContent.AddToClassList("menu-main-content");
        container.Add(mainContent);

        var buttonColumn = new VisualElement();
        buttonColumn.AddToClassList("menu-button-column");
        mainContent.Add(buttonColumn);

        var panelArea = new VisualElement();
        panelArea.AddToClassList("menu-panel-area");
        mainContent.Add(panelArea);

        settingsPanel = new SettingsPanel();
        joinGamePanel = new JoinGamePanel();
        loadGamePanel = new LoadGamePanel();
        creditsPanel = new CreditsPanel();
        panelArea.Add(settingsPanel);
        panelArea.Add(joinGamePanel);
        panelArea.Add(loadGamePanel);
        panelArea.Add(creditsPanel);

        var newGame = MakeButton("New Game", "newGame");
        newGame.RegisterCallback<ClickEvent>(_ => PiperMain.p.goToNewGame("LoadingScene"));
        buttonColumn.Add(newGame);

        continueButton = MakeButton("Continue", "continueGame");
        continueButton.RegisterCallback<ClickEvent>(_ => ContinueMostRecentSave());
        buttonColumn.Add(continueButton);

        loadGameButton = MakeMenuButton("Load Game", loadGamePanel);
        buttonColumn.Add(loadGameButton);

        buttonColumn.Add(MakeMenuButton("Join Game", joinGamePanel));
        buttonColumn.Add(MakeDivider());

        var demoScene = MakeButton("Demo Scene", "demoScene");
        // Unlike New Game, this passes an explicit empty argument array.
        demoScene.RegisterCallback<ClickEvent>(_ => PiperMain.p.goToNewGame("AnimationTestScene", new string[0]));
        buttonColumn.Add(demoScene);

        buttonColumn.Add(MakeDivider());
        buttonColumn.Add(MakeMenuButton("Settings", settingsPanel));
        buttonColumn.Add(MakeMenuButton("Credits", creditsPanel));
        buttonColumn.Add(MakeDivider());

        var quitButton = MakeButton("Quit", null);
        quitButton.RegisterCallback<ClickEvent>(_ => Application.Quit());
        buttonColumn.Add(quitButton);

        // Supports d-pad / gamepad navigation
        container.RegisterCallback<NavigationMoveEvent>(OnNavigationMove);

        // --- Footer ---
        var footer = new VisualElement();
        footer.AddToClassList("menu-footer");
        container.Add(footer);

        var footerLeft = new VisualElement();
        footerLeft.AddToClassList("menu-footer-left");
        footer.Add(footerLeft);

        var redditBtn = MakeSocialButton("icon-reddit", "https://reddit.com/r/example_community");
        redditBtn.AddToClassList("menu-social-icon-btn--reddit");
        footerLeft.Add(redditBtn);

        var discordBtn = MakeSocialButton("icon-discord", "https://discord.gg/EXAMPLE_INVITE");
        discordBtn.AddToClassList("menu-social-icon-btn--discord");
        footerLeft.Add(discordBtn);

        footerLeft.Add(MakeSteamWishlistButton("https://store.steampowered.com/app/STEAM_APP_ID/"));

        var footerRight = new VisualElement();
        footerRight.AddToClassList("menu-footer-right");
        footer.Add(footerRight);

        var versionLabel = new Label("v" + Application.version);
        versionLabel.AddToClassList("menu-version-label");
        footerRight.Add(versionLabel);

        // The menu stays hidden until SetMenuState(true) sets it to Flex.
        container.style.display = DisplayStyle.None;
    }

    private Button MakeButton(string text, string name)
    {
        var btn = new Button { text = text };
        // Quit passes null and keeps the default element name.
        if (name != null) btn.name = name;
        allButtons.Add(btn);
        return btn;
    }

    private Button MakeMenuButton(string text, MenuViewPanel panel)
    {
        var btn = new Button { text = text };
        // Keeps the original label so ClosePanel can restore it after OpenPanel has replaced it
        // with "Back".
        panelButtons[btn] = (text, panel);
        btn.RegisterCallback<ClickEvent>(_ =>
        {
            // The same button toggles its panel. While a panel is open, only its own button is
            // still enabled.
            if (activeButton == btn) ClosePanel();
            else OpenPanel(btn);
        });
        allButtons.Add(btn);
        return btn;
    }

    private static Button MakeSocialButton(string iconName, string url)
    {
        // Not added to allButtons, so it stays clickable while a panel is open and gamepad up/down
        // skips it.
        var btn = new Button(() => Application.OpenURL(url));
        btn.AddToClassList("menu-social-icon-btn");
        var sprite = Resources.Load<Sprite>("Sprites/" + iconName);
        // If the sprite is not found, the button just has no background image.
        if (sprite != null) btn.style.backgroundImage = new StyleBackground(sprite);
        return btn;
    }

    /// <summary>
    /// Built as a plain VisualElement with a ClickEvent callback, so it is outside allButtons and
    /// the panel enable/disable logic.
    /// </summary>
    private static VisualElement MakeSteamWishlistButton(string url)
    {
        var btn = new VisualElement();
        btn.AddToClassList("menu-steam-wishlist");
        btn.RegisterCallback<ClickEvent>(_ => Application.OpenURL(url));

        var icon = new VisualElement();
        icon.AddToClassList("steam-icon");
        var sprite = Resources.Load<Sprite>("Sprites/icon-steam");
        if (sprite != null) icon.style.backgroundImage = new StyleBackground(sprite);
        btn.Add(icon);

        var label = new Label("Wishlist on Steam");
        label.AddToClassList("steam-label");
        btn.Add(label);

        return btn;
    }

    private static VisualElement MakeDivider()
    {
        var divider = new VisualElement();
        divider.AddToClassList("menu-divider");
        return divider;
    }

    private void FocusFirst()
    {
        // Focuses the first button that is enabled and not hidden by its inline display style. If
        // no button qualifies, focus does not change.
        foreach (var btn in allButtons)
            if (btn.enabledSelf && btn.style.display != DisplayStyle.None)
            { btn.Focus(); return; }
    }

    private void OnNavigationMove(NavigationMoveEvent evt)
    {
        int direction = evt.direction switch
        {
            NavigationMoveEvent.Direction.Down => 1,
            NavigationMoveEvent.Direction.Up => -1,
            _ => 0
        };
        if (direction == 0) return;

        // Null when the container is not attached to a panel or nothing has focus. In that case
        // the starting index below is used.
        var focused = container.panel?.focusController?.focusedElement;
        // Stays -1 (Down) or 0 (Up) when focus is outside the button list, so Down lands on index 0
        // and Up on the last button.
        int currentIndex = direction > 0 ? -1 : 0;
        for (int i = 0; i < allButtons.Count; i++)
            if (allButtons[i] == focused) { currentIndex = i; break; }

        for (int offset = 1; offset <= allButtons.Count; offset++)
        {
            // C# % can return a negative number, so Count is added before the second modulo. With
            // 8 buttons, index 0 and Up: (0 - 1) % 8 = -1, then (-1 + 8) % 8 = 7, so focus wraps
            // to the last button.
            int next = ((currentIndex + offset * direction) % allButtons.Count + allButtons.Count) % allButtons.Count;
            // Skips disabled or hidden buttons. Each offset is tried once, and if no button
            // qualifies the event keeps propagating.
            if (allButtons[next].enabledSelf && allButtons[next].style.display != DisplayStyle.None)
            { allButtons[next].Focus(); evt.StopPropagation(); return; }
        }
    }

    private void OpenPanel(Button btn)
    {
        // Closes the previous panel first so its button gets its label and style back before this
        // one changes.
        if (activeButton != null) ClosePanel();

        activeButton = btn;
        btn.text = "Back";
        btn.AddToClassList("menu-button--active");

        var (_, panel) = panelButtons[btn];
        panel.Show();
        // Moves focus into the panel just shown.
        panel.FocusFirst();

        // Leaves only the Back button usable. ClosePanel re-enables all of them.
        foreach (var other in allButtons)
            if (other != btn) other.SetEnabled(false);
    }

    private void ClosePanel()
    {
        if (activeButton == null) return;

        var (label, panel) = panelButtons[activeButton];
        // Keeps a reference because activeButton is cleared before focus is given back.
        var closing = activeButton;
        activeButton.text = label;
        activeButton.RemoveFromClassList("menu-button--active");

        panel.Hide();

        foreach (var btn in allButtons) btn.SetEnabled(true);

        activeButton = null;
        // Returns focus to the button that opened the panel, so gamepad navigation continues from
        // there.
        closing.Focus();
    }

    public void doUpdate()
    {
        if (!menuOpen) return;
        // Escape only closes a panel while the menu is open. With no panel open it does nothing.
        if (activeButton != null && InputFixed.GetKeyDown(KeyCode.Escape))
        {
            ClosePanel();
        }
    }

    public void SetMenuState(bool state)
    {
        menuOpen = state;
        // Closing the menu also closes any open panel, so the menu reopens showing only the button
        // list.
        if (!state) ClosePanel();
        container.style.display = menuOpen ? DisplayStyle.Flex : DisplayStyle.None;
        if (menuOpen)
        {
            RefreshSaveButtonVisibility();
            // Runs FocusFirst 50 ms after the menu is displayed, not at once.
            container.schedule.Execute(FocusFirst).StartingIn(50);
        }
        FindFirstObjectByType<FirstPersonController>().SetMenuState(state);
    }

    private void RefreshSaveButtonVisibility()
    {
        var latestSave = GetMostRecentSave();
        bool hasSave = latestSave != null;
        continueButton.style.display = hasSave ? DisplayStyle.Flex : DisplayStyle.None;
        loadGameButton.style.display = hasSave ? DisplayStyle.Flex : DisplayStyle.None;
    }

    private static string GetMostRecentSave()
    {
        var folder = Constants.saveGameFolder;
        if (!System.IO.Directory.Exists(folder))
            return null;
        var files = new System.IO.DirectoryInfo(folder).GetFiles("*.bin");
        // Picks the newest .bin file by last write time and returns only its file name, not the
        // full path. An empty folder gives null.
        var latest = files.OrderByDescending(f => f.LastWriteTime).FirstOrDefault();
        return latest?.Name;
    }

    private static void ContinueMostRecentSave()
    {
        var save = GetMostRecentSave();
        // Does nothing if no save is found at click time.
        if (save != null)
            PiperMain.p.goToLoadGame(save, false, 0.5f, -1, false);
    }
}
