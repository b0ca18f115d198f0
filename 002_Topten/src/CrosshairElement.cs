/*
 * Draws a square crosshair made of a centred sprite with an optional progress ring laid over it.
 * Each CrosshairStyle maps to a Resources path. Sprites load on first use into a static cache
 * shared by all instances, so later SetStyle calls are dictionary lookups. The size properties
 * feed RecalculateMargin, which centres the image inside the square. SetProgress and ClearProgress
 * show or hide the ring, and the ring repaints itself whenever its progress changes.
 */
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.UIElements.Experimental;
using System.Collections.Generic;
public enum CrosshairStyle
{
    Default,
    Interact,
    DeconstructHold,
    Collecting,
    PipeStart,
    PipeEdit,
    PipePlace,
    PipeNotAllowed,
    PipeRemove,
    PropPlace,
    PropRemove,
    PlaceNotAllowed,
    AddPart,
    Candle,
    CandleError,
    PointingAtConnect,
}

public class CrosshairElement : VisualElement
{
    private float _squareSize = 256f;
    private float _imageSize = 64f;

    private VisualElement imageEl;
    private CircularProgress _progressRing;

    /// <summary>
    /// Several styles share one path: the three not-allowed cases, and Candle with PropPlace. They
    /// show the same sprite but are cached under separate keys. Every enum value needs an entry
    /// here, because LoadStyleSprite indexes this map directly and a missing key would throw.
    /// </summary>
    private static readonly Dictionary<CrosshairStyle, string> StylePaths = new()
    {
        { CrosshairStyle.Default,     "Crosshairs/crosshair_default" },
        { CrosshairStyle.Interact,      "Crosshairs/crosshair_interact" },
        { CrosshairStyle.DeconstructHold,         "Crosshairs/crosshair_deconstruct_hold" },
        { CrosshairStyle.Collecting,      "Crosshairs/crosshair_collecting" },
        { CrosshairStyle.PipeStart,        "Crosshairs/crosshair_pipe_start" },
        { CrosshairStyle.PipeEdit,         "Crosshairs/crosshair_pipe_edit" },
        { CrosshairStyle.PipePlace,        "Crosshairs/crosshair_pipe_place" },
        { CrosshairStyle.PipeNotAllowed,   "Crosshairs/crosshair_not_allowed" },
        { CrosshairStyle.PipeRemove,       "Crosshairs/crosshair_pipe_remove" },
        { CrosshairStyle.PropPlace, "Crosshairs/crosshair_prop_place" },
        { CrosshairStyle.PropRemove, "Crosshairs/crosshair_prop_remove" },
        { CrosshairStyle.PlaceNotAllowed,  "Crosshairs/crosshair_not_allowed" },
        { CrosshairStyle.AddPart,  "Crosshairs/crosshair_add_part" },
        { CrosshairStyle.Candle,  "Crosshairs/crosshair_prop_place" },
        { CrosshairStyle.CandleError,  "Crosshairs/crosshair_not_allowed" },
        { CrosshairStyle.PointingAtConnect,  "Crosshairs/crosshair_pipe_connect" },
    };

    /// <summary>
    /// Static, so one cache serves every crosshair. A failed load is stored as null too, so a
    /// missing sprite is not looked up again.
    /// </summary>
    private static readonly Dictionary<CrosshairStyle, Sprite> SpriteCache = new();
    /// <summary>
    /// Starts as Default to match the sprite the constructor loads, so an early SetStyle(Default)
    /// returns without work.
    /// </summary>
    private CrosshairStyle _currentStyle = CrosshairStyle.Default;

    public float squareSize
    {
        get => _squareSize;
        // The ring is resized with the element so it keeps covering the whole square. The margin
        // is then recomputed because the image is centred against the new size.
        set
        {
            _squareSize = value;
            style.width = value;
            style.height = value;

            _progressRing.style.width = value;
            _progressRing.style.height = value;

            RecalculateMargin();
        }
    }
    public float imageSize
    {
        get => _imageSize;
        set
        {
            _imageSize = value;
            RecalculateMargin();
        }
    }
    public Sprite sprite
    {
        set
        {
            imageEl.style.backgroundImage = new StyleBackground(value);
        }
    }

