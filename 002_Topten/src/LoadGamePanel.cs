/*
 * Builds a load-game menu panel that lists save files from the save folder, lets the player pick
 * one, and hands the chosen file name to the game's load routine. Show rescans the folder on every
 * call and RefreshList rebuilds the rows while clearing any selection. AddItem creates one
 * selectable row per file, SelectItem records the choice and enables the Load button, and OnLoad
 * acts on that choice.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class LoadGamePanel : MenuViewPanel
{
    private VisualElement list;
    private Button loadButton;
    /// <summary>
    /// File name, with extension, of the chosen save, or null when nothing is selected; the Load
    /// button is enabled only while it is set.
    /// </summary>
    private string selectedFile;

    public LoadGamePanel()
    {
        AddToClassList("menu-view-panel--load-game");

        var title = new Label("Load Game");
        title.AddToClassList("load-game-title");
        Add(title);

        var scrollView = new ScrollView(ScrollViewMode.Vertical);
        scrollView.AddToClassList("load-game-list");
        Add(scrollView);
        // Rows are added to this container, and SelectItem walks its children to clear the
        // previous highlight.
        list = scrollView.contentContainer;

        var actionBar = new VisualElement();
        actionBar.AddToClassList("load-game-action-bar");
        Add(actionBar);

        loadButton = new Button(OnLoad) { text = "Load" };
        actionBar.Add(loadButton);
        loadButton.SetEnabled(false);
    }

    public override void Show()
    {
        base.Show();
        // Rescanning on each show picks up saves written since the panel was last opened.
        RefreshList();
    }

    public void RefreshList()
    {
        list.Clear();
        // The old rows are gone, so any previous selection is dropped and Load stays disabled
        // until the player picks again.
        selectedFile = null;
        loadButton.SetEnabled(false);

        string folder = Constants.saveGameFolder;
        FileInfo[] files = System.Array.Empty<FileInfo>();
        // A missing folder is handled like an empty one and shows the "No save files found."
        // label.
        if (Directory.Exists(folder))
        {
            // Only .bin files are listed, newest write time first, so the most recent save sits at
            // the top.
            files = new DirectoryInfo(folder)
                .GetFiles("*.bin")
                .OrderByDescending(f => f.LastWriteTime)
                .ToArray();
        }

        if (files.Length == 0)
        {
            var empty = new Label("No save files found.");
            empty.AddToClassList("load-game-empty");
            list.Add(empty);
        }
        else
        {
            foreach (var f in files)
                AddItem(f);
        }
    }

    // Reads the play time from the save header without deserializing the save.
    private static string ReadPlaytime(string path)
    {
        try
        {
            byte[] header = File.ReadAllBytes(path);
            if (header.Length < 16) return "—";
            // Bytes 8 to 15 hold the play time as a 64-bit count; files shorter than 16 bytes
            // can't contain it and show a dash.
            ulong playTimeTicks = System.BitConverter.ToUInt64(header, 8);
            // The count is in 60ths of a second, so 216000 ticks gives 3600 seconds, one hour.
            double seconds = playTimeTicks / 60.0;
            return Utils.formatSecondsAsTime(seconds);
        }
        catch (System.Exception)
        {
            // Any read or parse failure only costs the play time label, and the row is still
            // listed.
            return "—";
        }
    }

    private void AddItem(FileInfo file)
    {
        var item = new VisualElement();
        item.AddToClassList("load-game-item");
        item.focusable = true;
        item.tabIndex = 0;

        var nameLabel = new Label(Path.GetFileNameWithoutExtension(file.Name));
        nameLabel.AddToClassList("load-game-item-name");
        item.Add(nameLabel);

        var meta = new VisualElement();
        meta.AddToClassList("load-game-item-meta");

        var playtimeLabel = new Label(ReadPlaytime(file.FullName));
        playtimeLabel.AddToClassList("load-game-item-playtime");
        meta.Add(playtimeLabel);

        var dateLabel = new Label(file.LastWriteTime.ToString("yyyy-MM-dd  HH:mm"));
        dateLabel.AddToClassList("load-game-item-date");
        meta.Add(dateLabel);

        item.Add(meta);

        // Mouse clicks and navigation submit both select the row; file.Name keeps the .bin
        // extension, unlike the displayed name.
        item.RegisterCallback<ClickEvent>(_ => SelectItem(item, file.Name));
        item.RegisterCallback<NavigationSubmitEvent>(_ => SelectItem(item, file.Name));

        list.Add(item);
    }

    private void SelectItem(VisualElement item, string fileName)
    {
        foreach (var child in list.Children())
            child.RemoveFromClassList("selected");
        item.AddToClassList("selected");
        selectedFile = fileName;
        loadButton.SetEnabled(true);
    }

    private void OnLoad()
    {
        // Does nothing when no row is selected; otherwise the stored file name is passed as is to
        // the load routine.
        if (selectedFile != null)
            PiperMain.p.goToLoadGame(selectedFile, false, 0.5f, -1, false);
    }
}
