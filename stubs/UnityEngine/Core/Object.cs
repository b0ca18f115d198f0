// Stand-in for UnityEngine (Unity engine, not on this machine): the base of every engine object.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }

    public enum FindObjectsSortMode { None }

    public class Object
    {
        static int lastInstanceId;

        readonly int instanceId = System.Threading.Interlocked.Increment(ref lastInstanceId);
        string objectName = "";
        internal bool destroyed;

        public string name { get => getName(); set => setName(value); }

        internal virtual string getName() => objectName;
        internal virtual void setName(string value) => objectName = value;

        public int GetInstanceID() => instanceId;

        public override string ToString() => (destroyed ? "null" : name) + " (" + GetType().FullName + ")";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !alive(this);

        public override int GetHashCode() => instanceId;

        static bool alive(Object o) => (object)o != null && !o.destroyed;

        public static bool operator ==(Object x, Object y)
        {
            if ((object)x == null || (object)y == null || x.destroyed || y.destroyed)
                return !alive(x) && !alive(y) && ((object)x == null || (object)y == null || ReferenceEquals(x, y));
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => alive(exists);

        public static void Destroy(Object obj) => EngineHost.queueDestroy(obj);

        /// <summary>
        /// There is no allowDestroyingAssets flag here, and asset objects are destroyed like scene
        /// objects. Unity refuses to destroy an asset with DestroyImmediate unless that flag is
        /// true.
        /// </summary>
        public static void DestroyImmediate(Object obj) => EngineHost.destroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
                go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object
            => (T)Cloner.instantiate(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
            => (T)Cloner.instantiate(original, parent, false, null, null);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Cloner.instantiate(original, parent, worldPositionStays, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Cloner.instantiate(original, null, false, position, rotation);

        static IEnumerable<T> findAll<T>(bool includeInactive) where T : Object
        {
            foreach (var go in EngineHost.sceneObjects.ToArray())
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy))
                    continue;
                if (go is T g)
                    yield return g;
                foreach (var c in go.components.ToArray())
                    if (c is T t && !c.destroyed)
                        yield return t;
            }
        }

        static T first<T>(bool includeInactive) where T : Object
        {
            foreach (var t in findAll<T>(includeInactive))
                return t;
            return null;
        }

        static T[] all<T>(bool includeInactive) where T : Object => new List<T>(findAll<T>(includeInactive)).ToArray();

        public static T FindObjectOfType<T>() where T : Object => first<T>(false);
        public static T FindFirstObjectByType<T>() where T : Object => first<T>(false);
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
            => first<T>(findObjectsInactive == FindObjectsInactive.Include);
        public static T FindAnyObjectByType<T>() where T : Object => first<T>(false);
        public static T[] FindObjectsOfType<T>() where T : Object => all<T>(false);
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => all<T>(false);
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => all<T>(findObjectsInactive == FindObjectsInactive.Include);
    }
}
