// Stand-in for the screen, mouse and keyboard of Unity UI Toolkit (not on this machine): not a Unity API; the host's
// device for clicking, typing into and reading the documents that are shown.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine.UIElements
{
    public static class UIDevice
    {
        static readonly Regex richTextTag = new Regex("<[^>]*>");

        // The root of every enabled UIDocument, lowest sortingOrder first.
        public static IEnumerable<VisualElement> Roots()
            => UIDocument.enabledDocuments.ToArray().OrderBy(d => d.sortingOrder).Select(d => d.rootVisualElement);

        static IEnumerable<VisualElement> Displayed(VisualElement e)
        {
            if (e.resolvedStyle.display == DisplayStyle.None) yield break;
            if (e.visible) yield return e;
            foreach (var c in e.Children().ToArray())
                foreach (var d in Displayed(c)) yield return d;
        }

        static IEnumerable<VisualElement> DisplayedEnabled()
            => Roots().SelectMany(Displayed).Where(e => e.enabledInHierarchy);

        static string PlainText(VisualElement e)
        {
            string t = e is TextElement te ? te.text : e is Toggle tg ? tg.text : null;
            return t == null ? null : richTextTag.Replace(t, "").Trim();
        }

        static bool HandlesClick(VisualElement e)
        {
            for (var p = e; p != null; p = p.parent)
                if (p.HasCallback(typeof(MouseUpEvent)) || p.HasCallback(typeof(ClickEvent)) || p.HasCallback(typeof(PointerDownEvent)))
                    return true;
            return false;
        }

        // The first enabled, displayed element whose name or text is that (".class" for an icon without either),
        // preferring one that a click reaches; "A > B" is the first B after the element A, as a user picks the
        // Reset of one row.
        public static VisualElement FindClickable(string nameOrText)
        {
            var shown = DisplayedEnabled();
            int scope = nameOrText.LastIndexOf(" > ");
            if (scope >= 0)
            {
                var anchor = FindClickable(nameOrText.Substring(0, scope));
                shown = shown.SkipWhile(e => e != anchor).Skip(1);
                nameOrText = nameOrText.Substring(scope + 3);
            }
            var matches = shown.Where(e => e.name == nameOrText || PlainText(e) == nameOrText
                || (nameOrText.StartsWith('.') && e.ClassListContains(nameOrText.Substring(1)))).ToList();
            return matches.FirstOrDefault(HandlesClick) ?? matches.FirstOrDefault();
        }

        // What a key gives the focused element besides the key state: the arrows navigate, Return submits.
        public static void Key(KeyCode key)
        {
            var focused = Roots().Select(r => r.panel?.focusController.focusedElement).FirstOrDefault(f => f != null);
            if (focused == null) return;
            EventBase e = key switch
            {
                KeyCode.UpArrow => NavigationMoveEvent.GetPooled(NavigationMoveEvent.Direction.Up),
                KeyCode.DownArrow => NavigationMoveEvent.GetPooled(NavigationMoveEvent.Direction.Down),
                KeyCode.LeftArrow => NavigationMoveEvent.GetPooled(NavigationMoveEvent.Direction.Left),
                KeyCode.RightArrow => NavigationMoveEvent.GetPooled(NavigationMoveEvent.Direction.Right),
                KeyCode.Return => NavigationSubmitEvent.GetPooled(),
                _ => null,
            };
            if (e != null) focused.SendEvent(e);
        }

        // What a real click delivers: pointer down (focusing the element), mouse up, click; a Button's or
        // Toggle's own action runs on the mouse up. A disabled element gets nothing.
        public static void Click(VisualElement e)
        {
            if (e == null || !e.enabledInHierarchy) return;
            e.Focus();
            using (var down = PointerDownEvent.GetPooled()) e.SendEvent(down);
            using (var up = MouseUpEvent.GetPooled()) e.SendEvent(up);
            using (var click = ClickEvent.GetPooled()) e.SendEvent(click);
        }

        // "<field> <text>": enters the text into the first enabled, displayed field whose name or caption (the
        // label before it, as a user reads the screen) is <field>; false when there is none or the text is not
        // a value of it.
        public static bool Type(string fieldAndText)
        {
            string caption = null;
            var fields = new List<(VisualElement field, string caption)>();
            foreach (var e in DisplayedEnabled())
                if (e is Label) caption = PlainText(e);
                else if (e is ITypedInto) fields.Add((e, caption));
            for (int i = fieldAndText.IndexOf(' '); ; i = fieldAndText.IndexOf(' ', i + 1))
            {
                string name = i < 0 ? fieldAndText : fieldAndText.Substring(0, i);
                var field = fields.FirstOrDefault(f => f.field.name == name || f.caption == name).field;
                if (field != null)
                {
                    field.Focus();
                    return ((ITypedInto)field).TrySetText(i < 0 ? "" : fieldAndText.Substring(i + 1));
                }
                if (i < 0) return false;
            }
        }

        // The displayed tree, one line per element: indent, type, #name, .classes, "text", value, state.
        public static string Show()
        {
            var sb = new StringBuilder();
            foreach (var root in Roots()) Show(root, 0, sb);
            return sb.ToString();
        }

        static void Show(VisualElement e, int depth, StringBuilder sb)
        {
            if (e.resolvedStyle.display == DisplayStyle.None) return;
            sb.Append(' ', depth * 2).Append(e.GetType().Name);
            if (!string.IsNullOrEmpty(e.name)) sb.Append(" #").Append(e.name);
            foreach (var c in e.GetClasses()) sb.Append(" .").Append(c);
            string text = e is TextElement te ? te.text : e is Toggle tg ? tg.text : null;
            if (!string.IsNullOrEmpty(text)) sb.Append(" \"").Append(Escape(text)).Append('"');
            string value = FieldValue(e);
            if (value != null) sb.Append(" value=\"").Append(Escape(value)).Append('"');
            if (!e.enabledSelf) sb.Append(" [disabled]");
            if (!e.visible) sb.Append(" [hidden]");
            if (e.panel?.focusController.focusedElement == e) sb.Append(" [focused]");
            sb.Append('\n');
            foreach (var c in e.Children()) Show(c, depth + 1, sb);
        }

        static string FieldValue(VisualElement e) => e switch
        {
            BaseField<string> f => f.value ?? "",
            BaseField<bool> f => f.value ? "true" : "false",
            BaseField<int> f => f.value.ToString(System.Globalization.CultureInfo.InvariantCulture),
            BaseField<float> f => f.value.ToString(System.Globalization.CultureInfo.InvariantCulture),
            _ => null,
        };

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "").Replace("\"", "\\\"");
    }
}
