// Stand-in for UnityEngine (Unity engine, not on this machine): GameObject, the holder of components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        internal bool dontDestroyOnLoad;
        internal bool isAsset;

        public Transform transform { get; }
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag here. Unity throws when a tag is set that is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// No range check is made on the layer here, unlike Unity, which logs an error and rejects
        /// a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            transform = new Transform();
            attach(transform);
            if (!asset)
                EngineHost.sceneObjects.Add(this);
        }

        public bool activeSelf => activeFlag;

        public bool activeInHierarchy => activeFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeFlag == value)
                return;
            bool was = activeInHierarchy;
            activeFlag = value;
            if (was != activeInHierarchy)
                EngineHost.activationChanged(this, !was);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        internal void attach(Component c)
        {
            c.gameObjectRef = this;
            components.Add(c);
            EngineHost.componentAdded(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.required) == null)
                    AddComponent(req.required);
            var c = (Component)Activator.CreateInstance(componentType, true);
            Serializer.fillEmpty(c);
            attach(c);
            if (activeInHierarchy && c is Behaviour b)
                EngineHost.awaken(b);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T t)
                    return t;
            return default;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components)
                if (c is T t)
                    list.Add(t);
            return list.ToArray();
        }

        internal void collectInChildren<T>(bool includeInactive, List<T> results, bool firstOnly)
        {
            // activity counts inside the searched hierarchy: a copy kept under an inactive holder is still searched
            if (!includeInactive && !activeSelf)
                return;
            foreach (var c in components)
                if (c is T t)
                {
                    results.Add(t);
                    if (firstOnly)
                        return;
                }
            foreach (var child in transform.children)
            {
                child.gameObject.collectInChildren(includeInactive, results, firstOnly);
                if (firstOnly && results.Count > 0)
                    return;
            }
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            // The object's own components are returned even when the object is inactive. Unity's
            // GetComponentInChildren without includeInactive returns a component only from an
            // active GameObject.
            foreach (var c in components)
                if (c is T own)
                    return own;
            var list = new List<T>();
            collectInChildren(includeInactive, list, true);
            return list.Count > 0 ? list[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            collectInChildren(includeInactive, list, false);
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.components)
                        if (c is T found)
                            return found;
            return default;
        }

        public static GameObject Find(string name)
        {
            foreach (var go in EngineHost.sceneObjects)
            {
                if (go.destroyed || !go.activeInHierarchy)
                    continue;
                if (name.Contains('/'))
                {
                    string path = name.TrimStart('/');
                    int slash = path.IndexOf('/');
                    if (go.transform.parent == null && go.name == path.Substring(0, slash))
                    {
                        var found = go.transform.Find(path.Substring(slash + 1));
                        if (found != null && found.gameObject.activeInHierarchy)
                            return found.gameObject;
                    }
                }
                else if (go.name == name)
                    return go;
            }
            return null;
        }
    }
}
