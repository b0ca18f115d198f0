// Stand-in for UnityEngine.UIElements (Unity UI Toolkit, not on this machine): element queries.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public struct UQueryBuilder<T> where T : VisualElement
    {
        readonly VisualElement root;
        readonly string name;
        readonly string className;
        readonly Func<T, bool> predicate;

        internal UQueryBuilder(VisualElement root, string name, string className, Func<T, bool> predicate)
        {
            this.root = root;
            this.name = name;
            this.className = className;
            this.predicate = predicate;
        }

        internal static bool Matches(VisualElement e, string name, string className)
            => e is T && (name == null || e.name == name) && (className == null || e.ClassListContains(className));

        public UQueryBuilder<T> Where(Func<T, bool> selectorPredicate)
        {
            var previous = predicate;
            return new UQueryBuilder<T>(root, name, className, previous == null ? selectorPredicate : e => previous(e) && selectorPredicate(e));
        }

        public UQueryState<T> Build() => new UQueryState<T>(ToList());

        public List<T> ToList()
        {
            var result = new List<T>();
            string n = name, c = className;
            var p = predicate;
            VisualElement.Visit(root, e =>
            {
                if (Matches(e, n, c) && (p == null || p((T)e))) result.Add((T)e);
                return true;
            });
            return result;
        }

        public T First()
        {
            T found = null;
            string n = name, c = className;
            var p = predicate;
            VisualElement.Visit(root, e =>
            {
                if (Matches(e, n, c) && (p == null || p((T)e))) found = (T)e;
                return found == null;
            });
            return found;
        }

        public T AtIndex(int index)
        {
            var all = ToList();
            return index >= 0 && index < all.Count ? all[index] : null;
        }
    }

    // Taken when built: removing elements while iterating it is safe.
    public struct UQueryState<T> : IEnumerable<T> where T : VisualElement
    {
        /// <summary>
        /// Elements added to or removed from the tree after Build are never seen through this list.
        /// Unity's UQueryState runs the search again each time it is enumerated.
        /// </summary>
        readonly List<T> matches;

        internal UQueryState(List<T> matches) { this.matches = matches; }

        public IEnumerator<T> GetEnumerator() => matches.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
