/*
 * Checks the main menu, its panels, the settings, the join screen, the credits and the in-game
 * escape menu. The first tests run a separate Player process from a fresh home folder with a
 * newline-separated script of device commands. They then assert on the UI trees it prints, its
 * scene lines, its exit code and the settings file it saves; run.shown(n) is the nth tree a "show"
 * command printed. The later tests build the panels in process instead. They share the static
 * PiperMain instance and point HOME at a fresh folder through useSettings; Dispose puts HOME back
 * after each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

public class MenuTests : IDisposable
{
    /// <summary>
    /// Read when each test instance is created, so Dispose can undo the HOME change that
    /// useSettings makes during that test.
    /// </summary>
    readonly string oldHome = Environment.GetEnvironmentVariable("HOME");

    public void Dispose() => Environment.SetEnvironmentVariable("HOME", oldHome);

    /// <summary>
    /// Takes the one line of a printed tree that ends with the focus marker and drops its
    /// indentation. Single throws on zero or several marked lines, so each use also checks that
    /// exactly one element has focus.
    /// </summary>
    static string focused(string tree) => tree.Split('\n').Single(l => l.EndsWith("[focused]")).Trim();

    /// <summary>
    /// Returns the nth line, counted from zero, that starts with "scene " in the run's output.
    /// Multiline lets ^ and $ match at every line, and an index past the last match throws.
    /// </summary>
    static string sceneLine(PlayerRun run, int n) => Regex.Matches(run.output, "^scene .*$", RegexOptions.Multiline)[n].Value;

    [Fact]
    public void theMainMenuNavigatesOpensLinksAndQuits()
    {
        // The script must print the menu tree with focus after one UpArrow, and again after two
        // DownArrows. Each of the three link clicks must print an OpenURL line, and clicking Quit
        // must end the Player before the last show runs.
        var run = PlayerProcess.run(PlayerProcess.newHome(),
            "wait 5\nkey UpArrow\nshow\nkey DownArrow\nkey DownArrow\nshow\n" +
            "click .menu-social-icon-btn--reddit\nclick .menu-social-icon-btn--discord\nclick Wishlist on Steam\n" +
            "click Quit\nshow\n");

        Assert.Equal("Button \"Quit\" [focused]", focused(run.shown(0)));
        Assert.Equal("Button \"Join Game\" [focused]", focused(run.shown(1)));
        Assert.Contains("Label .menu-version-label \"v" + Application.version + "\"", run.shown(0));
        Assert.Contains("OpenURL: https://reddit.com/r/example_community", run.output);
        Assert.Contains("OpenURL: https://discord.gg/EXAMPLE_INVITE", run.output);
        Assert.Contains("OpenURL: https://store.steampowered.com/app/STEAM_APP_ID/", run.output);
        // Split yields one more piece than there are separators. Two echoed shows give three
        // pieces, so the third show, sent after Quit, must never have run.
        Assert.Equal(2, run.output.Split("> show\n").Length - 1);
        Assert.Equal("", run.errors);
        Assert.Equal(0, run.exitCode);
    }

    [Fact]
    public void newGameStartsOnTheMainWorldChunksWithTheHud()
    {
        var run = PlayerProcess.run(PlayerProcess.newHome(), "click New Game\nwait 3\nshow\nquit\n");

        Assert.Contains("MainMenuRoom(Clone)", sceneLine(run, 0));
        Assert.StartsWith("scene LoadingScene: ", sceneLine(run, 1));
        // The three world chunks must appear together and in this order, and no menu room may be
        // left in the loaded scene.
        Assert.Contains("DecontamHab(Clone), SpawnArea(Clone), TutorialRooms(Clone)", sceneLine(run, 1));
        Assert.DoesNotContain("MainMenuRoom", sceneLine(run, 1));
        var tree = run.shown(0);
        Assert.Contains("ToolbarElement #mode-toolbar", tree);
        Assert.Contains("QuestLogElement", tree);
        Assert.DoesNotContain("New Game", tree);
        Assert.Equal("", run.errors);
    }

    [Fact]
    public void demoSceneStartsTheAnimationTestSceneWithoutChunks()
    {
        var run = PlayerProcess.run(PlayerProcess.newHome(), "click Demo Scene\nwait 3\nshow\nquit\n");

        // Demo Scene loads a scene that holds no cloned prefab at all, yet the HUD toolbar is
        // still built.
        var scene = sceneLine(run, 1);
        Assert.StartsWith("scene AnimationTestScene: ", scene);
        Assert.DoesNotContain("(Clone)", scene);
        Assert.Contains("ToolbarElement #mode-toolbar", run.shown(0));
        Assert.Equal("", run.errors);
    }

    [Fact]
    public void aPanelButtonOpensAndClosesItsPanel()
    {
        // Credits opens a panel and disables the other menu buttons, and Back closes it. Settings
        // is then opened and closed with Escape instead, so both ways of closing a panel are
        // covered.
        var run = PlayerProcess.run(PlayerProcess.newHome(),
            "click Credits\nshow\nclick Back\nshow\nclick Settings\nkey Escape\nwait 1\nshow\nquit\n");

        var open = run.shown(0);
        Assert.Contains("Button .menu-button--active \"Back\"", open);
        Assert.Contains("Button #newGame \"New Game\" [disabled]", open);
        Assert.Contains("Button \"Settings\" [disabled]", open);
        Assert.Contains("CreditsPanel .menu-view-panel .menu-view-panel--credits .visible", open);
        foreach (var closed in new[] { run.shown(1), run.shown(2) })
        {
            Assert.DoesNotContain("Back", closed);
            // Load stays disabled even with no panel open, so its line is removed before checking
            // that no other button is still disabled.
            Assert.DoesNotContain("[disabled]\n", closed.Replace("Button \"Load\" [disabled]\n", ""));
            Assert.DoesNotContain(".visible", closed);
        }
        // After Escape closes the Settings panel, focus goes back to the Settings button that
        // opened it.
        Assert.Contains("Button \"Settings\" [focused]", run.shown(2));
    }

    [Fact]
    public void settingsChangeApplySaveAndStayForTheNextStart()
    {
        var home = PlayerProcess.newHome();
        // Turning VSync off reveals Limit Framerate, and turning that on reveals Target Framerate.
        // The typed 0 must come out as 1. The field of view is set on the Controls tab, and a
        // second run with the same home then checks that everything was saved.
        var run = PlayerProcess.run(home,
            "click Settings\nclick Graphics\nshow\ntype VSync false\nshow\ntype Limit Framerate true\ntype Target Framerate 0\n" +
            "type Music Volume 0.25\nclick Controls\ntype Field of View 90\nshow\nquit\n");

        // The first tree is printed before VSync is turned off, and Limit Framerate is hidden in
        // it. The second tree shows Limit Framerate but still hides Target Framerate, because the
        // limit is not yet on.
        Assert.DoesNotContain("Limit Framerate", run.shown(0));
        Assert.Contains("Limit Framerate", run.shown(1));
        Assert.DoesNotContain("Target Framerate", run.shown(1));
        var changed = run.shown(2);
        // The printed tree puts a row's label and its field on adjacent lines with fixed
        // indentation, so both are matched as one string. The 0 that was typed shows as 1.
        Assert.Contains("Label .settings-row-label \"Target Framerate\"\n              IntegerField value=\"1\"", changed);
        Assert.Contains("Slider value=\"0.25\"", changed);
        Assert.Contains("Label .settings-row-value \"90°\"", changed);
        // The settings are written to Documents/PipeGame/settings.json under the home folder given
        // to the Player.
        var saved = File.ReadAllText(Path.Combine(home, "Documents", "PipeGame", "settings.json"));
        Assert.Contains("\"targetFramerate\": 1", saved);
        Assert.Contains("\"vsyncEnabled\": false", saved);

        // The second run reuses the same home, so every value it shows must have been read back
        // from the file the first run saved.
        var next = PlayerProcess.run(home, "show\nquit\n");
        var tree = next.shown(0);
        Assert.Contains("Label .settings-row-label \"Music Volume\"\n              Slider value=\"0.25\"", tree);
        Assert.Contains("Label .settings-row-label \"Limit Framerate\"\n              Toggle value=\"true\"", tree);
        Assert.Contains("Label .settings-row-label \"Target Framerate\"\n              IntegerField value=\"1\"", tree);
        Assert.Contains("Label .settings-row-label \"Field of View\"\n              Slider value=\"90\"", tree);
        Assert.Equal("", run.errors + next.errors);
    }

    [Fact]
    public void joinGameWithoutSteam()
    {
        var home = PlayerProcess.newHome();
        // "Direct Connect" followed by two spaces types a blank address, so Join must report a
        // missing address. Turning the Steam toggle off must write disableSteam and show the
        // restart notice. A real address is then typed and must start a connection.
        var run = PlayerProcess.run(home,
            "click Join Game\nshow\ntype Direct Connect  \nclick Join\ntype Enable Steam false\nshow\n" +
            "type Direct Connect 127.0.0.1\nclick Join\nwait 3\nquit\n");

        var open = run.shown(0);
        Assert.Contains("Label .join-steam-status .join-steam-status--unavailable \"Steam unavailable\"", open);
        // With nothing typed yet, the address field shows localhost.
        Assert.Contains("TextField value=\"localhost\"", open);
        Assert.Contains("Label .load-game-empty \"Steam not available.\"", open);
        var after = run.shown(1);
        Assert.Contains("Label .join-error-label \"Please enter an address.\"", after);
        Assert.Contains("Label .join-restart-notice .join-restart-notice--visible", after);
        Assert.Contains("Label .join-steam-status .join-steam-status--disabled \"Steam disabled\"", after);
        Assert.Contains("\"disableSteam\": true", File.ReadAllText(Path.Combine(home, "Documents", "PipeGame", "settings.json")));
        Assert.Contains("Connecting to 127.0.0.1", run.output);
    }

    [Fact]
    public void creditsShowTheirContentAndTheSearchHighlightsTheFirstMatch()
    {
        // The search field is the one labelled SEARCH. The run waits before typing into it and
        // printing the credits tree.
        var run = PlayerProcess.run(PlayerProcess.newHome(), "click Credits\nwait 10\ntype SEARCH developer\nshow\nquit\n");

        var tree = run.shown(0);
        foreach (var text in new[] { "\"DEVELOPMENT\"", "\"Alex Example\"", "\"Sam Sample\"", "\"ART\"", "\"Jordan Placeholder\"",
                                     "\"SPECIAL THANKS\"", "\"SPONSORS & SUPPORTERS\"", "\"Galactic Industries\"" })
            Assert.Contains(text, tree);
        Assert.DoesNotContain("\"DESIGN\"", tree);
        // Exactly one element may carry the highlight class, even when the search text matches
        // several entries.
        Assert.Single(Regex.Matches(tree, "credits-highlight"));
        // The highlighted element is the whole entry, holding both its title and its name labels.
        Assert.Contains("VisualElement .credits-entry .credits-highlight\n              Label .credits-entry-title \"Developer\"\n              Label .credits-entry-name \"Alex Example\"", tree);
    }

    [Fact]
    public void theEscapeMenuInAGame()
    {
        // Escape opens the escape menu over the game. Settings and Load Game are opened from it,
        // and Back then Escape close it again. Quit to Desktop must end the process before the
        // fifth show runs, which is why only four shows are counted.
        var run = PlayerProcess.run(PlayerProcess.newHome(),
            "click New Game\nwait 3\nkey Escape\nwait 1\nlook 45 0\nwait 2\nshow\nclick Settings\nwait 2\nshow\nkey Escape\nwait 1\nclick Load Game\nwait 2\nshow\n" +
            "click Back\nkey Escape\nwait 1\nlook 45 0\nwait 2\nshow\n" +
            "key Escape\nwait 1\nclick Quit to Desktop\nshow\n");

        // This tree is printed while the escape menu is open, after the view was turned.
        var open = run.shown(0);
        Assert.Contains("Label .compass-dir \"F\"", open);
        Assert.Contains("Label #status-value .status-single \"Singleplayer\"", open);
        Assert.DoesNotContain("End Hosting", open);
        Assert.Contains("SettingsPanel .menu-view-panel .menu-view-panel--settings .visible", run.shown(1));
        Assert.Contains("VisualElement .escape-menu-content .has-panel", run.shown(1));
        Assert.Contains("LoadGamePanel .menu-view-panel .menu-view-panel--load-game .visible", run.shown(2));
        Assert.Contains("Label .load-game-empty \"No save files found.\"", run.shown(2));
        var closed = run.shown(3);
        // Once the escape menu is closed, neither the menu nor the compass reading seen while it
        // was open remains in the tree.
        Assert.DoesNotContain("escape-menu", closed);
        Assert.DoesNotContain("Label .compass-dir \"F\"", closed);
        Assert.Equal(4, run.output.Split("> show\n").Length - 1);
        Assert.Equal(0, run.exitCode);
    }

    [Fact]
    public void quitToMenuAndANewGameAgainLeaveNothingBehind()
    {
        var run = PlayerProcess.run(PlayerProcess.newHome(),
            "click New Game\nwait 3\nkey Escape\nwait 1\nclick Quit to Menu\nwait 3\nshow\nclick New Game\nwait 3\nshow\nquit\n");

        Assert.Equal(sceneLine(run, 1).Replace("RespawnTransform, ", "").Replace("PiperMain, ", ""),
                     sceneLine(run, 3).Replace("RespawnTransform, ", "").Replace("PiperMain, ", ""));
        Assert.Equal(sceneLine(run, 0).Replace("RespawnTransform, ", "").Replace("PiperMain, ", ""),
                     sceneLine(run, 2).Replace("RespawnTransform, ", "").Replace("PiperMain, ", ""));
        Assert.Contains("Button #newGame \"New Game\"", run.shown(0));
        Assert.DoesNotContain("mode-toolbar", run.shown(0));
        // Exactly one toolbar and one quest log must be present, so nothing from the first game's
        // HUD was left behind.
        Assert.Single(Regex.Matches(run.shown(1), "mode-toolbar"));
        Assert.Single(Regex.Matches(run.shown(1), "QuestLogElement"));
        Assert.Equal("", run.errors);
    }

    // ---- the rules under the jobs, in process

    static Settings useSettings(Settings settings)
    {
        // Each call points HOME at a fresh folder, so the settings file the test saves does not
        // mix with another test's file.
        Environment.SetEnvironmentVariable("HOME", PlayerProcess.newHome());
        // PiperMain.p is static and shared by every in-process test, so it is created on a new
        // GameObject only the first time.
        if (PiperMain.p == null)
            PiperMain.p = new GameObject("PiperMain").AddComponent<PiperMain>();
        // a game left by another in-process test would take the change too
        PiperMain.p.game = null;
        // Installs the given object and returns it, so the test can watch the changes a panel
        // makes to it.
        return PiperMain.p.settings = settings;
    }

    /// <summary>
    /// Finds the first settings row whose first Label reads label. First throws if no row matches.
    /// </summary>
    static VisualElement row(VisualElement panel, string label) =>
        panel.Query<VisualElement>(className: "settings-row").Where(r => r.Q<Label>().text == label).First();

    static string savedSettings() => File.ReadAllText(Path.Combine(Constants.profileFolder, "settings.json"));

    [Theory]
    [InlineData(true, false, false, false)]
    [InlineData(false, false, true, false)]
    public void theFramerateRowsShowByVSyncAndLimit(bool vsync, bool limit, bool limitShown, bool targetShown)
    {
        // Each setting starts as the opposite of the value the test sets. A UI Toolkit field sends
        // its change callback only when the value actually differs, so this makes the panel react.
        useSettings(new Settings { vsyncEnabled = !vsync, limitFramerate = !limit });
        var panel = new SettingsPanel();
        row(panel, "VSync").Q<Toggle>().value = vsync;
        row(panel, "Limit Framerate").Q<Toggle>().value = limit;

        // First case: VSync on hides both rows and sets vSyncCount to 1. Second case: VSync off
        // with Limit off shows only the Limit row, sets vSyncCount to 0 and sets targetFrameRate
        // to -1.
        Assert.Equal(limitShown ? DisplayStyle.Flex : DisplayStyle.None, row(panel, "Limit Framerate").style.display.value);
        Assert.Equal(targetShown ? DisplayStyle.Flex : DisplayStyle.None, row(panel, "Target Framerate").style.display.value);
        Assert.Equal(vsync ? 1 : 0, QualitySettings.vSyncCount);
        Assert.Equal(targetShown ? 60 : -1, Application.targetFrameRate);
    }

    [Theory]
    [InlineData(-30, 1)]
    [InlineData(144, 144)]
    public void aTargetFramerateBelowOneBecomesOne(int typed, int kept)
    {
        var settings = useSettings(new Settings { vsyncEnabled = false, limitFramerate = true });
        // VSync is off and the limit is on, so the Target Framerate field is present and active.
        var field = row(new SettingsPanel(), "Target Framerate").Q<IntegerField>();

        field.value = typed;

        // A typed -30 is raised to 1 in the field, in the settings object, on the engine and in
        // the saved file. A typed 144 is kept as it is everywhere.
        Assert.Equal(kept, field.value);
        Assert.Equal(kept, settings.targetFramerate);
        Assert.Equal(kept, Application.targetFrameRate);
        Assert.Contains("\"targetFramerate\": " + kept, savedSettings());
    }

    [Fact]
    public void resetPutsTheDefaultBackAndResetToDefaultsDoesItForTheWholeTab()
    {
        // Three of the values sit on the tab reset below, and masterVolume sits elsewhere, so the
        // reset's reach can be checked.
        var settings = useSettings(new Settings { moveSpeed = 20, mouseSensitivity = 4, fieldOfView = 100, masterVolume = 0.5f });
        var panel = new SettingsPanel();

        // The row's own button resets only that setting: moveSpeed stays at 20, and the value
        // label shows the default with one decimal place.
        UIDevice.Click(row(panel, "Mouse Sensitivity").Q<Button>());
        Assert.Equal(new Settings().mouseSensitivity, settings.mouseSensitivity);
        Assert.Equal(20, settings.moveSpeed);
        Assert.Equal("2.0", row(panel, "Mouse Sensitivity").Q<Label>(className: "settings-row-value").text);

        // AtIndex(2) picks the third Reset to Defaults button. The assertions show that it
        // restores move speed and field of view but leaves master volume at 0.5.
        UIDevice.Click(panel.Query<Button>().Where(b => b.text == "Reset to Defaults").AtIndex(2));
        Assert.Equal(new Settings().moveSpeed, settings.moveSpeed);
        Assert.Equal(new Settings().fieldOfView, settings.fieldOfView);
        Assert.Equal(0.5f, settings.masterVolume);
        Assert.Contains("\"fieldOfView\": " + new Settings().fieldOfView, savedSettings());
    }

    [Fact]
    public void theCreditsSearchHighlightsOnlyTheFirstMatchAndShowClearsIt()
    {
        var credits = new CreditsPanel();
        var search = credits.Q<TextField>();
        // For each highlighted element, takes the text of its entry-name label, else of its first
        // label, else of the element itself as a Label. The texts are joined with "|", so a second
        // highlight would show up in the result.
        string highlighted() => string.Join("|", credits.Query<VisualElement>(className: "credits-highlight").ToList().Select(e => e.Q<Label>(className: "credits-entry-name")?.text ?? e.Q<Label>()?.text ?? ((Label)e).text));

        search.value = "GALACTIC";
        // The match ignores case: "GALACTIC" finds the sponsor's name.
        Assert.Equal("Galactic Industries", highlighted());
        search.value = "nobody";
        Assert.Equal("", highlighted());
        // A word found only inside a paragraph highlights that paragraph's label.
        search.value = "frankfurt";
        Assert.StartsWith("We would like", highlighted());
        // A search of only spaces highlights nothing.
        search.value = "  ";
        Assert.Equal("", highlighted());

        search.value = "jordan";
        // Show empties the search field and removes any highlight left from the last visit.
        credits.Show();
        Assert.Equal("", search.value);
        Assert.Equal("", highlighted());
    }

    [Fact]
    public void creditsScrollByThemselvesAfterShowUntilTheWheelOrTheScrollerIsUsed()
    {
        var credits = new CreditsPanel();
        var view = credits.Q<ScrollView>();
        // no layout here: the content is made taller than the view by hand
        view.verticalScroller.highValue = 1000;
        // Runs n engine frames, and with them any scheduled work of the panel.
        void frames(int n) { for (int i = 0; i < n; i++) EngineHost.RunFrame(); }

        credits.Show();
        frames(5);
        // Nothing moves during the first 5 frames. After 60 more frames the offset is between 30
        // and 45, so scrolling starts after a delay and then moves slowly.
        Assert.Equal(0, view.scrollOffset.y);
        frames(60);
        float scrolled = view.scrollOffset.y;
        Assert.InRange(scrolled, 30, 45);

        // A wheel event on the content stops the automatic scroll, and the offset stays where it
        // was for the next 30 frames.
        using (var wheel = WheelEvent.GetPooled()) view.contentContainer.SendEvent(wheel);
        frames(30);
        Assert.Equal(scrolled, view.scrollOffset.y);

        // Show starts the automatic scroll again after it had been stopped.
        credits.Show();
        frames(40);
        Assert.True(view.scrollOffset.y > 0);
        // A press on the scroller also stops the automatic scroll.
        using (var press = PointerDownEvent.GetPooled()) view.verticalScroller.SendEvent(press);
        scrolled = view.scrollOffset.y;
        frames(30);
        Assert.Equal(scrolled, view.scrollOffset.y);

        credits.Show();
        frames(40);
        // A value set directly on the scroller is kept: the automatic scroll does not move away
        // from 500.
        view.verticalScroller.value = 500;
        frames(30);
        Assert.Equal(500, view.scrollOffset.y);

        credits.Show();
        frames(40);
        // Hide stops the automatic scroll as well.
        credits.Hide();
        scrolled = view.scrollOffset.y;
        frames(30);
        Assert.Equal(scrolled, view.scrollOffset.y);
    }
}
