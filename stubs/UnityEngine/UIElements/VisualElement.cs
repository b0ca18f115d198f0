// Stand-in for UnityEngine.UIElements (Unity UI Toolkit, not on this machine): the element tree.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum PickingMode { Position, Ignore }

    public interface IPanel
    {
        FocusController focusController { get; }
    }

    public class FocusController
    {
        public Focusable focusedElement { get; internal set; }
    }

    internal class Panel : IPanel
    {
        public FocusController focusController { get; } = new FocusController();
    }

    public abstract class Focusable : CallbackEventHandler
    {
        public virtual bool focusable { get; set; }
        public int tabIndex { get; set; }

        public virtual void Focus() { }
    }

    public struct VisualElementStyleSheetSet
    {
        readonly VisualElement element;

        internal VisualElementStyleSheetSet(VisualElement element) { this.element = element; }

        /// <summary>
        /// The sheet is only added to a list, and none of its rules are applied. Unity applies a
        /// sheet's rules to the element and its descendants.
        /// </summary>
        public void Add(StyleSheet styleSheet) => element.styleSheetList.Add(styleSheet);
        public void Clear() => element.styleSheetList.Clear();
    }

    public abstract class UxmlFactory<TCreatedType> where TCreatedType : VisualElement, new()
    {
    }

    public class TemplateContainer : VisualElement
    {
        public TemplateContainer(string templateId) { name = templateId; }
    }

    public class VisualElement : Focusable
    {
        public class UxmlFactory : UxmlFactory<VisualElement> { }

        public struct Hierarchy
        {
            readonly VisualElement owner;

            internal Hierarchy(VisualElement owner) { this.owner = owner; }

            public IEnumerable<VisualElement> Children() => owner.childList;

            public void Add(VisualElement child) => Insert(owner.childList.Count, child);

            public void Insert(int index, VisualElement child)
            {
                if (child == null) throw new ArgumentException("Cannot add null child");
                if (child == owner) throw new ArgumentException("Cannot insert element as its own child");
                if (child.hierarchyParent == owner && owner.childList.IndexOf(child) < index) index--;
                // Moving an element between trees sends no AttachToPanelEvent or
                // DetachFromPanelEvent here. Unity sends these when an element joins or leaves a
                // panel.
                child.RemoveFromHierarchy();
                owner.childList.Insert(index, child);
                child.hierarchyParent = owner;
            }

            public void Remove(VisualElement child)
            {
                if (child == null || child.hierarchyParent != owner)
                    throw new ArgumentException("This VisualElement is not my child");
                RemoveAt(owner.childList.IndexOf(child));
            }

            public void RemoveAt(int index)
            {
                var child = owner.childList[index];
                owner.childList.RemoveAt(index);
                child.hierarchyParent = null;
            }

            public void Clear()
            {
                foreach (var child in owner.childList) child.hierarchyParent = null;
                owner.childList.Clear();
            }
        }

        internal readonly List<VisualElement> childList = new List<VisualElement>();
        internal readonly List<StyleSheet> styleSheetList = new List<StyleSheet>();
        readonly List<string> classList = new List<string>();
        internal VisualElement hierarchyParent;
        internal Panel ownPanel;
        InlineStyle inlineStyle;
        ResolvedStyle resolved;
        Scheduler scheduler;
        bool enabled = true;

        public VisualElement() { }

        public string name { get; set; }
        public PickingMode pickingMode { get; set; }
        public Action<MeshGenerationContext> generateVisualContent { get; set; }

        public Hierarchy hierarchy => new Hierarchy(this);
        public VisualElement parent => hierarchyParent;
        public virtual VisualElement contentContainer => this;

        public int childCount => contentContainer == this ? childList.Count : contentContainer.childCount;
        public VisualElement this[int index] => contentContainer == this ? childList[index] : contentContainer[index];
        public IEnumerable<VisualElement> Children() => contentContainer == this ? childList : contentContainer.Children();

        public void Add(VisualElement child)
        {
            if (contentContainer == this) hierarchy.Add(child);
            else contentContainer.Add(child);
        }

        public void Insert(int index, VisualElement element)
        {
            if (contentContainer == this) hierarchy.Insert(index, element);
            else contentContainer.Insert(index, element);
        }

        public void Remove(VisualElement element)
        {
            if (contentContainer == this) hierarchy.Remove(element);
            else contentContainer.Remove(element);
        }

        public void RemoveAt(int index)
        {
            if (contentContainer == this) hierarchy.RemoveAt(index);
            else contentContainer.RemoveAt(index);
        }

        public void Clear()
        {
            if (contentContainer == this) hierarchy.Clear();
            else contentContainer.Clear();
        }

        public void RemoveFromHierarchy()
        {
            if (hierarchyParent != null) hierarchyParent.hierarchy.Remove(this);
        }

        // classes
        public void AddToClassList(string className)
        {
            if (!classList.Contains(className)) classList.Add(className);
        }

        public void RemoveFromClassList(string className) => classList.Remove(className);

        public void EnableInClassList(string className, bool enable)
        {
            if (enable) AddToClassList(className);
            else RemoveFromClassList(className);
        }

        public bool ClassListContains(string cls) => classList.Contains(cls);
        public IEnumerable<string> GetClasses() => classList;

        // style
        public IStyle style => inlineStyle ??= new InlineStyle();
        public IResolvedStyle resolvedStyle => resolved ??= new ResolvedStyle(this);
        internal InlineStyle inline => inlineStyle;
        public VisualElementStyleSheetSet styleSheets => new VisualElementStyleSheetSet(this);

        public bool visible
        {
            get => resolvedStyle.visibility == Visibility.Visible;
            set => style.visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        internal bool displayed
        {
            get
            {
                for (var e = this; e != null; e = e.hierarchyParent)
                    if (e.resolvedStyle.display == DisplayStyle.None) return false;
                return visible;
            }
        }

        // enabled state
        public bool enabledSelf => enabled;
        public bool enabledInHierarchy => enabled && (hierarchyParent == null || hierarchyParent.enabledInHierarchy);
        /// <summary>
        /// Only the flag changes. Unity also adds or removes the unity-disabled class, which
        /// ClassListContains and GetClasses would then report.
        /// </summary>
        public void SetEnabled(bool value) => enabled = value;

        // panel and focus
        public IPanel panel
        {
            get
            {
                var e = this;
                while (e.hierarchyParent != null) e = e.hierarchyParent;
                return e.ownPanel;
            }
        }

        public override void Focus()
        {
            if (!focusable || !enabledInHierarchy || !displayed) return;
            var p = panel;
            // Focus is only recorded on the controller. No FocusOut, BlurEvent, FocusIn or
            // FocusEvent is sent, as Unity does when focus moves from one element to another.
            if (p != null) p.focusController.focusedElement = this;
        }

        // scheduling and drawing
        public IVisualElementScheduler schedule => scheduler ??= new Scheduler();
        /// <summary>
        /// This does nothing here. In Unity it makes the element redraw, which calls its
        /// generateVisualContent.
        /// </summary>
        public void MarkDirtyRepaint() { }

        // queries: depth first, pre-order, the element itself first
        public T Q<T>(string name = null, string className = null) where T : VisualElement
        {
            T found = null;
            Visit(this, e =>
            {
                if (found == null && UQueryBuilder<T>.Matches(e, name, className)) found = (T)e;
                return found == null;
            });
            return found;
        }

        public VisualElement Q(string name = null, string className = null) => Q<VisualElement>(name, className);

        public UQueryBuilder<T> Query<T>(string name = null, string className = null) where T : VisualElement
            => new UQueryBuilder<T>(this, name, className, null);

        internal static bool Visit(VisualElement e, Func<VisualElement, bool> visitor)
        {
            if (!visitor(e)) return false;
            for (int i = 0; i < e.childList.Count; i++)
                if (!Visit(e.childList[i], visitor)) return false;
            return true;
        }

        // events
        internal override VisualElement eventParent => hierarchyParent;
        internal override bool acceptsPointerEvents => enabledInHierarchy;
    }
}
