/*
 * Shows one quest objective as a rich-text title with a description line below it. The title and
 * description setters store the raw strings and re-render them. setCompleted re-renders both,
 * switching the title between an open bracket marker and a struck-through form with a check mark.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class QuestItemElement : VisualElement
{
    Label titleElement;
    private string _title = "";

    private bool _completed = false;
    private string _description = "";
    public string title
    {
        get => _title;
        set
        {
            _title = value;
            updateTitleDisplay();
        }
    }
    public bool isCompleted
    {
        get => _completed;
    }
    public string description
    {
        get => _description;
        set
        {
            _description = value;
            updateDescriptionDisplay();
        }
    }
    public QuestItemElement()
    {
        // This placeholder stays until title is first set, since the constructor never calls
        // updateTitleDisplay.
        titleElement = new Label { text = "Quest objective", enableRichText = true };
        titleElement.AddToClassList("quest-item-title");
        Add(titleElement);

        var descriptionElement = new Label();
        descriptionElement.AddToClassList("quest-item-description");
        Add(descriptionElement);


        // Assigning the empty description runs updateDescriptionDisplay, which hides the
        // description label from the start.
        description = "";
    }

    public void setCompleted(bool done)
    {
        _completed = done;
        if (done)
            titleElement.AddToClassList("quest-item-title-completed");
        else
            titleElement.RemoveFromClassList("quest-item-title-completed");
        updateTitleDisplay();
        updateDescriptionDisplay();
    }

    private void updateTitleDisplay()
    {

        if (_completed)
            titleElement.text = "<s>" + _title + "</s> <b><color=#FFFFFF>[<color=#75B8CB>✓</color>]</color></b>";
        else
            titleElement.text = _title + " <b><color=#FFFFFF>[\u2002 ]</color></b>";
    }

    private void updateDescriptionDisplay()
    {
        // The description is the second Label, after the title.
        var desc = this.Query<Label>().AtIndex(1);
        desc.text = _description;
        // Shown only when the description is non-empty and the quest is not completed, so
        // completing a quest hides its description.
        desc.style.display = new StyleEnum<DisplayStyle>(_description != "" && !_completed ? DisplayStyle.Flex : DisplayStyle.None);
    }

    public void SetOffScreen()
    {
        AddToClassList("offscreen");
    }
    public void SetOnScreen()
    {
        RemoveFromClassList("offscreen");
    }

    public new class UxmlFactory : UxmlFactory<QuestItemElement> { }
}
