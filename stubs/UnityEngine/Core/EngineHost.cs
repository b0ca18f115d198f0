// Stand-in for UnityEngine (Unity engine, not on this machine): not a Unity API; the host's handle on the engine
// stand-in (frame loop, object registry, message dispatch, deferred destroys, scene loads, input device).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal sealed class Messages
    {
        public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy;

        static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();

        static MethodInfo find(Type type, string name)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (m != null)
                    return m;
            }
            return null;
        }

        public static Messages of(Type type)
        {
            lock (cache)
            {
                if (!cache.TryGetValue(type, out var m))
                {
                    m = new Messages
                    {
                        Awake = find(type, "Awake"), OnEnable = find(type, "OnEnable"), Start = find(type, "Start"),
                        FixedUpdate = find(type, "FixedUpdate"), Update = find(type, "Update"), LateUpdate = find(type, "LateUpdate"),
                        OnDisable = find(type, "OnDisable"), OnDestroy = find(type, "OnDestroy")
                    };
                    cache[type] = m;
                }
                return m;
            }
        }
    }

    public static class EngineHost
    {
        public static string resourcesPath;
        public static Action<string> sceneBuilder;
        public static bool quitRequested;
        public static event Action frameTail;

        public static Vector2 mouseScrollDelta;
        public static Vector2 mouseDelta;

        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Camera> cameras = new List<Camera>();
        static readonly List<Object> destroyQueue = new List<Object>();
        internal static string pendingScene;
        internal static string activeSceneName = "";

        internal static readonly bool[] keysHeld = new bool[(int)KeyCode.Joystick8Button19 + 1];
        internal static readonly bool[] keysHeldLastFrame = new bool[keysHeld.Length];

        public static void SetKey(KeyCode key, bool down) => keysHeld[(int)key] = down;

        public static void RunFrame()
        {
            Time.beginFrame();
            // what the device's input destroyed between frames goes first, as Unity ends it in the frame of the input
            processDestroyQueue();
            var list = behaviours.ToArray();
            foreach (var b in list)
                if (ready(b) && !b.started)
                    start(b);
            foreach (var b in list)
                if (ready(b))
                {
                    start(b);
                    // FixedUpdate runs exactly once per frame here, unlike Unity, which runs it on
                    // the fixed timestep and so may call it zero or several times in one frame.
                    call(b, b.messages.FixedUpdate);
                }
            foreach (var b in list)
                if (ready(b))
                {
                    start(b);
                    call(b, b.messages.Update);
                }
            foreach (var b in list)
                if (ready(b))
                    call(b, b.messages.LateUpdate);
            if (frameTail != null)
                foreach (Action a in frameTail.GetInvocationList())
                    try { a(); }
                    catch (Exception e) { Debug.LogException(e); }

            Array.Copy(keysHeld, keysHeldLastFrame, keysHeld.Length);
            mouseScrollDelta = Vector2.zero;
            mouseDelta = Vector2.zero;

            processDestroyQueue();
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                loadScene(scene);
            }
            // Quitting destroys each root object without sending OnApplicationQuit, because
            // Messages never looks that message up; Unity sends it to all game objects before the
            // application quits.
            if (quitRequested)
                foreach (var go in sceneObjects.ToArray())
                    if (go.transform.parent == null)
                        destroyNow(go);
        }

        static bool ready(MonoBehaviour b) => !b.destroyed && b.awoken && b.enabledFlag && b.gameObjectRef.activeInHierarchy;

        static void start(MonoBehaviour b)
        {
            if (b.started)
                return;
            b.started = true;
            call(b, b.messages.Start);
        }

        static void call(MonoBehaviour b, MethodInfo m)
        {
            if (m == null)
                return;
            try
            {
                // The value a message returns is discarded. A Start declared as IEnumerator
                // therefore runs none of its body here, whereas Unity runs it as a coroutine.
                m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void componentAdded(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.messages = Messages.of(mb.GetType());
                behaviours.Add(mb);
            }
            else if (c is Collider col)
                colliders.Add(col);
            else if (c is Camera cam)
                cameras.Add(cam);
        }

        static void componentRemoved(Component c)
        {
            if (c is MonoBehaviour mb)
                behaviours.Remove(mb);
            else if (c is Collider col)
                colliders.Remove(col);
            else if (c is Camera cam)
                cameras.Remove(cam);
        }

        internal static void awaken(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.destroyed)
                return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                call(mb, mb.messages.Awake);
            }
            if (mb.enabledFlag && !mb.destroyed && mb.gameObjectRef.activeInHierarchy)
                callOnEnable(mb);
        }

        internal static void callOnEnable(MonoBehaviour mb)
        {
            if (mb.onEnableCalled)
                return;
            mb.onEnableCalled = true;
            call(mb, mb.messages.OnEnable);
        }

        internal static void callOnDisable(MonoBehaviour mb)
        {
            if (!mb.onEnableCalled)
                return;
            mb.onEnableCalled = false;
            call(mb, mb.messages.OnDisable);
        }

        internal static void activationChanged(GameObject go, bool nowActive)
        {
            if (go.destroyed || go.isAsset)
                return;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed)
                {
                    if (nowActive)
                        awaken(mb);
                    else
                        callOnDisable(mb);
                }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeFlag)
                    activationChanged(child.gameObject, nowActive);
        }

        internal static void queueDestroy(Object obj)
        {
            if ((object)obj != null && !obj.destroyed && !destroyQueue.Contains(obj))
                destroyQueue.Add(obj);
        }

        static void processDestroyQueue()
        {
            for (int i = 0; i < destroyQueue.Count; i++)
                destroyNow(destroyQueue[i]);
            destroyQueue.Clear();
        }

        internal static void destroyNow(Object obj)
        {
            if ((object)obj == null || obj.destroyed)
                return;
            if (obj is GameObject go)
            {
                disableAll(go);
                destroyMessages(go);
                go.transform.detachFromParent();
                markDestroyed(go);
            }
            else if (obj is Transform)
                Debug.LogError("Destroying the transform component is not allowed.");
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    callOnDisable(mb);
                    if (mb.awoken)
                        call(mb, mb.messages.OnDestroy);
                }
                c.gameObjectRef?.components.Remove(c);
                componentRemoved(c);
                c.destroyed = true;
            }
            else
                obj.destroyed = true;
        }

        static void disableAll(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb)
                    callOnDisable(mb);
            foreach (var child in go.transform.children.ToArray())
                disableAll(child.gameObject);
        }

        static void destroyMessages(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && mb.awoken)
                    call(mb, mb.messages.OnDestroy);
            foreach (var child in go.transform.children.ToArray())
                destroyMessages(child.gameObject);
        }

        static void markDestroyed(GameObject go)
        {
            go.destroyed = true;
            sceneObjects.Remove(go);
            foreach (var c in go.components)
            {
                componentRemoved(c);
                c.destroyed = true;
            }
            foreach (var child in go.transform.children)
                markDestroyed(child.gameObject);
        }

        static void loadScene(string name)
        {
            foreach (var go in sceneObjects.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.dontDestroyOnLoad)
                    destroyNow(go);
            activeSceneName = name;
            sceneBuilder?.Invoke(name);
        }
    }
}
