// Stand-in for UnityEngine (Unity engine, not on this machine): Component, Behaviour, MonoBehaviour, ScriptableObject.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectRef;

        public GameObject gameObject => gameObjectRef;
        public Transform transform => gameObjectRef?.transform;

        internal override string getName() => gameObjectRef != null ? gameObjectRef.name : base.getName();
        internal override void setName(string value)
        {
            if (gameObjectRef != null)
                gameObjectRef.name = value;
            else
                base.setName(value);
        }

        public Component GetComponent(Type type) => gameObjectRef.GetComponent(type);
        public T GetComponent<T>() => gameObjectRef.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObjectRef.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObjectRef.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObjectRef.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObjectRef.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        internal bool awoken;
        internal bool started;
        internal bool onEnableCalled;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value)
                    return;
                enabledFlag = value;
                if (this is MonoBehaviour mb && gameObjectRef != null && awoken && gameObjectRef.activeInHierarchy)
                {
                    if (value)
                        EngineHost.callOnEnable(mb);
                    else
                        EngineHost.callOnDisable(mb);
                }
            }
        }

        public bool isActiveAndEnabled => enabledFlag && gameObjectRef != null && gameObjectRef.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal Messages messages;
    }

    public class ScriptableObject : Object
    {
    }
}
