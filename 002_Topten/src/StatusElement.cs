/*
 * A row of a title label and a status label; SetCorrectness puts a correct or incorrect class on
 * both the status label and the row itself.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class StatusElement : VisualElement {
    new public class UxmlFactory : UxmlFactory<StatusElement> {}
    bool correctness;
    bool initialized;

    public string title {
        get => this.Q<Label>("title").text;
        set => this.Q<Label>("title").text = value;
    }

    public string status {
        get => this.Q<Label>("status").text;
        set => this.Q<Label>("status").text = value;
    }

    public StatusElement() {
        Add(new Label() { name = "title" });
        Add(new Label() { name = "status" });
    }

    /// <summary>
    /// An unchanged state is skipped only after the first call, so an initial false still gets the
    /// incorrect class. Both classes are removed before one is added, so exactly one is applied.
    /// </summary>
    public void SetCorrectness(bool state) {
        if (state == correctness && initialized) return;

        this.Q<Label>("status").RemoveFromClassList("incorrect");
        this.Q<Label>("status").RemoveFromClassList("correct");

        this.Q<Label>("status").AddToClassList(state ? "correct" : "incorrect");

        RemoveFromClassList("incorrect");
        RemoveFromClassList("correct");

        AddToClassList(state ? "correct" : "incorrect");
        correctness = state;
        initialized = true;
    }
}
