// Stand-in for UnityEngine.UIElements (Unity UI Toolkit, not on this machine): events and their dispatch.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Only the bubble-up path exists here: there is no TrickleDown.TrickleDown value, and
    /// SendEvent never runs ancestors' callbacks before the target's. Unity first runs callbacks
    /// registered for trickle-down on the way from the root to the target.
    /// </summary>
    public enum TrickleDown { NoTrickleDown }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public interface IEventHandler
    {
    }

    public abstract class CallbackEventHandler : IEventHandler
    {
        struct Registration
        {
            public Type eventType;
            public Delegate callback;
            public Action<EventBase> invoke;
        }

        List<Registration> callbacks;

        internal virtual VisualElement eventParent => null;
        internal virtual bool acceptsPointerEvents => true;

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            callbacks ??= new List<Registration>();
            foreach (var r in callbacks)
                if (r.eventType == typeof(TEventType) && Equals(r.callback, callback)) return;
            callbacks.Add(new Registration { eventType = typeof(TEventType), callback = callback, invoke = e => callback((TEventType)e) });
        }

        internal bool HasCallback(Type eventType)
        {
            if (callbacks != null)
                foreach (var r in callbacks)
                    if (r.eventType == eventType) return true;
            return false;
        }

        // Delivers to the target, then bubbles to the ancestors.
        public void SendEvent(EventBase e)
        {
            if (e.pointerEvent && !acceptsPointerEvents) return;
            e.target = this;
            var path = new List<CallbackEventHandler>();
            for (var p = eventParent; p != null; p = p.eventParent) path.Add(p);

            Invoke(e);
            if (e.propagatesUp)
                for (int i = 0; i < path.Count && !e.isPropagationStopped; i++)
                    path[i].Invoke(e);
        }

        void Invoke(EventBase e)
        {
            if (callbacks == null) return;
            var type = e.GetType();
            foreach (var r in callbacks.ToArray())
            {
                if (r.eventType != type) continue;
                try { r.invoke(e); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }
    }

    public abstract class EventBase : IDisposable
    {
        public IEventHandler target { get; internal set; }
        public bool isPropagationStopped { get; private set; }

        internal virtual bool propagatesUp => true;
        internal virtual bool pointerEvent => false;

        public void StopPropagation() => isPropagationStopped = true;
        public void Dispose() { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        /// <summary>
        /// GetPooled always makes a new event, and Dispose does nothing. Unity takes events from a
        /// pool and returns them to it on Dispose.
        /// </summary>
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
        public enum Direction { Left, Up, Right, Down }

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
        /// <summary>
        /// Only the new value is carried; Unity's ChangeEvent also has previousValue.
        /// </summary>
        public T newValue { get; internal set; }
    }

    public interface INotifyValueChanged<T>
    {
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
