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

    // Fires its action when a click ends on its target (the MouseUpEvent of a click bubbles to it).
    public class Clickable
    {
        public event Action clicked;

        public Clickable(Action handler) { clicked = handler; }

        internal void Attach(VisualElement target) => target.RegisterCallback<MouseUpEvent>(_ => clicked?.Invoke());
    }

    public class Button : TextElement
    {
        Clickable m_Clickable;

        public Button() : this(null) { }

        public Button(Action clickEvent)
        {
            focusable = true;
            clickable = new Clickable(clickEvent);
        }

        public Clickable clickable
        {
            get => m_Clickable;
            set
            {
                m_Clickable = value;
                value?.Attach(this);
            }
        }

        public event Action clicked
        {
            add => m_Clickable.clicked += value;
            remove => m_Clickable.clicked -= value;
        }
    }

    internal interface ITypedInto
    {
        bool TrySetText(string text);
    }

    public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>, ITypedInto
    {
        TValueType m_Value;

        protected BaseField() { focusable = true; }

        public string label { get; set; }

        public virtual TValueType value
        {
            get => m_Value;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(m_Value, value)) return;
                var previous = m_Value;
                SetValueWithoutNotify(value);
                using (var evt = ChangeEvent<TValueType>.GetPooled(previous, m_Value))
                    SendEvent(evt);
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) => m_Value = newValue;

        // What the device's `type` command enters; false when the text is not a value of this field.
        internal virtual bool TrySetText(string text) => false;
        bool ITypedInto.TrySetText(string text) => TrySetText(text);
    }

    public class TextField : BaseField<string>
    {
        public TextField() { SetValueWithoutNotify(""); }
        public TextField(string label) : this() { this.label = label; }

        internal override bool TrySetText(string text)
        {
            value = text;
            return true;
        }
    }

    public class IntegerField : BaseField<int>
    {
        public IntegerField() { }
        public IntegerField(string label) { this.label = label; }

        internal override bool TrySetText(string text)
        {
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v)) return false;
            value = v;
            return true;
        }
    }

    public class Toggle : BaseField<bool>
    {
        public Toggle() : this(null) { }

        public Toggle(string label)
        {
            this.label = label;
            new Clickable(() => value = !value).Attach(this);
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
        public Slider() : this(0f, 10f) { }
        public Slider(float start, float end) { lowValue = start; highValue = end; }
        public Slider(string label, float start = 0f, float end = 10f) : this(start, end) { this.label = label; }

        public float lowValue { get; set; }
        public float highValue { get; set; }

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
        public DropdownField() { }
        public DropdownField(string label) { this.label = label; }

        public List<string> choices { get; set; } = new List<string>();

        internal override bool TrySetText(string text)
        {
            if (choices == null || !choices.Contains(text)) return false;
            value = text;
            return true;
        }
    }

    public enum ScrollViewMode { Vertical = 0, Horizontal = 1, VerticalAndHorizontal = 2 }
    public enum ScrollerVisibility { Auto = 0, AlwaysVisible = 1, Hidden = 2 }
    public enum SliderDirection { Horizontal = 0, Vertical = 1 }

    public class Scroller : VisualElement
    {
        float m_Value;

        public Scroller() { }

        public Scroller(float lowValue, float highValue, Action<float> valueChanged, SliderDirection direction = SliderDirection.Vertical)
        {
            this.lowValue = lowValue;
            this.highValue = highValue;
            this.valueChanged += valueChanged;
            this.direction = direction;
        }

        public event Action<float> valueChanged;
        public float lowValue { get; set; }
        public float highValue { get; set; }
        public SliderDirection direction { get; set; }

        public float value
        {
            get => m_Value;
            set
            {
                if (m_Value == value) return;
                m_Value = value;
                valueChanged?.Invoke(value);
            }
        }
    }

    // No layout runs: the content never overflows the viewport, so the scrollers' range stays 0..0
    // and ScrollTo leaves the offset where it is.
    public class ScrollView : VisualElement
    {
        readonly VisualElement m_ContentContainer;

        public ScrollView() : this(ScrollViewMode.Vertical) { }

        public ScrollView(ScrollViewMode scrollViewMode)
        {
            mode = scrollViewMode;
            contentViewport = new VisualElement { name = "unity-content-viewport" };
            m_ContentContainer = new VisualElement { name = "unity-content-container" };
            contentViewport.hierarchy.Add(m_ContentContainer);
            hierarchy.Add(contentViewport);
            horizontalScroller = new Scroller(0f, 0f, null, SliderDirection.Horizontal) { name = "unity-horizontal-scroller" };
            verticalScroller = new Scroller(0f, 0f, null, SliderDirection.Vertical) { name = "unity-vertical-scroller" };
            hierarchy.Add(horizontalScroller);
            hierarchy.Add(verticalScroller);
        }

        public ScrollViewMode mode { get; set; }
        public VisualElement contentViewport { get; }
        public Scroller horizontalScroller { get; }
        public Scroller verticalScroller { get; }
        public ScrollerVisibility horizontalScrollerVisibility { get; set; }
        public ScrollerVisibility verticalScrollerVisibility { get; set; }
        public override VisualElement contentContainer => m_ContentContainer;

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
