// Stand-in for UnityEngine.UIElements (Unity UI Toolkit, not on this machine): the controls the game uses.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.UIElements
{
    public class TextElement : VisualElement
    {
        public virtual string text { get; set; } = "";
        public bool enableRichText { get; set; } = true;
    }

    public class Label : TextElement
    {
        public Label() { }
        public Label(string text) { this.text = text; }
    }

    // Fires its action when a click ends on it (the MouseUpEvent of a click bubbles to it).
    public class Button : TextElement
    {
        public Button() : this(null) { }

        public Button(Action clickEvent)
        {
            focusable = true;
            RegisterCallback<MouseUpEvent>(_ => clickEvent?.Invoke());
        }
    }

    internal interface ITypedInto
    {
        bool TrySetText(string text);
    }

    public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>, ITypedInto
    {
        TValueType current;

        protected BaseField() { focusable = true; }

        /// <summary>
        /// Only the string is kept; Unity also shows it in a Label child of the field, which this
        /// stub does not add to the hierarchy.
        /// </summary>
        public string label { get; set; }

        public virtual TValueType value
        {
            get => current;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(current, value)) return;
                SetValueWithoutNotify(value);
                // Only newValue is filled: previousValue keeps its default, whereas Unity's
                // ChangeEvent carries the value held before the change.
                using (var evt = new ChangeEvent<TValueType> { newValue = current })
                    SendEvent(evt);
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) => current = newValue;

        // What the device's `type` command enters; false when the text is not a value of this field.
        internal virtual bool TrySetText(string text) => false;
        bool ITypedInto.TrySetText(string text) => TrySetText(text);
    }

    public class TextField : BaseField<string>
    {
        public TextField() { SetValueWithoutNotify(""); }

        internal override bool TrySetText(string text)
        {
            value = text;
            return true;
        }
    }

    public class IntegerField : BaseField<int>
    {
        internal override bool TrySetText(string text)
        {
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v)) return false;
            value = v;
            return true;
        }
    }

    public class Toggle : BaseField<bool>
    {
        public Toggle()
        {
            RegisterCallback<MouseUpEvent>(_ => value = !value);
        }

        public string text { get; set; }

        internal override bool TrySetText(string text)
        {
            if (!bool.TryParse(text, out bool v)) return false;
            value = v;
            return true;
        }
    }

    public class Slider : BaseField<float>
    {
        public float lowValue { get; set; }
        public float highValue { get; set; } = 10f;

        float Clamp(float v)
        {
            float lo = Math.Min(lowValue, highValue), hi = Math.Max(lowValue, highValue);
            return v < lo ? lo : v > hi ? hi : v;
        }

        public override float value
        {
            get => base.value;
            set => base.value = Clamp(value);
        }

        public override void SetValueWithoutNotify(float newValue) => base.SetValueWithoutNotify(Clamp(newValue));

        internal override bool TrySetText(string text)
        {
            if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float v)) return false;
            value = v;
            return true;
        }
    }

    public class DropdownField : BaseField<string>
    {
        public List<string> choices { get; set; } = new List<string>();

        internal override bool TrySetText(string text)
        {
            if (choices == null || !choices.Contains(text)) return false;
            value = text;
            return true;
        }
    }

    public enum ScrollViewMode { Vertical }
    public enum ScrollerVisibility { AlwaysVisible, Hidden }

    public class Scroller : VisualElement
    {
        float current;

        public event Action<float> valueChanged;
        public float highValue { get; set; }

        public float value
        {
            get => current;
            set
            {
                // Unlike Unity, whose scroller clamps its value to its range, any value is taken
                // here, so scrollOffset can be set past highValue.
                if (current == value) return;
                current = value;
                valueChanged?.Invoke(value);
            }
        }
    }

    // No layout runs: the content never overflows the viewport, so the scrollers' range stays 0..0
    // and ScrollTo leaves the offset where it is.
    public class ScrollView : VisualElement
    {
        readonly VisualElement content = new VisualElement();

        public ScrollView(ScrollViewMode scrollViewMode)
        {
            contentViewport.hierarchy.Add(content);
            hierarchy.Add(contentViewport);
            hierarchy.Add(horizontalScroller);
            hierarchy.Add(verticalScroller);
        }

        public VisualElement contentViewport { get; } = new VisualElement();
        public Scroller horizontalScroller { get; } = new Scroller();
        public Scroller verticalScroller { get; } = new Scroller();
        public ScrollerVisibility horizontalScrollerVisibility { get; set; }
        public ScrollerVisibility verticalScrollerVisibility { get; set; }
        public override VisualElement contentContainer => content;

        public Vector2 scrollOffset
        {
            get => new Vector2(horizontalScroller.value, verticalScroller.value);
            set
            {
                horizontalScroller.value = value.x;
                verticalScroller.value = value.y;
            }
        }

        public void ScrollTo(VisualElement child) { }
    }
}
