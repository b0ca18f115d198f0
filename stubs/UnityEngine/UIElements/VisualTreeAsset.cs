// Stand-in for UnityEngine.UIElements (Unity UI Toolkit, not on this machine): UXML documents and style sheets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    // Style sheets are placeholders: no USS is read or applied.
    public class StyleSheet : ScriptableObject
    {
    }

    public class VisualTreeAsset : ScriptableObject
    {
        [NonSerialized] XElement uxml;

        // Reads plain UXML: a UXML root holding elements with name, class, text, style and
        // picking-mode attributes. Element types this stand-in does not know become plain VisualElements.
        internal static VisualTreeAsset FromUxml(string name, string uxmlText)
        {
            var asset = new VisualTreeAsset { name = name };
            asset.uxml = XDocument.Parse(uxmlText.TrimStart((char)0xFEFF)).Root;
            return asset;
        }

        public TemplateContainer Instantiate()
        {
            var container = new TemplateContainer(name);
            CloneTree(container);
            return container;
        }

        public TemplateContainer CloneTree() => Instantiate();

        public void CloneTree(VisualElement target)
        {
            if (uxml == null) return;
            foreach (var child in uxml.Elements())
            {
                var e = Create(child);
                if (e != null) target.Add(e);
            }
        }

        static VisualElement Create(XElement x)
        {
            VisualElement e;
            switch (x.Name.LocalName)
            {
                case "Style":
                case "Template":
                    return null;
                case "Label": e = new Label(); break;
                case "Button": e = new Button(); break;
                case "TextField": e = new TextField(); break;
                case "IntegerField": e = new IntegerField(); break;
                case "Toggle": e = new Toggle(); break;
                case "Slider": e = new Slider(); break;
                case "DropdownField": e = new DropdownField(); break;
                case "ScrollView": e = new ScrollView(); break;
                default: e = new VisualElement(); break;
            }
            foreach (var a in x.Attributes())
            {
                string v = a.Value;
                switch (a.Name.LocalName)
                {
                    case "name": e.name = v; break;
                    case "class":
                        foreach (var c in v.Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                            e.AddToClassList(c);
                        break;
                    case "text":
                        if (e is TextElement t) t.text = v;
                        else if (e is Toggle tg) tg.text = v;
                        break;
                    case "picking-mode":
                        if (Enum.TryParse(v, true, out PickingMode pm)) e.pickingMode = pm;
                        break;
                    case "style": ApplyStyle(e.style, v); break;
                }
            }
            foreach (var child in x.Elements())
            {
                var c = Create(child);
                if (c != null) e.Add(c);
            }
            return e;
        }

        static void ApplyStyle(IStyle s, string text)
        {
            foreach (var decl in text.Split(';'))
            {
                int colon = decl.IndexOf(':');
                if (colon < 0) continue;
                string prop = decl.Substring(0, colon).Trim(), v = decl.Substring(colon + 1).Trim();
                switch (prop)
                {
                    case "display": s.display = v == "none" ? DisplayStyle.None : DisplayStyle.Flex; break;
                    case "visibility": s.visibility = v == "hidden" ? Visibility.Hidden : Visibility.Visible; break;
                    case "position": s.position = v == "absolute" ? Position.Absolute : Position.Relative; break;
                    case "overflow": s.overflow = v == "hidden" ? Overflow.Hidden : Overflow.Visible; break;
                    case "opacity": if (TryFloat(v, out float o)) s.opacity = o; break;
                    case "flex-grow": if (TryFloat(v, out float g)) s.flexGrow = g; break;
                    case "width": s.width = ParseLength(v); break;
                    case "height": s.height = ParseLength(v); break;
                    case "left": s.left = ParseLength(v); break;
                    case "right": s.right = ParseLength(v); break;
                    case "top": s.top = ParseLength(v); break;
                    case "bottom": s.bottom = ParseLength(v); break;
                    case "margin-left": s.marginLeft = ParseLength(v); break;
                    case "margin-right": s.marginRight = ParseLength(v); break;
                    case "margin-top": s.marginTop = ParseLength(v); break;
                    case "margin-bottom": s.marginBottom = ParseLength(v); break;
                    case "padding-left": s.paddingLeft = ParseLength(v); break;
                    case "padding-right": s.paddingRight = ParseLength(v); break;
                    case "padding-top": s.paddingTop = ParseLength(v); break;
                    case "padding-bottom": s.paddingBottom = ParseLength(v); break;
                }
            }
        }

        static bool TryFloat(string v, out float f) => float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out f);

        static StyleLength ParseLength(string v)
        {
            if (v == "auto") return StyleKeyword.Auto;
            if (v.EndsWith("%") && TryFloat(v.TrimEnd('%'), out float p)) return new Length(p, LengthUnit.Percent);
            if (TryFloat(v.EndsWith("px") ? v.Substring(0, v.Length - 2) : v, out float px)) return px;
            return StyleKeyword.Null;
        }
    }
}
