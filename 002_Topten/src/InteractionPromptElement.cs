/*
 * Builds a button prompt: an icon with an optional (Hold) tag, next to an action text and an
 * optional error text. setAction is the single update call. It decides what is visible from the
 * strings it receives and hides the whole prompt when the action text is empty.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class InteractionPromptElement : VisualElement
{
    public Sprite icon
    {
        get => _icon;
        set
        {
            //update the background image
            _icon = value;
            // Finds the icon by name on every set. That is the icon-32 element inside the icon
            // container.
            this.Q<VisualElement>("icon").style.backgroundImage = new StyleBackground(value);
        }
    }

    VisualElement iconContainer;
    Label actionLabel;
    Label holdLabel;
    Label errorLabel;

    public InteractionPromptElement()
    {

        iconContainer = new VisualElement();
        iconContainer.AddToClassList("prompt-icon-container");
        this.Add(iconContainer);

        holdLabel = new Label { name = "hold", text = "(Hold)" };
        holdLabel.AddToClassList("prompthold");
        iconContainer.Add(holdLabel);

        VisualElement promptIcon = new VisualElement { name = "icon" };
        promptIcon.AddToClassList("icon-32");
        promptIcon.AddToClassList("prompt");
        iconContainer.Add(promptIcon);

        VisualElement textContainer = new VisualElement();
        textContainer.AddToClassList("prompt-text-container");
        this.Add(textContainer);

        actionLabel = new Label { name = "action" };
        actionLabel.AddToClassList("prompttext");
        textContainer.Add(actionLabel);

        errorLabel = new Label { name = "error" };
        errorLabel.AddToClassList("prompterrortext");
        errorLabel.AddToClassList("button-prompt-disabled");
        textContainer.Add(errorLabel);

        // An empty action keeps the prompt hidden until the first real setAction.
        setAction("", true, "", false);
    }

    public void setAction(string text, bool enabled, string errorMessage = "", bool isHoldInteraction = false)
    {
        actionLabel.text = text;
        errorLabel.text = errorMessage;
        holdLabel.style.display = new StyleEnum<DisplayStyle>(isHoldInteraction ? DisplayStyle.Flex : DisplayStyle.None);
        // The error line appears for any non-empty message, and the whole element only when there
        // is action text. For example, text "Open" with error "Locked" shows both lines.
        errorLabel.style.display = new StyleEnum<DisplayStyle>(errorMessage != "" ? DisplayStyle.Flex : DisplayStyle.None);
        style.display = new StyleEnum<DisplayStyle>(text != "" ? DisplayStyle.Flex : DisplayStyle.None);
    }
    private Sprite _icon;

    public new class UxmlFactory : UxmlFactory<InteractionPromptElement> { }
}
