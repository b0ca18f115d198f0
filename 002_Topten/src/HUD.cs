/*
 * Builds HUD widgets for UI Toolkit. One is a compass strip that places direction letters and an
 * optional target marker by their angle from the player's heading. The other is a status row of
 * three named labels whose colouring is switched through USS classes. CompassElement creates all
 * its children once in the constructor, and UpdateElement, given the player's transform, only
 * moves, fades or hides them. Two small helpers sit alongside: a comparer that orders raycast hits
 * by distance, and a reference holder for a struct value.
 */
using UnityEngine.UIElements;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Orders hits nearest first, since CompareTo on distance sorts ascending; equal distances compare
/// as 0, so the sort decides their relative order.
/// </summary>
public class RaycastHitComparer : IComparer<RaycastHit>
{
    public int Compare(RaycastHit x, RaycastHit y)
    {
        return x.distance.CompareTo(y.distance);
    }
}

/// <summary>
/// Holds a value type behind a reference, so every holder of the same BoxStruct reads and changes
/// one shared v.
/// </summary>
public class BoxStruct<T> where T : struct {
    public T v;

    public BoxStruct(T v)
    {
        this.v = v;
    }
}

public class CompassElement : VisualElement
{
    private const float VisibleDegrees = 180f;

    // direction, yaw
    private static readonly (string, float)[] Directions = new[]
    {
        ("F", 0f),
        ("S", 90f),
        ("A", 180f),
        ("P", 270f)
    };

    private readonly Label[] _dirLabels;
    private readonly Label _substrateMarker;
    /// <summary>
    /// Fixed world position the marker points at; only x and z count, because the bearing uses
    /// Atan2 of those two.
    /// </summary>
    private Vector3 SubstrateMakerPosition = new Vector3(-106, 0, 81);

    public new class UxmlFactory : UxmlFactory<CompassElement> { }

    public CompassElement()
    {
        AddToClassList("compass");
        style.overflow = Overflow.Hidden;
        style.position = Position.Relative;

        _dirLabels = new Label[Directions.Length];
        for (int i = 0; i < Directions.Length; i++)
        {
            var lbl = new Label { text = Directions[i].Item1 };
            lbl.AddToClassList("compass-dir");
            lbl.style.position = Position.Absolute;
            Add(lbl);
            _dirLabels[i] = lbl;
        }

        _substrateMarker = new Label { text = "*" };
        _substrateMarker.AddToClassList("compass-marker");
        _substrateMarker.style.position = Position.Absolute;
        // Starts hidden; UpdateElement shows it only when showSubstrate is set and the target lies
        // less than 90 degrees off the heading.
        _substrateMarker.style.display = DisplayStyle.None;
        Add(_substrateMarker);



        // Simulated line, bolder towards the centre
        var line = new VisualElement();
        line.AddToClassList("compass-line");
        // Ten segments with symmetric weights give classes compass-line-seg-1 up to -5 and back
        // down, so stylesheet rules can make the middle thickest.
        int[] boldnesses = { 1, 2, 3, 4, 5, 5, 4, 3, 2, 1 };
        foreach (int b in boldnesses)
        {
            var seg = new VisualElement();
            seg.AddToClassList("compass-line-seg");
            seg.AddToClassList($"compass-line-seg-{b}");
            line.Add(seg);
        }
        Add(line);
    }

    public void UpdateElement(Transform playerTransform, bool showSubstrate)
    {
        float yaw = playerTransform.eulerAngles.y;
        float width = resolvedStyle.width;
        float half = width / 2f;

        for (int i = 0; i < Directions.Length; i++)
        {
            // DeltaAngle gives the signed shortest turn from yaw to the letter, so wrap-around at
            // 0/360 needs no special case. Example: yaw 45 and S at 90 give delta 45 and t 0.5, so
            // the label sits at three quarters of the width with opacity 0.575.
            float delta = Mathf.DeltaAngle(yaw, Directions[i].Item2);
            float absDelta = Mathf.Abs(delta);
            float t = absDelta / 90f; // 0 at centre, 1 at edges
            bool visible = t < 1f;

            _dirLabels[i].style.display = visible ? DisplayStyle.Flex : DisplayStyle.None;

            if (visible)
            {
                _dirLabels[i].style.left = half + delta / 90f * half;
                _dirLabels[i].style.opacity = 1f - t * 0.85f;
            }
        }

        if (showSubstrate)
        {
            // Compute bearing from player position to substrate
            Vector3 dir = SubstrateMakerPosition - playerTransform.position;
            // Atan2(x, z) measures the angle clockwise from world +Z, the same convention as the
            // transform's yaw, so the two can be compared through DeltaAngle.
            float bearing = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
            if (bearing < 0f) bearing += 360f;

            float delta = Mathf.DeltaAngle(yaw, bearing);
            float absDelta = Mathf.Abs(delta);
            float t = absDelta / 90f;
            bool visible = t < 1f;

            _substrateMarker.style.display = visible ? DisplayStyle.Flex : DisplayStyle.None;

            if (visible)
            {
                _substrateMarker.style.left = half + delta / 90f * half;
                _substrateMarker.style.opacity = 1f - t * 0.85f;
            }
        }
        else
        {
            _substrateMarker.style.display = DisplayStyle.None;
        }
    }
}

public class ConnectionPointStatusElement : VisualElement
{
    /// <summary>
    /// Because correctness defaults to false, it can't tell a first call with false from a repeat;
    /// initialized records whether any class has been applied yet.
    /// </summary>
    private bool correctness = false;
    private bool initialized = false;

    public string direction
    {
        get => this.Q<Label>("direction").text;
        set => this.Q<Label>("direction").text = value;
    }

    public string fluid
    {
        get => this.Q<Label>("fluid").text;
        set => this.Q<Label>("fluid").text = value;
    }

    public string msg
    {
        get => this.Q<Label>("status").text;
        set => this.Q<Label>("status").text = value;
    }

    public ConnectionPointStatusElement() {
        Add(new Label(){name = "direction"});
        this.Q<Label>("direction").AddToClassList("hud-text");

        Add(new Label(){name = "fluid"});
        this.Q<Label>("fluid").AddToClassList("hud-text");

        Add(new Label(){name = "status"});
        this.Q<Label>("status").AddToClassList("hud-text");
    }

    public void SetCorrectness(bool state)
    {
        // Skips restyling when nothing changed; the initialized check makes the first call apply
        // its class even when state equals the default false.
        if (state == correctness && initialized)
            return;

        // Both classes are removed first, so the label never carries correct and incorrect
        // together.
        this.Q<Label>("status").RemoveFromClassList("incorrect");
        this.Q<Label>("status").RemoveFromClassList("correct");

        this.Q<Label>("status").AddToClassList(state ? "correct" : "incorrect");
        correctness = state;
        initialized = true;
    }

    public void SetNeutral()
    {
        this.Q<Label>("status").RemoveFromClassList("incorrect");
        this.Q<Label>("status").RemoveFromClassList("correct");
        correctness = false;
        // Clearing initialized makes the next SetCorrectness add a class again, even if it passes
        // the same state as before.
        initialized = false;
    }

    public void SetHighlighted(bool highlighted)
    {
        if (highlighted)
            AddToClassList("fluid-highlighted");
        else
            RemoveFromClassList("fluid-highlighted");
    }

    public new class UxmlFactory : UxmlFactory<ConnectionPointStatusElement> { }
}
