// Stand-in for DOTween (DG.Tweening, tweening library, not on this machine): TweenerCore, a tween of one value
// from a start to an end through a getter and a setter.
using System;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct, IPlugOptions
    {
        internal DOGetter<T1> getter;
        internal DOSetter<T1> setter;
        internal T2 startValue;
        internal T2 endValue;
        // Reads the start value from the getter when the tween starts (shortcuts tween from the current value).
        internal Func<T1, T2> startFromCurrent;
        internal Func<T2, T2, T2> adjustEnd;
        // Value at progress k (k may leave 0..1 with overshooting eases).
        internal Func<T2, T2, float, T1> evaluate;

        internal TweenerCore()
        {
        }

        internal override void startUp()
        {
            if (startFromCurrent != null)
                startValue = startFromCurrent(getter());
            if (adjustEnd != null)
                endValue = adjustEnd(startValue, endValue);
        }

        internal override void apply(int loopIndex, float loopPosition)
        {
            setter(evaluate(startValue, endValue, easedProgress(loopIndex, loopPosition)));
        }
    }
}
