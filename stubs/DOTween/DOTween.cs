// Stand-in for DOTween (DG.Tweening, tweening library, not on this machine): the DOTween entry points and the
// manager that advances every playing tween once a frame with UnityEngine.Time.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            var t = new TweenerCore<float, float, FloatOptions>
            {
                setter = setter,
                startValue = startValue,
                endValue = endValue,
                evaluate = (a, b, k) => a + (b - a) * k,
            };
            return TweenManager.add(t, duration);
        }

        public static Sequence Sequence()
        {
            return TweenManager.add(new Sequence(), 0);
        }
    }

    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;

        internal static T add<T>(T tween, float duration) where T : Tween
        {
            tween.duration = duration;
            tweens.Add(tween);
            if (!hooked)
            {
                hooked = true;
                EngineHost.frameTail += update;
            }
            return tween;
        }

        internal static void remove(Tween tween)
        {
            tweens.Remove(tween);
        }

        static void update()
        {
            float deltaTime = Time.deltaTime;
            foreach (var tween in tweens.ToArray())
            {
                if (!tween.active)
                    continue;
                if (tween.targetDestroyed)
                {
                    tween.kill();
                    continue;
                }
                try
                {
                    tween.update(deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
