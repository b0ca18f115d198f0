/*
 * Builds a scrolling credits screen from a static list of entries grouped by category, scrolls it
 * automatically, and lets the user search it. Build adds a top spacer, a title, one section for
 * each SectionOrder pair that has entries, and a bottom spacer. Each entry builder also records
 * its element and text in searchTargets, which OnSearch scans. Show resets the search and scroll
 * position, then after a short delay sizes the spacers and starts auto-scrolling. Wheel input,
 * pointer presses on the scrollbar, user scroll changes and a successful search all stop the
 * auto-scroll, while suppressScrollEvents lets the panel's own offset writes pass without stopping
 * it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using System;

public class CreditsPanel : MenuViewPanel {

    enum CreditCategory {
        Development,
        Design,
        Art,
        Audio,
        QA,
        SpecialThanks,
        Sponsors
    }

    /// <summary>
    /// Sets the order and header text of the sections; a category missing from this array gets no
    /// section even if Data holds entries for it.
    /// </summary>
    private static readonly (CreditCategory cat, string label)[] SectionOrder = {
        (CreditCategory.Development, "DEVELOPMENT"),
        (CreditCategory.Design, "DESIGN"),
        (CreditCategory.Art, "ART"),
        (CreditCategory.Audio, "AUDIO"),
        (CreditCategory.QA, "QUALITY ASSURANCE"),
        (CreditCategory.SpecialThanks, "SPECIAL THANKS"),
        (CreditCategory.Sponsors, "SPONSORS & SUPPORTERS"),
    };

    /// <summary>
    /// BuildSection switches on the concrete subtype, so a subtype it does not match would be
    /// skipped without any output.
    /// </summary>
    abstract class CreditEntry {
        public CreditCategory Category;
    }

    class PersonEntry : CreditEntry {
        public string Title;
        public string Name;
    }

    /// <summary>
    /// SpritePath is loaded through Resources when the section is built; Caption is optional and is
    /// the only searchable text for this entry.
    /// </summary>
    class SponsorImageEntry : CreditEntry {
        public string SpritePath;
        public string Caption;
    }

    class TextBlockEntry : CreditEntry {
        public string Text;
    }

    /// <summary>
    /// Entries keep list order within their category, and categories with no entries here, such as
    /// Design, Audio and QA, produce no header at all.
    /// </summary>
    static readonly List<CreditEntry> Data = new() {
        new PersonEntry { Category = CreditCategory.Development, Title = "Developer", Name = "Alex Example" },
        new PersonEntry { Category = CreditCategory.Development, Title = "Developer", Name = "Sam Sample" },
        new PersonEntry { Category = CreditCategory.Art, Title = "Character Design", Name = "Jordan Placeholder" },

        new TextBlockEntry {
            Category = CreditCategory.SpecialThanks,
	        Text = "We would like to extend our heartfelt thanks to members of GameDevTreff Frankfurt and Bochum. " +
	        "Your feedback have shaped this game in ways we never imagined."
        },

        new SponsorImageEntry {
            Category = CreditCategory.Sponsors,
            SpritePath = "Sprites/sponsor-placeholder",
            Caption = "Galactic Industries",
        },
    };

    /// <summary>
    /// Units per second of unscaled time; with the 0.1 s cap on each step, one tick moves at most
    /// 40 × 0.1 = 4 units.
    /// </summary>
    private const float ScrollSpeed = 40f;

    ScrollView scrollView;
    VisualElement topSpacer;
    VisualElement bottomSpacer;
    TextField searchField;
    IVisualElementScheduledItem scrollTimer;
    /// <summary>
    /// Raised around the panel's own scrollOffset writes so OnScrollValueChanged can tell them
    /// apart from user scrolling.
    /// </summary>
    bool suppressScrollEvents = false;
    bool autoScrollActive = false;
    /// <summary>
    /// The single element that currently has the highlight class, kept so the next search or Show
    /// can remove it.
    /// </summary>
    VisualElement highlighted;

    /// <summary>
    /// Filled in display order by the entry builders; OnSearch walks it in that order and stops at
    /// the first match.
    /// </summary>
    readonly List<(VisualElement element, string searchableText)> searchTargets = new();

    float lastTickTime;

    public CreditsPanel() {
        AddToClassList("menu-view-panel--credits");
        Build();
    }

    void Build() {
        scrollView = new ScrollView(ScrollViewMode.Vertical);
        scrollView.AddToClassList("credits-scroll");
        scrollView.verticalScrollerVisibility = ScrollerVisibility.AlwaysVisible;
        scrollView.horizontalScrollerVisibility = ScrollerVisibility.Hidden;
        Add(scrollView);

        // Any scroller change not wrapped in suppressScrollEvents counts as user input and halts
        // auto-scroll.
        scrollView.verticalScroller.valueChanged += OnScrollValueChanged;

        scrollView.RegisterCallback<WheelEvent>(evt => { StopAutoScroll(); }, TrickleDown.NoTrickleDown);
        scrollView.verticalScroller.RegisterCallback<PointerDownEvent>(evt => { StopAutoScroll(); }, TrickleDown.NoTrickleDown);

        var content = scrollView.contentContainer;
        content.AddToClassList("credits-content");

        topSpacer = new VisualElement();
        topSpacer.AddToClassList("credits-spacer");
        content.Add(topSpacer);

        var title = new Label("Piperspace");
        title.AddToClassList("credits-game-title");
        content.Add(title);

        foreach (var (cat, label) in SectionOrder) {
            BuildSection(content, cat, label);
        }

        bottomSpacer = new VisualElement();
        bottomSpacer.AddToClassList("credits-spacer");
        content.Add(bottomSpacer);

        // The viewport height is only known after layout, so the spacers are resized on every
        // geometry change.
        scrollView.RegisterCallback<GeometryChangedEvent>(evt => UpdateSpacerHeights(), TrickleDown.NoTrickleDown);

        var searchBar = new VisualElement();
        searchBar.AddToClassList("credits-search-bar");
        Add(searchBar);

        var searchLabel = new Label("SEARCH");
        searchLabel.AddToClassList("credits-search-label");
        searchBar.Add(searchLabel);

        searchField = new TextField { label = "" };
        searchField.AddToClassList("credits-search-field");
        searchField.RegisterValueChangedCallback(e => OnSearch(e.newValue));
        searchBar.Add(searchField);
    }

    /// <summary>
    /// Makes each spacer as tall as the viewport, so at offset zero the credits begin just below
    /// the visible area and the last entries can scroll fully out of the top. A zero height before
    /// layout is skipped so the spacers are not collapsed. Example: a 600-unit viewport gives both
    /// spacers a height of 600.
    /// </summary>
    void UpdateSpacerHeights() {
        float h = scrollView.contentViewport.resolvedStyle.height;
        if (h > 0) {
            topSpacer.style.height = new StyleLength(h);
            bottomSpacer.style.height = new StyleLength(h);
        }
    }

    void BuildSection(VisualElement container, CreditCategory cat, string label) {
        // A category with no entries returns before its header is added, so empty sections leave
        // nothing behind.
        var entries = Data.Where(e => e.Category == cat).ToList();
        if (entries.Count == 0) return;

        var header = new Label(label);
        header.AddToClassList("credits-category-header");
        container.Add(header);

        foreach (var entry in entries) {
            switch (entry) {
                case PersonEntry p:
                    BuildPersonEntry(container, p);
                    break;
                case SponsorImageEntry s:
                    BuildSponsorEntry(container, s);
                    break;
                case TextBlockEntry t:
                    BuildTextEntry(container, t);
                    break;
            }
        }
    }

    void BuildPersonEntry(VisualElement container, PersonEntry p) {
        var row = new VisualElement();
        row.AddToClassList("credits-entry");

        var title = new Label(p.Title);
        title.AddToClassList("credits-entry-title");
        row.Add(title);

        var name = new Label(p.Name);
        name.AddToClassList("credits-entry-name");
        row.Add(name);

        container.Add(row);
        searchTargets.Add((row, p.Title + " " + p.Name));
    }

    void BuildSponsorEntry(VisualElement container, SponsorImageEntry s) {
        var group = new VisualElement();
        group.AddToClassList("credits-sponsor-entry");

        var logo = new VisualElement();
        logo.AddToClassList("credits-sponsor-logo");
        var sprite = Resources.Load<Sprite>(s.SpritePath);
        if (sprite != null)
            logo.style.backgroundImage = new StyleBackground(sprite);
        group.Add(logo);

        if (!string.IsNullOrEmpty(s.Caption)) {
            var caption = new Label(s.Caption);
            caption.AddToClassList("credits-sponsor-caption");
            group.Add(caption);
        }

        container.Add(group);
        searchTargets.Add((group, s.Caption ?? ""));
    }

    void BuildTextEntry(VisualElement container, TextBlockEntry t) {
        var label = new Label(t.Text);
        label.AddToClassList("credits-text-block");
        container.Add(label);
        searchTargets.Add((label, t.Text));
    }

    /// <summary>
    /// Clears the search text without firing OnSearch, and resets the offset with events suppressed
    /// so the reset is not taken as user scrolling. The 100 ms delay lets layout finish first, so
    /// spacer heights are real when scrolling starts.
    /// </summary>
    public override void Show() {
        base.Show();
        searchField.SetValueWithoutNotify("");
        highlighted?.RemoveFromClassList("credits-highlight");
        highlighted = null;
        suppressScrollEvents = true;
        scrollView.scrollOffset = Vector2.zero;
        suppressScrollEvents = false;
        schedule.Execute(() => {
            UpdateSpacerHeights();
            StartAutoScroll();
        }).StartingIn(100);
    }

    public override void Hide() {
        base.Hide();
        StopAutoScroll();
    }

    void StartAutoScroll() {
        autoScrollActive = true;
        lastTickTime = Time.unscaledTime;
        // The repeating 16 ms item is created only once and then reused; later starts just set the
        // flag, and ticks do nothing while the flag is false.
        scrollTimer ??= schedule.Execute(AutoScrollTick).Every(16);
    }

    void StopAutoScroll() {
        autoScrollActive = false;
    }

    /// <summary>
    /// Moves the view by speed times the unscaled time since the last tick. For example, a 16 ms
    /// gap gives 40 × 0.016 = 0.64 units. A long gap is capped at 0.1 s so the view cannot jump.
    /// Scrolling stops once the offset is within 1 unit of the scroller's highValue.
    /// </summary>
    void AutoScrollTick() {
        if (!autoScrollActive) return;

        float now = Time.unscaledTime;
        float dt = Mathf.Min(now - lastTickTime, 0.1f);
        lastTickTime = now;

        float move = ScrollSpeed * dt;

        float newY = scrollView.scrollOffset.y + move;
        suppressScrollEvents = true;
        scrollView.scrollOffset = new Vector2(0, newY);
        suppressScrollEvents = false;

        if (scrollView.scrollOffset.y >= scrollView.verticalScroller.highValue - 1f)
            StopAutoScroll();
    }

    void OnScrollValueChanged(float v) {
        if (!suppressScrollEvents) StopAutoScroll();
    }

    /// <summary>
    /// Matches a case-insensitive substring, and an empty or whitespace query only clears the old
    /// highlight. On the first match it highlights that element, stops auto-scroll and scrolls to
    /// the element through a call scheduled 1 ms later.
    /// </summary>
    void OnSearch(string query) {
        highlighted?.RemoveFromClassList("credits-highlight");
        highlighted = null;
        if (string.IsNullOrWhiteSpace(query)) return;

        var q = query.ToLowerInvariant();
        foreach (var (element, text) in searchTargets) {
            if (text.ToLowerInvariant().Contains(q)) {
                highlighted = element;
                element.AddToClassList("credits-highlight");
                StopAutoScroll();
                schedule.Execute(() => scrollView.ScrollTo(element)).StartingIn(1);
                break;
            }
        }
    }
}
