// Stand-in for DOTween (DG.Tweening, tweening library, not on this machine): Sequence, a timeline of nested
// tweens, intervals and callbacks.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        struct Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
        }

        readonly List<Item> items = new List<Item>();
        float lastTime = -1;
        int lastLoop = -1;

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        internal void addTween(float at, Tween tween)
        {
            TweenManager.remove(tween);
            tween.isSequenced = true;
            tween.autoKill = false;
            tween.isPlaying = false;
            if (tween.loops < 0)
                tween.loops = 1;
            items.Add(new Item { at = at, tween = tween });
            duration = Math.Max(duration, at + tween.delay + tween.fullDuration);
        }

        internal void addCallback(float at, TweenCallback callback)
        {
            items.Add(new Item { at = at, callback = callback });
            duration = Math.Max(duration, at);
        }

        internal void addInterval(float interval)
        {
            duration += interval;
        }

        internal override void apply(int loopIndex, float loopPosition)
        {
            float time = easedProgress(loopIndex, loopPosition) * duration;
            if (loopIndex != lastLoop)
            {
                lastLoop = loopIndex;
                lastTime = -1;
            }
            float previous = lastTime;
            lastTime = time <= 0 ? -1 : time;
            foreach (var item in items.ToArray())
            {
                if (!active)
                    return;
                if (item.tween != null)
                {
                    if (time >= item.at || item.tween.startedUp)
                        item.tween.moveTo(time - item.at - item.tween.delay);
                }
                else if (item.at > previous && item.at <= time)
                    item.callback?.Invoke();
            }
        }

        internal override void killNested()
        {
            foreach (var item in items)
                item.tween?.kill();
        }
    }
}
