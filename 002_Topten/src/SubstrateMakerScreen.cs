/*
 * Shows the state of the substrate maker. BuildScreen creates two views in the shared content
 * area: a building view with a blinking banner, a progress ring, an effort count and the time
 * left, and a completion view. On every frame, UpdateScreen asks PropLogic whether any substrate
 * is available and shows only the matching view. While building, it refreshes the widgets held in
 * fields from PropLogic's progress, effort and remaining-time values.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class SubstrateMakerScreen : ScreenController
{
    /// <summary>
    /// Only one of these views is shown at a time; UpdateScreen sets both display styles every
    /// frame.
    /// </summary>
    private VisualElement buildingView;
    private VisualElement completeView;

    // Widgets that update each frame
    private Label statusBanner;
    private CircularProgress progressRing;
    private Label effortCount;
    private Label timeValue;

    /// <summary>
    /// Seconds gathered toward the next banner toggle, and the banner's current blink state.
    /// </summary>
    private float blinkTimer;
    private bool blinkVisible = true;

    protected override void BuildScreen(string screenName = "")
    {
        // Ignores the passed name, so the footer always shows this screen's own name.
        base.BuildScreen("substrate.status");

        var content = doc.rootVisualElement.Q<VisualElement>("content");
        content.AddToClassList("substrate-building");

        BuildBuildingView(content);
        BuildCompleteView(content);
    }

    private void BuildBuildingView(VisualElement content)
    {
        buildingView = new VisualElement();
        buildingView.AddToClassList("substrate-view");
        content.Add(buildingView);

        // Banner — blinks
        statusBanner = new Label("Substrate construction in progress");
        statusBanner.AddToClassList("substrate-banner");
        buildingView.Add(statusBanner);

        // Body: left (ring + percentage) | right (effort count + label)
        var body = new VisualElement();
        body.AddToClassList("substrate-body");
        buildingView.Add(body);

        var left = new VisualElement();
        left.AddToClassList("substrate-left");
        body.Add(left);

        progressRing = new CircularProgress();
        progressRing.AddToClassList("substrate-ring");
        left.Add(progressRing);

        var right = new VisualElement();
        right.AddToClassList("substrate-right");
        body.Add(right);

        effortCount = new Label("0");
        effortCount.AddToClassList("count");
        right.Add(effortCount);

        var effortLabel = new Label("Effort applied.");
        effortLabel.AddToClassList("label");
        right.Add(effortLabel);

        // Bottom time block
        var timeBlock = new VisualElement();
        timeBlock.AddToClassList("substrate-time-block");
        buildingView.Add(timeBlock);

        var timeTitle = new Label("Time until completion");
        timeTitle.AddToClassList("substrate-time-title");
        timeBlock.Add(timeTitle);

        timeValue = new Label("");
        timeValue.AddToClassList("substrate-time-value");
        timeBlock.Add(timeValue);
    }

    private void BuildCompleteView(VisualElement content)
    {
        completeView = new VisualElement();
        completeView.AddToClassList("substrate-view");
        content.Add(completeView);

        var label = new Label("SUBSTRATE READY FOR COLLECTION");
        label.AddToClassList("substrate-complete-label");
        completeView.Add(label);
    }

    protected override void UpdateScreen()
    {
        base.UpdateScreen();

        var world = PiperMain.p.game.world;
        // Ready once at least one substrate is waiting; in that case the building widgets are not
        // refreshed.
        bool ready = PropLogic.getAvailableSubstrates(world) > 0;

        buildingView.style.display = ready ? DisplayStyle.None : DisplayStyle.Flex;
        completeView.style.display = ready ? DisplayStyle.Flex : DisplayStyle.None;

        if (ready) return;

        // Blink banner
        blinkTimer += Time.deltaTime;
        // Subtracting instead of zeroing keeps the overshoot: 0.48 + 0.05 gives 0.53, which
        // toggles the banner and leaves 0.03.
        if (blinkTimer >= 0.5f)
        {
            blinkTimer -= 0.5f;
            blinkVisible = !blinkVisible;
            // Dims rather than hides, so the banner keeps its layout space.
            statusBanner.style.opacity = blinkVisible ? 1f : 0.15f;
        }

        // Progress ring + percentage
        float progress = PropLogic.GetNextSubstrateCompletion(world);
        // Clamping keeps the ring and the text within 0–100%: 0.456 shows 46%, and 1.2 shows 100%.
        progressRing.progress = Mathf.Clamp01(progress);
        // This label is the child the ring created under the name percent.
        progressRing.Q<Label>("percent").text = $"{Mathf.RoundToInt(Mathf.Clamp01(progress) * 100)}%";

        // Effort count
        int effort = PropLogic.calculateEffortProvided(world, PropLogic.SubstrateHandle(world));
        effortCount.text = $"{effort}";

        // Time until completion
        float seconds = (float)PropLogic.GetSecondsUntilNextSubstrate(world);
        timeValue.text = Utils.formatSecondsAsTime(seconds);
    }

    /// <summary>
    /// Ring control drawn with Painter2D, holding a 0–1 fill value and a centred percent label.
    /// </summary>
    private class CircularProgress : VisualElement
    {
        private float _progress = 0f;

        public float progress
        {
            get => _progress;
            set
            {
                _progress = value;
                // Setting the value requests a redraw, which runs Draw through
                // generateVisualContent.
                MarkDirtyRepaint();
            }
        }

        public CircularProgress()
        {
            generateVisualContent += Draw;

            var label = new Label { name = "percent" };
            label.AddToClassList("substrate-percent");
            Add(label);
        }

        private void Draw(MeshGenerationContext ctx)
        {
            float w = resolvedStyle.width;
            float h = resolvedStyle.height;

            // Until layout has given the element a size, there is nothing to draw.
            if (w <= 0 || h <= 0) return;

            var painter = ctx.painter2D;
            var center = new Vector2(w / 2f, h / 2f);
            float strokeW = 10f;
            // Insets the circle by the stroke width so the stroke stays inside the box: a 120×100
            // element gives a radius of 40.
            float radius = Mathf.Min(w, h) / 2f - strokeW;

            painter.lineWidth = strokeW;
            painter.lineCap = LineCap.Round;

            // Track
            painter.strokeColor = new Color(0f, 0.25f, 0f);
            painter.BeginPath();
            painter.Arc(center, radius, Angle.Degrees(0), Angle.Degrees(360));
            painter.Stroke();

            // Arc
            if (_progress > 0.001f)
            {
                painter.strokeColor = new Color(0.678f, 1f, 0f);
                painter.BeginPath();
                // Sweeps clockwise from the top at -90 degrees, so progress 0.25 ends at 0
                // degrees, a quarter turn; near-zero values are skipped so the round caps draw no
                // dot.
                painter.Arc(center, radius, Angle.Degrees(-90), Angle.Degrees(-90 + 360 * _progress));
                painter.Stroke();
            }
        }
    }
}
