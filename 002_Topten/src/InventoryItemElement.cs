/*
 * Shows one inventory row: a 16-step gradient backdrop, an icon, a count label and a title label.
 * Setting quantity compares the new count with the previous one, tags the element up or down, and
 * stamps the time. The owner must keep calling UpdateItem, which clears the tag once changeTime
 * seconds have passed.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class InventoryItemElement : VisualElement
{
    protected Sprite _icon;

    private int oldValue;

    private float lastChangedTime;
    private const float changeTime = 0.95f;

    public Sprite icon
    {
        get => _icon;
        set
        {
            //update the background image
            _icon = value;
            this.Q<VisualElement>("icon").style.backgroundImage = new StyleBackground(value);
        }
    }
    /// <summary>
    /// The count is the first Label among the descendants and the title the second, because the
    /// gradient and icon contain no Labels. Parsing succeeds because SetValue only ever writes
    /// integer text.
    /// </summary>
    public int quantity 
    { 
        //the get parses the label text as an int. This is so that other less optimized users of quantity/count will get an actual number
        get => int.Parse(Query<Label>().First().text); 
        set => SetValue(value); 
    }
    public string title
    {
        get => Query<Label>().AtIndex(1).text;
        set { Query<Label>().AtIndex(1).text = value; }
    }

    public InventoryItemElement()
    {
        // Starting oldValue at 0 means the first quantity above zero marks the item as up.
        oldValue = 0;
        lastChangedTime = 0f;

        VisualElement inventoryGradient = new VisualElement();
        inventoryGradient.AddToClassList("inventory-gradient");

        for (int i = 0; i < 16; i++)
        {
            VisualElement step = new VisualElement();
            step.AddToClassList("gradient-step");
            step.AddToClassList($"gradient-step-{i + 1}");
            inventoryGradient.Add(step);
        }

        Add(inventoryGradient);

        VisualElement icon = new VisualElement { name = "icon" };
        icon.AddToClassList("icon-16");
        Add(icon);

        Label count = new Label { name = "count", text = "0" };
        Add(count);

        Label title = new Label { name = "title"};
        Add(title);

    }

    private void SetValue(int newValue)
    {
        var countLabel = Query<Label>().First();

        // Check the value to detect the change.
        if (newValue > oldValue)
        {
            // Going from 3 to 5 adds up and drops down, and 5 to 2 does the reverse. An equal
            // value leaves the classes and timer alone but still rewrites the label.
            AddToClassList("up");
            RemoveFromClassList("down");

            lastChangedTime = Time.time;
        }

        if (newValue < oldValue)
        {
            AddToClassList("down");
            RemoveFromClassList("up");
            
            lastChangedTime = Time.time;
        }

        oldValue = newValue;

        // Update the label.
        countLabel.text = newValue.ToString();
    }

    public void UpdateItem()
    {
        // -1 marks that no change is pending. With changeTime 0.95, a change at 10.0 s is cleared
        // by the first call after 10.95 s.
        if (lastChangedTime > -1.0f && Time.time > lastChangedTime + changeTime)
        {
            RemoveFromClassList("up");
            RemoveFromClassList("down");

            lastChangedTime = -1.0f;
        }
    }

    public void SetNameVisibility(bool state)
    {
        Query<Label>().AtIndex(1).style.display = new StyleEnum<DisplayStyle>(state ? DisplayStyle.Flex : DisplayStyle.None);
    }

    public void SlideIn()
    {
        AddToClassList("offscreen");
        // The element gets the offscreen class and loses it 50 ms later, so it is first styled
        // offscreen and then switches to its normal style.
        this.schedule.Execute(() => RemoveFromClassList("offscreen")).StartingIn(50);
    }

    public new class UxmlFactory : UxmlFactory<InventoryItemElement> { }
}