    public void SetStyle(CrosshairStyle style)
    {
        // Returning on a repeated style lets callers invoke this every frame without reassigning
        // the background each time.
        if (style == _currentStyle) return;
        _currentStyle = style;
        Sprite sprite = LoadStyleSprite(style);
        if (sprite == null)
            return; // fallback: leave current image intact
        imageEl.style.backgroundImage = new StyleBackground(sprite);
    }
    public void SetProgress(float progress)
    {
        // Every progress update also shows the ring, so callers need no separate show call.
        // ClearProgress hides it again.
        _progressRing.style.display = DisplayStyle.Flex;
        _progressRing.progress = progress;
    }
    public void ClearProgress()
    {
        _progressRing.style.display = DisplayStyle.None;
    }

    public CrosshairElement()
    {
        // This reads the 256 default through the getter. The setter can't be used here because it
        // touches _progressRing, which is not created until below and would throw.
        style.width = squareSize;
        style.height = squareSize;

        imageEl = new VisualElement { name = "crosshair-image" };
        Add(imageEl);

        _progressRing = new CircularProgress();
        _progressRing.style.width = squareSize;
        _progressRing.style.height = squareSize;
        _progressRing.style.display = DisplayStyle.None;   // hidden by default
        Add(_progressRing);

        Sprite sprite = LoadStyleSprite(CrosshairStyle.Default);
        if (sprite != null)
            imageEl.style.backgroundImage = new StyleBackground(sprite);

        RecalculateMargin();
    }
    private static Sprite LoadStyleSprite(CrosshairStyle style)
    {
        if (SpriteCache.TryGetValue(style, out Sprite cached))
            return cached;

        // A style with no StylePaths entry throws KeyNotFoundException here.
        string path = StylePaths[style];
        Sprite loaded = Resources.Load<Sprite>(path);
        SpriteCache[style] = loaded;
        return loaded;
    }


    /// <summary>
    /// With the defaults, (256 - 64) / 2 = 96, so the 64-pixel image gets 96 on every side and sits
    /// exactly in the middle. If imageSize exceeds squareSize, the margin goes negative.
    /// </summary>
    private void RecalculateMargin()
    {
        //centers
        var margin = (squareSize - imageSize) / 2;
        imageEl.style.width = imageSize;
        imageEl.style.height = imageSize;
        imageEl.style.marginTop = margin;
        imageEl.style.marginBottom = margin;
        imageEl.style.marginLeft = margin;
        imageEl.style.marginRight = margin;
    }
    public new class UxmlFactory : UxmlFactory<CrosshairElement> { }

    /// <summary>
    /// Positioned absolutely at the parent's top-left, so it overlays the image instead of taking a
    /// flex slot after it. It draws only the filled arc, with no background track.
    /// </summary>
    private class CircularProgress : VisualElement
    {
        private float _progress;
        public float progress
        {
            get => _progress;
            set
            {
                _progress = value;
                // MarkDirtyRepaint makes UI Toolkit call Draw again on the next repaint with the
                // new value.
                MarkDirtyRepaint();
            }
        }
        public CircularProgress()
        {
            generateVisualContent += Draw;

            //fill parent
            style.position = Position.Absolute;
            style.left = 0;
            style.top = 0;
        }
        private void Draw(MeshGenerationContext ctx)
        {
            float width = resolvedStyle.width;
            float height = resolvedStyle.height;
            if (width <= 0 || height <= 0) return;

            var p = ctx.painter2D;
            // A 256-pixel square gives a radius of 256 / 8 - 8 = 24, so the ring is much smaller
            // than the element and circles the centre. Squares of 64 pixels or less give a radius
            // of zero or below.
            float radius = Mathf.Min(width, height) / 8f - 8f;
            Vector2 center = new(width / 2, height / 2);

            p.lineWidth = 8f;
            p.lineCap = LineCap.Round;


            //circle for the bar
            if (_progress > 0.001f)
            {
                // Progress at or below 0.001 skips the stroke entirely.
                p.strokeColor = new Color(1f, 0.41960784313725490196078431372549f, 0.35686274509803921568627450980392f, 0.9f);
                p.BeginPath();
                // The arc starts at -90 degrees, the top in UI space where y grows downward, and
                // sweeps 360 times progress. At 0.25 it ends at 0 degrees, a quarter turn
                // clockwise to the right-hand side.
                p.Arc(center, radius, -90f, -90f + 360f * _progress);
                p.Stroke();
            }
        }
    }
}
