// Stand-in for UnityEngine.UIElements (Unity UI Toolkit, not on this machine): inline styles, resolved styles, style values.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.UIElements
{
    public enum StyleKeyword { Undefined = 0, Null = 1, Auto = 2, None = 3, Initial = 4 }
    public enum DisplayStyle { Flex = 0, None = 1 }
    public enum Visibility { Visible = 0, Hidden = 1 }
    public enum Position { Relative = 0, Absolute = 1 }
    public enum Overflow { Visible = 0, Hidden = 1 }
    public enum Align { Auto = 0, FlexStart = 1, Center = 2, FlexEnd = 3, Stretch = 4 }
    public enum LengthUnit { Pixel = 0, Percent = 1 }

    public struct Length
    {
        public float value { get; set; }
        public LengthUnit unit { get; set; }

        public Length(float value) : this(value, LengthUnit.Pixel) { }
        public Length(float value, LengthUnit unit) { this.value = value; this.unit = unit; }

        public static Length Percent(float value) => new Length(value, LengthUnit.Percent);
        public static implicit operator Length(float value) => new Length(value);
        public override string ToString() => unit == LengthUnit.Percent ? value + "%" : value + "px";
    }

    public struct StyleLength
    {
        public Length value { get; set; }
        public StyleKeyword keyword { get; set; }

        public StyleLength(float v) : this(new Length(v)) { }
        public StyleLength(Length v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleLength(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public static implicit operator StyleLength(float v) => new StyleLength(v);
        public static implicit operator StyleLength(Length v) => new StyleLength(v);
        public static implicit operator StyleLength(StyleKeyword keyword) => new StyleLength(keyword);
    }

    public struct StyleFloat
    {
        public float value { get; set; }
        public StyleKeyword keyword { get; set; }

        public StyleFloat(float v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleFloat(StyleKeyword keyword) { value = 0; this.keyword = keyword; }

        public static implicit operator StyleFloat(float v) => new StyleFloat(v);
        public static implicit operator StyleFloat(StyleKeyword keyword) => new StyleFloat(keyword);
    }

    public struct StyleColor
    {
        public Color value { get; set; }
        public StyleKeyword keyword { get; set; }

        public StyleColor(Color v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleColor(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public static implicit operator StyleColor(Color v) => new StyleColor(v);
        public static implicit operator StyleColor(StyleKeyword keyword) => new StyleColor(keyword);
    }

    public struct StyleEnum<T> where T : struct, IConvertible
    {
        public T value { get; set; }
        public StyleKeyword keyword { get; set; }

        public StyleEnum(T v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleEnum(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
        public static implicit operator StyleEnum<T>(StyleKeyword keyword) => new StyleEnum<T>(keyword);

        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b)
            => a.keyword == b.keyword && EqualityComparer<T>.Default.Equals(a.value, b.value);
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !(a == b);
        public override bool Equals(object obj) => obj is StyleEnum<T> other && this == other;
        public override int GetHashCode() => value.GetHashCode() ^ keyword.GetHashCode();
        public override string ToString() => keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString();
    }

    public struct Background
    {
        public Texture2D texture { get; set; }
        public Sprite sprite { get; set; }
    }

    public struct StyleBackground
    {
        public Background value { get; set; }
        public StyleKeyword keyword { get; set; }

        public StyleBackground(Texture2D v) { value = new Background { texture = v }; keyword = StyleKeyword.Undefined; }
        public StyleBackground(Sprite v) { value = new Background { sprite = v }; keyword = StyleKeyword.Undefined; }
        public StyleBackground(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public static implicit operator StyleBackground(StyleKeyword keyword) => new StyleBackground(keyword);
    }

    public struct FontDefinition
    {
        public Font font { get; set; }

        public static FontDefinition FromFont(Font f) => new FontDefinition { font = f };
    }

    public struct StyleFontDefinition
    {
        public FontDefinition value { get; set; }
        public StyleKeyword keyword { get; set; }

        public StyleFontDefinition(FontDefinition f) { value = f; keyword = StyleKeyword.Undefined; }
        public StyleFontDefinition(StyleKeyword keyword) { value = default; this.keyword = keyword; }
    }

    public interface IStyle
    {
        StyleEnum<Align> alignSelf { get; set; }
        StyleColor backgroundColor { get; set; }
        StyleBackground backgroundImage { get; set; }
        StyleLength bottom { get; set; }
        StyleColor color { get; set; }
        StyleEnum<DisplayStyle> display { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleLength height { get; set; }
        StyleLength left { get; set; }
        StyleLength marginBottom { get; set; }
        StyleLength marginLeft { get; set; }
        StyleLength marginRight { get; set; }
        StyleLength marginTop { get; set; }
        StyleFloat opacity { get; set; }
        StyleEnum<Overflow> overflow { get; set; }
        StyleLength paddingBottom { get; set; }
        StyleLength paddingLeft { get; set; }
        StyleLength paddingRight { get; set; }
        StyleLength paddingTop { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleLength right { get; set; }
        StyleLength top { get; set; }
        StyleFontDefinition unityFontDefinition { get; set; }
        StyleEnum<Visibility> visibility { get; set; }
        StyleLength width { get; set; }
    }

    // The values set inline on one element; a value set to StyleKeyword.Null is removed again.
    internal class InlineStyle : IStyle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        T Get<T>(string name) => values.TryGetValue(name, out var v) ? (T)v : default;

        void Set(string name, object v, StyleKeyword keyword)
        {
            if (keyword == StyleKeyword.Null) values.Remove(name);
            else values[name] = v;
        }

        internal bool TryGet<T>(string name, out T v)
        {
            bool found = values.TryGetValue(name, out var o);
            v = found ? (T)o : default;
            return found;
        }

        StyleLength L([CallerMemberName] string n = null) => Get<StyleLength>(n);
        void L(StyleLength v, [CallerMemberName] string n = null) => Set(n, v, v.keyword);

        public StyleEnum<Align> alignSelf { get => Get<StyleEnum<Align>>(nameof(alignSelf)); set => Set(nameof(alignSelf), value, value.keyword); }
        public StyleColor backgroundColor { get => Get<StyleColor>(nameof(backgroundColor)); set => Set(nameof(backgroundColor), value, value.keyword); }
        public StyleBackground backgroundImage { get => Get<StyleBackground>(nameof(backgroundImage)); set => Set(nameof(backgroundImage), value, value.keyword); }
        public StyleColor color { get => Get<StyleColor>(nameof(color)); set => Set(nameof(color), value, value.keyword); }
        public StyleEnum<DisplayStyle> display { get => Get<StyleEnum<DisplayStyle>>(nameof(display)); set => Set(nameof(display), value, value.keyword); }
        public StyleFloat flexGrow { get => Get<StyleFloat>(nameof(flexGrow)); set => Set(nameof(flexGrow), value, value.keyword); }
        public StyleFloat opacity { get => Get<StyleFloat>(nameof(opacity)); set => Set(nameof(opacity), value, value.keyword); }
        public StyleEnum<Overflow> overflow { get => Get<StyleEnum<Overflow>>(nameof(overflow)); set => Set(nameof(overflow), value, value.keyword); }
        public StyleEnum<Position> position { get => Get<StyleEnum<Position>>(nameof(position)); set => Set(nameof(position), value, value.keyword); }
        public StyleFontDefinition unityFontDefinition { get => Get<StyleFontDefinition>(nameof(unityFontDefinition)); set => Set(nameof(unityFontDefinition), value, value.keyword); }
        public StyleEnum<Visibility> visibility { get => Get<StyleEnum<Visibility>>(nameof(visibility)); set => Set(nameof(visibility), value, value.keyword); }

        public StyleLength bottom { get => L(); set => L(value); }
        public StyleLength height { get => L(); set => L(value); }
        public StyleLength left { get => L(); set => L(value); }
        public StyleLength marginBottom { get => L(); set => L(value); }
        public StyleLength marginLeft { get => L(); set => L(value); }
        public StyleLength marginRight { get => L(); set => L(value); }
        public StyleLength marginTop { get => L(); set => L(value); }
        public StyleLength paddingBottom { get => L(); set => L(value); }
        public StyleLength paddingLeft { get => L(); set => L(value); }
        public StyleLength paddingRight { get => L(); set => L(value); }
        public StyleLength paddingTop { get => L(); set => L(value); }
        public StyleLength right { get => L(); set => L(value); }
        public StyleLength top { get => L(); set => L(value); }
        public StyleLength width { get => L(); set => L(value); }
    }

    public interface IResolvedStyle
    {
        DisplayStyle display { get; }
        float height { get; }
        float opacity { get; }
        Visibility visibility { get; }
        float width { get; }
    }

    // No layout runs: sizes read back the inline pixel values (NaN otherwise), the rest the inline
    // value or the default; visibility is inherited as in Unity.
    internal class ResolvedStyle : IResolvedStyle
    {
        readonly VisualElement element;

        internal ResolvedStyle(VisualElement element) { this.element = element; }

        float Pixels(string name)
        {
            var s = element.inline;
            if (s != null && s.TryGet(name, out StyleLength v) && v.keyword == StyleKeyword.Undefined && v.value.unit == LengthUnit.Pixel)
                return v.value.value;
            return float.NaN;
        }

        public float width => Pixels(nameof(width));
        public float height => Pixels(nameof(height));

        public DisplayStyle display
            => element.inline != null && element.inline.TryGet(nameof(display), out StyleEnum<DisplayStyle> v) && v.keyword == StyleKeyword.Undefined ? v.value : DisplayStyle.Flex;

        public float opacity
            => element.inline != null && element.inline.TryGet(nameof(opacity), out StyleFloat v) && v.keyword == StyleKeyword.Undefined ? v.value : 1f;

        public Visibility visibility
        {
            get
            {
                if (element.inline != null && element.inline.TryGet(nameof(visibility), out StyleEnum<Visibility> v) && v.keyword == StyleKeyword.Undefined)
                    return v.value;
                return element.parent != null ? element.parent.resolvedStyle.visibility : Visibility.Visible;
            }
        }
    }
}
