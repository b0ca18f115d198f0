// Stand-in for UnityEngine.UIElements (Unity UI Toolkit, not on this machine): inline styles, resolved styles, style values.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex, None }
    public enum Visibility { Visible, Hidden }
    public enum Position { Relative, Absolute }
    public enum Overflow { Hidden }
    public enum Align { FlexStart }
    public enum LengthUnit { Pixel, Percent }

    public struct Length
    {
        public float value { get; }
        public LengthUnit unit { get; }

        public Length(float value, LengthUnit unit) { this.value = value; this.unit = unit; }
    }

    public struct StyleLength
    {
        public Length value { get; }

        public StyleLength(float v) : this(new Length(v, LengthUnit.Pixel)) { }
        public StyleLength(Length v) { value = v; }

        public static implicit operator StyleLength(float v) => new StyleLength(v);
        public static implicit operator StyleLength(Length v) => new StyleLength(v);
    }

    public struct StyleFloat
    {
        public float value { get; }

        public StyleFloat(float v) { value = v; }

        public static implicit operator StyleFloat(float v) => new StyleFloat(v);
    }

    public struct StyleColor
    {
        public Color value { get; }

        public StyleColor(Color v) { value = v; }

        public static implicit operator StyleColor(Color v) => new StyleColor(v);
    }

    public struct StyleEnum<T> where T : struct, IConvertible
    {
        public T value { get; }

        public StyleEnum(T v) { value = v; }

        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);

        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => EqualityComparer<T>.Default.Equals(a.value, b.value);
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !(a == b);
        public override bool Equals(object obj) => obj is StyleEnum<T> other && this == other;
        public override int GetHashCode() => value.GetHashCode();
    }

    public struct Background
    {
        public Texture2D texture { get; set; }
        public Sprite sprite { get; set; }
    }

    public struct StyleBackground
    {
        public Background value { get; }

        public StyleBackground(Texture2D v) { value = new Background { texture = v }; }
        public StyleBackground(Sprite v) { value = new Background { sprite = v }; }
    }

    public struct FontDefinition
    {
        public Font font { get; set; }

        public static FontDefinition FromFont(Font f) => new FontDefinition { font = f };
    }

    public struct StyleFontDefinition
    {
        public FontDefinition value { get; }

        public StyleFontDefinition(FontDefinition f) { value = f; }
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

    // The values set inline on one element.
    internal class InlineStyle : IStyle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// An unset property reads as the struct's default: for example, a zero pixel length, the
        /// first enum value or a clear color. These style structs carry no keyword. Unity reports
        /// an unset inline property with StyleKeyword.Null.
        /// </summary>
        T Get<T>([CallerMemberName] string name = null) => values.TryGetValue(name, out var v) ? (T)v : default;
        void Set(object v, [CallerMemberName] string name = null) => values[name] = v;

        internal bool TryGet<T>(string name, out T v)
        {
            bool found = values.TryGetValue(name, out var o);
            v = found ? (T)o : default;
            return found;
        }

        public StyleEnum<Align> alignSelf { get => Get<StyleEnum<Align>>(); set => Set(value); }
        public StyleColor backgroundColor { get => Get<StyleColor>(); set => Set(value); }
        public StyleBackground backgroundImage { get => Get<StyleBackground>(); set => Set(value); }
        public StyleColor color { get => Get<StyleColor>(); set => Set(value); }
        public StyleEnum<DisplayStyle> display { get => Get<StyleEnum<DisplayStyle>>(); set => Set(value); }
        public StyleFloat flexGrow { get => Get<StyleFloat>(); set => Set(value); }
        public StyleFloat opacity { get => Get<StyleFloat>(); set => Set(value); }
        public StyleEnum<Overflow> overflow { get => Get<StyleEnum<Overflow>>(); set => Set(value); }
        public StyleEnum<Position> position { get => Get<StyleEnum<Position>>(); set => Set(value); }
        public StyleFontDefinition unityFontDefinition { get => Get<StyleFontDefinition>(); set => Set(value); }
        public StyleEnum<Visibility> visibility { get => Get<StyleEnum<Visibility>>(); set => Set(value); }

        public StyleLength bottom { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength height { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength left { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength marginBottom { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength marginLeft { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength marginRight { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength marginTop { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength paddingBottom { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength paddingLeft { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength paddingRight { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength paddingTop { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength right { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength top { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength width { get => Get<StyleLength>(); set => Set(value); }
    }

    public interface IResolvedStyle
    {
        DisplayStyle display { get; }
        float height { get; }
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
            if (s != null && s.TryGet(name, out StyleLength v) && v.value.unit == LengthUnit.Pixel)
                return v.value.value;
            return float.NaN;
        }

        public float width => Pixels(nameof(width));
        public float height => Pixels(nameof(height));

        /// <summary>
        /// Only inline values count here, because style sheets and USS classes never reach the
        /// resolved style. In Unity, a sheet rule such as display: none also hides the element.
        /// </summary>
        public DisplayStyle display
            => element.inline != null && element.inline.TryGet(nameof(display), out StyleEnum<DisplayStyle> v) ? v.value : DisplayStyle.Flex;

        public Visibility visibility
        {
            get
            {
                if (element.inline != null && element.inline.TryGet(nameof(visibility), out StyleEnum<Visibility> v))
                    return v.value;
                return element.parent != null ? element.parent.resolvedStyle.visibility : Visibility.Visible;
            }
        }
    }
}
