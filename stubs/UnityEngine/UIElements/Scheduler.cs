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
        IVisualElementScheduledItem StartingIn(long delayMs);
        IVisualElementScheduledItem Every(long intervalMs);
    }

    internal class Scheduler : IVisualElementScheduler
    {
        /// <summary>
        /// Items are kept in one static list and run whether or not their element is on a panel.
        /// Unity runs an element's scheduled items only while that element is attached to a panel.
        /// </summary>
        static readonly List<ScheduledItem> items = new List<ScheduledItem>();
        static bool hooked;

        internal static long nowMs => (long)(Time.unscaledTime * 1000.0);

        public IVisualElementScheduledItem Execute(Action updateEvent)
        {
            var item = new ScheduledItem(updateEvent);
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

        internal ScheduledItem(Action action) { this.action = action; }

        internal bool isActive { get; private set; }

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

        internal void Pause()
        {
            isActive = false;
            Scheduler.Remove(this);
        }

        internal void Resume()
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
            lastRunMs = now;
            try { action(); }
            catch (Exception ex) { Debug.LogException(ex); }
            if (intervalMs <= 0 && isActive && lastRunMs == now) Pause();
        }
    }
}
