// Stand-in for UnityEngine.UIElements (Unity UI Toolkit, not on this machine): scheduled items, run on frame time.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action updateEvent);
    }

    public interface IVisualElementScheduledItem
    {
        VisualElement element { get; }
        bool isActive { get; }
        IVisualElementScheduledItem StartingIn(long delayMs);
        IVisualElementScheduledItem Every(long intervalMs);
        IVisualElementScheduledItem Until(Func<bool> stopCondition);
        void ExecuteLater(long delayMs);
        void Pause();
        void Resume();
    }

    internal class Scheduler : IVisualElementScheduler
    {
        static readonly List<ScheduledItem> items = new List<ScheduledItem>();
        static bool hooked;

        readonly VisualElement element;

        internal Scheduler(VisualElement element) { this.element = element; }

        internal static long nowMs => (long)(Time.unscaledTime * 1000.0);

        public IVisualElementScheduledItem Execute(Action updateEvent)
        {
            var item = new ScheduledItem(element, updateEvent);
            item.Resume();
            return item;
        }

        internal static void Add(ScheduledItem item)
        {
            if (!hooked)
            {
                hooked = true;
                EngineHost.frameTail += Tick;
            }
            if (!items.Contains(item)) items.Add(item);
        }

        internal static void Remove(ScheduledItem item) => items.Remove(item);

        // Runs the due items once per frame, after LateUpdate.
        static void Tick()
        {
            long now = nowMs;
            foreach (var item in items.ToArray())
                if (item.isActive) item.RunIfDue(now);
        }
    }

    internal class ScheduledItem : IVisualElementScheduledItem
    {
        readonly Action action;
        long startMs;
        long delayMs;
        long intervalMs;
        long lastRunMs = -1;
        Func<bool> until;

        internal ScheduledItem(VisualElement element, Action action)
        {
            this.element = element;
            this.action = action;
        }

        public VisualElement element { get; }
        public bool isActive { get; private set; }

        public IVisualElementScheduledItem StartingIn(long delayMs)
        {
            this.delayMs = delayMs;
            return this;
        }

        public IVisualElementScheduledItem Every(long intervalMs)
        {
            this.intervalMs = intervalMs;
            return this;
        }

        public IVisualElementScheduledItem Until(Func<bool> stopCondition)
        {
            until = stopCondition;
            return this;
        }

        public void ExecuteLater(long delayMs)
        {
            this.delayMs = delayMs;
            Resume();
        }

        public void Pause()
        {
            isActive = false;
            Scheduler.Remove(this);
        }

        public void Resume()
        {
            startMs = Scheduler.nowMs;
            lastRunMs = -1;
            isActive = true;
            Scheduler.Add(this);
        }

        internal void RunIfDue(long now)
        {
            if (now - startMs < delayMs) return;
            if (lastRunMs >= 0 && now - lastRunMs < intervalMs) return;
            if (until != null && until())
            {
                Pause();
                return;
            }
            lastRunMs = now;
            try { action(); }
            catch (Exception ex) { Debug.LogException(ex); }
            if (intervalMs <= 0 && isActive && lastRunMs == now) Pause();
        }
    }
}
