// Stand-in for UnityEngine.UIElements (Unity UI Toolkit, not on this machine): events and their dispatch.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum TrickleDown { NoTrickleDown = 0, TrickleDown = 1 }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public interface IEventHandler
    {
        void SendEvent(EventBase e);
    }

    public abstract class CallbackEventHandler : IEventHandler
    {
        struct Registration
        {
            public Type eventType;
            public Delegate callback;
            public Action<EventBase> invoke;
            public bool trickleDown;
        }

        List<Registration> callbacks;

        internal virtual VisualElement eventParent => null;
        internal virtual bool acceptsPointerEvents => true;

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            callbacks ??= new List<Registration>();
            bool trickle = useTrickleDown == TrickleDown.TrickleDown;
            foreach (var r in callbacks)
                if (r.eventType == typeof(TEventType) && r.trickleDown == trickle && Equals(r.callback, callback)) return;
            callbacks.Add(new Registration { eventType = typeof(TEventType), callback = callback, invoke = e => callback((TEventType)e), trickleDown = trickle });
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            if (callbacks == null) return;
            bool trickle = useTrickleDown == TrickleDown.TrickleDown;
            callbacks.RemoveAll(r => r.eventType == typeof(TEventType) && r.trickleDown == trickle && Equals(r.callback, callback));
        }

        internal bool HasCallback(Type eventType)
        {
            if (callbacks != null)
                foreach (var r in callbacks)
                    if (r.eventType == eventType) return true;
            return false;
        }

        // Delivers to the target (trickle-down callbacks along the way), then bubbles to the ancestors.
        public void SendEvent(EventBase e)
        {
            if (e.pointerEvent && !acceptsPointerEvents) return;
            e.target = this;
            var path = new List<CallbackEventHandler>();
            for (var p = eventParent; p != null; p = p.eventParent) path.Add(p);

            if (e.tricklesDown)
                for (int i = path.Count - 1; i >= 0 && !e.isPropagationStopped; i--)
                    path[i].Invoke(e, true, false);
            if (!e.isPropagationStopped) Invoke(e, true, true);
            if (e.bubbles)
                for (int i = 0; i < path.Count && !e.isPropagationStopped; i++)
                    path[i].Invoke(e, false, true);
            e.currentTarget = null;
        }

        void Invoke(EventBase e, bool trickle, bool bubble)
        {
            if (callbacks == null) return;
            e.currentTarget = this;
            var type = e.GetType();
            foreach (var r in callbacks.ToArray())
            {
                if (r.eventType != type || (r.trickleDown ? !trickle : !bubble)) continue;
                try { r.invoke(e); }
                catch (Exception ex) { Debug.LogException(ex); }
                if (e.isImmediatePropagationStopped) return;
            }
        }
    }

    public abstract class EventBase : IDisposable
    {
        public IEventHandler target { get; set; }
        public IEventHandler currentTarget { get; internal set; }
        public bool isPropagationStopped { get; private set; }
        public bool isImmediatePropagationStopped { get; private set; }
        public bool isDefaultPrevented { get; private set; }
        public bool bubbles => propagatesUp;
        public bool tricklesDown => propagatesUp;

        internal virtual bool propagatesUp => true;
        internal virtual bool pointerEvent => false;

        public void StopPropagation() => isPropagationStopped = true;

        public void StopImmediatePropagation()
        {
            isPropagationStopped = true;
            isImmediatePropagationStopped = true;
        }

        public void PreventDefault() => isDefaultPrevented = true;
        public void Dispose() { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        public static T GetPooled() => new T();
    }

    public class MouseUpEvent : EventBase<MouseUpEvent>
    {
        internal override bool pointerEvent => true;
    }

    public class ClickEvent : EventBase<ClickEvent>
    {
        internal override bool pointerEvent => true;
    }

    public class PointerDownEvent : EventBase<PointerDownEvent>
    {
        internal override bool pointerEvent => true;
    }

    public class WheelEvent : EventBase<WheelEvent>
    {
        internal override bool pointerEvent => true;
    }

    public class NavigationMoveEvent : EventBase<NavigationMoveEvent>
    {
        public enum Direction { None = 0, Left = 1, Up = 2, Right = 3, Down = 4, Next = 5, Previous = 6 }

        public Direction direction { get; private set; }

        public static NavigationMoveEvent GetPooled(Direction direction)
        {
            var e = GetPooled();
            e.direction = direction;
            return e;
        }
    }

    public class NavigationSubmitEvent : EventBase<NavigationSubmitEvent> { }

    public class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        internal override bool propagatesUp => false;
    }

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T previousValue { get; private set; }
        public T newValue { get; private set; }

        public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
        {
            var e = GetPooled();
            e.previousValue = previousValue;
            e.newValue = newValue;
            return e;
        }
    }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (control is not CallbackEventHandler handler) return false;
            handler.RegisterCallback(callback);
            return true;
        }
    }
}
