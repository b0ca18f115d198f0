/*
 * Builds a personnel-file screen with UI Toolkit from one hard-coded crew record. BuildScreen
 * loads the base layout and fills its content element with two panels. The left panel holds
 * identity and personal key/value rows. The right panel holds six tab panels stacked in one slot,
 * and BuildScreen then shows the first tab. A left click advances currentTab with wrap-around, and
 * ShowTab hides every panel but the chosen one and updates the tab name and counter labels. The
 * mugshot tab loads an image from Resources and remaps it onto a two-colour green palette before
 * display.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class WelcomeScreen : ScreenController
{
    /// <summary>
    /// Single static record read by every panel builder. All its fields are strings, so units for
    /// height and weight are appended when the rows are built.
    /// </summary>
    static readonly CrewMemberData OzzyMandiaz = new CrewMemberData
    {
        // --- Identity ---
        fullName            = "Ozzy Mandiaz",
        rank                = "Chief Engineer",
        role                = "Systems Engineering & Life Support",
        serviceNumber       = "SCE-7741-M",
        securityClearance   = "Level 4 — Senior",

        // --- Biographical ---
        dateOfBirth         = "2041.3.22",
        homeColony          = "New Seville, Mars Colony 3",
        bloodType           = "O+",
        heightCm            = "182",
        weightKg            = "81",
        emergencyContact    = "Lena Mandiaz (spouse) — New Seville",

        // --- Awakening ---
        awokenDate          = "2154.8.10  02:47",
        timeInHibernation   = "112 years 3 months 4 days",
        reasonsForAwakening = new string[]
        {
            "Anomalous shipboard activity",
            "Automation unresolvable problems",
        },

        // --- Service Record ---
        serviceRecordEntries = new string[]
        {
            "2061 — Graduated top of class, Martian Engineering Institute",
            "2063 — Assigned to MSV Copernicus, Junior Systems Tech",
            "2067 — Promoted to Senior Engineer after cascading life support failure repair",
            "2071 — Led retrofitting of dual-redundant O2 cycling arrays on Copernicus",
            "2074 — Transferred to Project Exodus crew, pre-launch systems lead",
            "2080 — Completed full systems audit on Exodus vessel. Cleared for departure.",
            "2080.11.3 — Entered hibernation on Exodus departure",
        },

        // --- Personal Profile ---
        hobbies = new string[]
        {
            "Amateur xenobotany",
            "Chess (rated 2104 pre-departure)",
            "Guitar — classical and flamenco",
            "Cooking — Martian-Andalusian fusion",
        },
        personalNotes = "Known for exceptional calm under pressure. Keeps a handwritten logbook. Requests assignment near hydroponics bay if crew rotation permits.",

        // --- Medical ---
        medicalNotes = new string[]
        {
            "Pre-departure checkup passed all metrics (2080.10.15)",
            "Mild arrhythmia noted on hibernation entry — monitored, stable",
            "Post-hibernation wake: slight disorientation (expected), cleared within 6 hours",
        },

        // --- Psychological ---
        psychProfile = "Highly stable personality index (94th percentile). Strong sense of duty, low anxiety baseline. Sociable — recommended for morale duties if situation permits. Minor grief response noted re: family separation; counselled pre-departure.",

        // --- Commendations ---
        commendations = new string[]
        {
            "Martian Systems Excellence Award — 2067",
            "Copernicus Crew Citation for Life Support Recovery — 2067",
            "Project Exodus Pre-Flight Safety Medal — 2080",
        },
        mugshotName = "OzzyMandiaz",
    };

    /// <summary>
    /// The order must match the indices filled in BuildRightPanel. The length sizes tabPanels and
    /// drives both the counter and the wrap in BasicInteraction.
    /// </summary>
    static readonly string[] TabNames = new string[]
    {
        "Mission", "Mugshot", "Service Record", "Personal", "Medical", "Commendations",
    };

    /// Retro-phosphor mugshot render — dark green background to #ADFF2F
    /// (greenish yellow) for silhouettes/text.
    static readonly Color MugshotInk   = new Color(0.678f, 1.000f, 0.000f, 1f);
    /// <summary>
    /// A grayscale of 0.5 blends to about (0.34, 0.52, 0.00). Both colours have alpha 1, so every
    /// recoloured pixel comes out opaque whatever its original alpha.
    /// </summary>
    static readonly Color MugshotPaper = new Color(1f / 255f, 10f / 255f, 1f / 255f, 1f);

    // --- Tab panel state ---

    VisualElement[] tabPanels;
    /// <summary>
    /// Set in ShowTab to the current tab name in upper case; the counter label beside it shows the
    /// position.
    /// </summary>
    Label tabNameLabel;
    Label tabNavLabel;
    /// <summary>
    /// Index into TabNames and tabPanels, kept within 0..TabNames.Length-1 by the modulo in
    /// BasicInteraction.
    /// </summary>
    int currentTab = 0;
    /// <summary>
    /// Counts only the field rows actually added to the left panel, so stripes alternate over
    /// visible rows. Section headers do not reset it.
    /// </summary>
    int _fieldIndex;

    // -------------------------------------------------------

    protected override void BuildScreen(string screenName = "")
    {
        // The override passes a fixed layout name to the base, whatever screenName it received.
        base.BuildScreen("personnel.file");

        leftClickEnabled = true;
        // Sets the click verb before any tab is shown.
        UpdateTabVerb();

        // Q returns null if no element named content exists, in which case the next line throws.
        var content = doc.rootVisualElement.Q<VisualElement>("content");
        content.AddToClassList("personnel-file");

        BuildLeftPanel(content);
        BuildRightPanel(content);
        // Must follow BuildRightPanel, because ShowTab dereferences tabPanels and both nav labels.
        ShowTab(0);
    }

    // --- Left panel: identity and personal fields ---

    void BuildLeftPanel(VisualElement content)
    {
        var leftPanel = new VisualElement();
        leftPanel.AddToClassList("personnel-left");
        content.Add(leftPanel);
        // Restarting the count makes the first visible row unstriped on every rebuild.
        _fieldIndex = 0;

        var data = OzzyMandiaz;

        AddSectionHeader(leftPanel, "Identity");
        AddField(leftPanel, "Name", data.fullName);
        AddField(leftPanel, "Rank", data.rank);
        AddField(leftPanel, "Role", data.role);
        AddField(leftPanel, "Svc. No.", data.serviceNumber);
        AddField(leftPanel, "Clearance", data.securityClearance);

        AddSectionHeader(leftPanel, "Personal");
        AddField(leftPanel, "D.O.B.", data.dateOfBirth);
        AddField(leftPanel, "Home", data.homeColony);
        AddField(leftPanel, "Blood type", data.bloodType);
        // Units are appended before AddField checks for empty, so an empty height still shows as "
        // cm" rather than being skipped.
        AddField(leftPanel, "Height", data.heightCm + " cm");
        AddField(leftPanel, "Weight", data.weightKg + " kg");
        AddField(leftPanel, "Em. contact", data.emergencyContact);
    }

    // --- Right panel: numbered tab strip on top, scroll content below ---

    void BuildRightPanel(VisualElement content)
    {
        var rightPanel = new VisualElement();
        rightPanel.AddToClassList("personnel-right");
        content.Add(rightPanel);

        // Tab nav: tab name, then counter
        var nav = new VisualElement();
        nav.AddToClassList("personnel-tab-nav");
        rightPanel.Add(nav);

        tabNameLabel = new Label();
        tabNameLabel.AddToClassList("personnel-tab-name");
        nav.Add(tabNameLabel);

        tabNavLabel = new Label();
        tabNavLabel.AddToClassList("personnel-tab-counter");
        nav.Add(tabNavLabel);

        // Panels stacked in the same slot; ShowTab toggles which is visible
        tabPanels = new VisualElement[TabNames.Length];
        tabPanels[0] = BuildReasonsPanel();
        tabPanels[1] = BuildMugshotPanel();
        tabPanels[2] = BuildServiceRecordPanel();
        tabPanels[3] = BuildPersonalPanel();
        tabPanels[4] = BuildMedicalPanel();
        tabPanels[5] = BuildCommendationsPanel();
        // All six are added as siblings; ShowTab's display toggle keeps only one of them in layout
        // at a time.
        foreach (var panel in tabPanels) rightPanel.Add(panel);
    }

    // --- Tab panels ---

    VisualElement BuildReasonsPanel()
    {
        var panel = new VisualElement();
        panel.AddToClassList("personnel-tab-panel");

        var scroll = MakeTabScroll();
        panel.Add(scroll);

        var data = OzzyMandiaz;
        AddTabSectionLabel(scroll, "Mission status");
        AddTabEntry(scroll, "Awoken:      " + data.awokenDate);
        AddTabEntry(scroll, "In storage:  " + data.timeInHibernation);

        // The property pattern skips both null and empty arrays, so the section header appears
        // only when there are entries to list.
        if (data.reasonsForAwakening is { Length: > 0 })
        {
            AddTabSectionLabel(scroll, "Reasons for awakening");
            foreach (var r in data.reasonsForAwakening)
                AddTabEntry(scroll, "• " + r);
        }

        return panel;
    }

    VisualElement BuildMugshotPanel()
    {
        var panel = new VisualElement();
        panel.AddToClassList("personnel-tab-panel");

        var data = OzzyMandiaz;
        // A null sprite, from a missing name or resource, shows the placeholder label instead.
        var sprite = LoadRecoloredMugshot(data.mugshotName);
        if (sprite != null)
        {
            var img = new VisualElement();
            img.AddToClassList("personnel-mugshot");
            // The sprite is shown as the element's background image rather than as a child
            // element.
            img.style.backgroundImage = new StyleBackground(sprite);
            panel.Add(img);
        }
        else
        {
            var none = new Label("[ NO IMAGE ON FILE ]");
            none.AddToClassList("personnel-no-image");
            panel.Add(none);
        }
        return panel;
    }

    /// Load a mugshot and remap its luminance onto the retro green
    /// palette (MugshotPaper for bright, MugshotInk for dark). The
    /// texture must be marked Read/Write Enabled in its import
    /// settings for pixel access — otherwise this logs a warning and
    /// returns the image as-is.
    static Sprite LoadRecoloredMugshot(string name)
    {
        // Null or empty names return null without touching Resources.
        if (string.IsNullOrEmpty(name)) return null;
        var tex = Resources.Load<Texture2D>($"Mugshots/{name}");
        if (tex == null)
        {
            Debug.LogWarning($"[WelcomeScreen] Mugshot not found at Resources/Mugshots/{name}");
            return null;
        }
        Color[] px;
        try { px = tex.GetPixels(); }
        catch
        {
            Debug.LogWarning($"[WelcomeScreen] Mugshot '{name}' is not Read/Write enabled — showing unrecolored");
            return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }

        for (int i = 0; i < px.Length; i++)
        {
            // Color.grayscale is a weighted luminance in 0..1 that the lerp uses as its blend
            // factor.
            float lum = px[i].grayscale;
            px[i] = Color.Lerp(MugshotInk, MugshotPaper, lum);
        }

        // A new RGBA32 texture without mipmaps is created on every call, so the loaded asset
        // itself is left unchanged. SetPixels and Apply copy the recoloured pixels in and upload
        // them.
        var recolored = new Texture2D(tex.width, tex.height, TextureFormat.RGBA32, false);
        recolored.SetPixels(px);
        recolored.Apply();
        // The pivot at (0.5, 0.5) centres the sprite.
        return Sprite.Create(recolored, new Rect(0, 0, recolored.width, recolored.height), new Vector2(0.5f, 0.5f));
    }

    VisualElement BuildServiceRecordPanel()
    {
        var panel = new VisualElement();
        panel.AddToClassList("personnel-tab-panel");

        var scroll = MakeTabScroll();
        panel.Add(scroll);

        var data = OzzyMandiaz;
        // There is no header and no empty check here, so serviceRecordEntries must be non-null.
        foreach (var entry in data.serviceRecordEntries)
            AddTabEntry(scroll, entry);

        return panel;
    }

    VisualElement BuildPersonalPanel()
    {
        var panel = new VisualElement();
        panel.AddToClassList("personnel-tab-panel");

        var scroll = MakeTabScroll();
        panel.Add(scroll);

        var data = OzzyMandiaz;

        if (data.hobbies is { Length: > 0 })
        {
            AddTabSectionLabel(scroll, "Interests");
            foreach (var h in data.hobbies)
                AddTabEntry(scroll, "• " + h);
        }

        // Notes appear as a single entry without a bullet.
        if (!string.IsNullOrEmpty(data.personalNotes))
        {
            AddTabSectionLabel(scroll, "Notes");
            AddTabEntry(scroll, data.personalNotes);
        }

        return panel;
    }

    VisualElement BuildMedicalPanel()
    {
        var panel = new VisualElement();
        panel.AddToClassList("personnel-tab-panel");

        var scroll = MakeTabScroll();
        panel.Add(scroll);

        var data = OzzyMandiaz;

        if (data.medicalNotes is { Length: > 0 })
        {
            AddTabSectionLabel(scroll, "Medical");
            foreach (var m in data.medicalNotes)
                AddTabEntry(scroll, m);
        }

        if (!string.IsNullOrEmpty(data.psychProfile))
        {
            AddTabSectionLabel(scroll, "Psychological");
            AddTabEntry(scroll, data.psychProfile);
        }

        return panel;
    }

    VisualElement BuildCommendationsPanel()
    {
        var panel = new VisualElement();
        panel.AddToClassList("personnel-tab-panel");

        var scroll = MakeTabScroll();
        panel.Add(scroll);

        var data = OzzyMandiaz;
        if (data.commendations is { Length: > 0 })
        {
            AddTabSectionLabel(scroll, "Commendations");
            foreach (var c in data.commendations)
                AddTabEntry(scroll, "• " + c);
        }

        return panel;
    }

    // --- Tab control ---

    void ShowTab(int index)
    {
        currentTab = index;
        for (int i = 0; i < tabPanels.Length; i++)
            tabPanels[i].style.display = i == currentTab ? DisplayStyle.Flex : DisplayStyle.None;
        tabNameLabel.text = TabNames[currentTab].ToUpper();
        // The counter is one-based: index 2 shows "3 / 6".
        tabNavLabel.text = $"{currentTab + 1} / {TabNames.Length}";
        UpdateTabVerb();
    }

    void UpdateTabVerb()
    {
        // The verb is the same for every tab; both BuildScreen and ShowTab set it through here.
        leftClickVerb = $"Change View";
    }

    public override void BasicInteraction(InteractionMode mode, SCInputButton button)
    {
        // Only the left button acts, and mode is ignored. From the last tab, (5 + 1) % 6 wraps
        // back to 0.
        if (button == SCInputButton.Left)
            ShowTab((currentTab + 1) % TabNames.Length);
    }

    // --- Helpers ---

    static ScrollView MakeTabScroll()
    {
        // Both scrollbars are hidden, while the view itself is set to vertical scrolling.
        var scroll = new ScrollView(ScrollViewMode.Vertical);
        scroll.verticalScrollerVisibility   = ScrollerVisibility.Hidden;
        scroll.horizontalScrollerVisibility = ScrollerVisibility.Hidden;
        scroll.AddToClassList("personnel-tab-scroll");
        return scroll;
    }

    static void AddSectionHeader(VisualElement parent, string text)
    {
        // Text is upper-cased here, so the heading strings passed in need not be.
        var label = new Label(text.ToUpper());
        label.AddToClassList("personnel-section-header");
        parent.Add(label);
    }

    void AddField(VisualElement parent, string key, string value)
    {
        // Null or empty values add no row and do not advance _fieldIndex, so striping keeps
        // alternating over the rows that do appear.
        if (string.IsNullOrEmpty(value)) return;

        var row = new VisualElement();
        row.AddToClassList("personnel-field");
        // Odd counts get the alt class, so the first and third rows are plain and the second and
        // fourth are striped.
        if (_fieldIndex % 2 == 1) row.AddToClassList("personnel-field-alt");
        _fieldIndex++;

        var keyLabel   = new Label(key);
        keyLabel.AddToClassList("personnel-key");

        var valueLabel = new Label(value);
        valueLabel.AddToClassList("personnel-value");

        row.Add(keyLabel);
        row.Add(valueLabel);
        parent.Add(row);
    }

    static void AddBullet(VisualElement parent, string text)
    {
        // Indents with two spaces before its own bullet, whereas tab entries receive their bullet
        // from the caller.
        var label = new Label("  • " + text);
        label.AddToClassList("personnel-bullet");
        parent.Add(label);
    }

    static void AddTabSectionLabel(VisualElement parent, string text)
    {
        // Same as AddSectionHeader, but with the tab-section class used inside the right-hand
        // panels.
        var label = new Label(text.ToUpper());
        label.AddToClassList("personnel-tab-section");
        parent.Add(label);
    }

    static void AddTabEntry(VisualElement parent, string text)
    {
        // Text is used exactly as given, so callers add any bullets or padding themselves.
        var label = new Label(text);
        label.AddToClassList("personnel-tab-entry");
        parent.Add(label);
    }
}
