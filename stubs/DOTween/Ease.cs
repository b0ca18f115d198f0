// Stand-in for DOTween (DG.Tweening, tweening library, not on this machine): the Ease values the game names (Unset is what an Ease field holds when nothing sets it) and their curves.
using System;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset,
        Linear,
        InQuad,
        OutQuad,
        InOutQuad,
        InElastic,
        InBounce,
    }

    internal static class EaseCurves
    {
        const float elasticPeriod = (float)(2 * Math.PI / 3);

        // t runs from 0 to 1; the result is 0 at t = 0 and 1 at t = 1 (it may overshoot between).
        internal static float evaluate(Ease ease, float t)
        {
            if (t <= 0) return 0;
            if (t >= 1) return 1;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                case Ease.Unset:
                case Ease.OutQuad: return 1 - (1 - t) * (1 - t);
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - pow(-2 * t + 2, 2) / 2;
                case Ease.InElastic: return -MathF.Pow(2, 10 * t - 10) * MathF.Sin((t * 10 - 10.75f) * elasticPeriod);
                case Ease.InBounce: return 1 - outBounce(1 - t);
                default: return t;
            }
        }

        static float pow(float x, int n)
        {
            float r = 1;
            for (int i = 0; i < n; i++)
                r *= x;
            return r;
        }

        static float outBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1 / d)
                return n * t * t;
            if (t < 2 / d)
            {
                t -= 1.5f / d;
                return n * t * t + 0.75f;
            }
            if (t < 2.5f / d)
            {
                t -= 2.25f / d;
                return n * t * t + 0.9375f;
            }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
