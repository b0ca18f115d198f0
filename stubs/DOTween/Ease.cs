// Stand-in for DOTween (DG.Tweening, tweening library, not on this machine): the Ease values and their curves.
using System;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset,
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        InQuart,
        OutQuart,
        InOutQuart,
        InQuint,
        OutQuint,
        InOutQuint,
        InExpo,
        OutExpo,
        InOutExpo,
        InCirc,
        OutCirc,
        InOutCirc,
        InElastic,
        OutElastic,
        InOutElastic,
        InBack,
        OutBack,
        InOutBack,
        InBounce,
        OutBounce,
        InOutBounce,
    }

    internal static class EaseCurves
    {
        const float back = 1.70158f;
        const float backInOut = back * 1.525f;
        const float elasticPeriod = (float)(2 * Math.PI / 3);
        const float elasticInOutPeriod = (float)(2 * Math.PI / 4.5);

        // t runs from 0 to 1; the result is 0 at t = 0 and 1 at t = 1 (it may overshoot between).
        internal static float evaluate(Ease ease, float t)
        {
            if (t <= 0) return 0;
            if (t >= 1) return 1;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - MathF.Cos(t * MathF.PI / 2);
                case Ease.OutSine: return MathF.Sin(t * MathF.PI / 2);
                case Ease.InOutSine: return -(MathF.Cos(MathF.PI * t) - 1) / 2;
                case Ease.InQuad: return t * t;
                case Ease.Unset:
                case Ease.OutQuad: return 1 - (1 - t) * (1 - t);
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - pow(-2 * t + 2, 2) / 2;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1 - pow(1 - t, 3);
                case Ease.InOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - pow(-2 * t + 2, 3) / 2;
                case Ease.InQuart: return pow(t, 4);
                case Ease.OutQuart: return 1 - pow(1 - t, 4);
                case Ease.InOutQuart: return t < 0.5f ? 8 * pow(t, 4) : 1 - pow(-2 * t + 2, 4) / 2;
                case Ease.InQuint: return pow(t, 5);
                case Ease.OutQuint: return 1 - pow(1 - t, 5);
                case Ease.InOutQuint: return t < 0.5f ? 16 * pow(t, 5) : 1 - pow(-2 * t + 2, 5) / 2;
                case Ease.InExpo: return MathF.Pow(2, 10 * t - 10);
                case Ease.OutExpo: return 1 - MathF.Pow(2, -10 * t);
                case Ease.InOutExpo: return t < 0.5f ? MathF.Pow(2, 20 * t - 10) / 2 : (2 - MathF.Pow(2, -20 * t + 10)) / 2;
                case Ease.InCirc: return 1 - MathF.Sqrt(1 - t * t);
                case Ease.OutCirc: return MathF.Sqrt(1 - (t - 1) * (t - 1));
                case Ease.InOutCirc:
                    return t < 0.5f
                        ? (1 - MathF.Sqrt(1 - 4 * t * t)) / 2
                        : (MathF.Sqrt(1 - (-2 * t + 2) * (-2 * t + 2)) + 1) / 2;
                case Ease.InElastic: return -MathF.Pow(2, 10 * t - 10) * MathF.Sin((t * 10 - 10.75f) * elasticPeriod);
                case Ease.OutElastic: return MathF.Pow(2, -10 * t) * MathF.Sin((t * 10 - 0.75f) * elasticPeriod) + 1;
                case Ease.InOutElastic:
                    return t < 0.5f
                        ? -(MathF.Pow(2, 20 * t - 10) * MathF.Sin((20 * t - 11.125f) * elasticInOutPeriod)) / 2
                        : MathF.Pow(2, -20 * t + 10) * MathF.Sin((20 * t - 11.125f) * elasticInOutPeriod) / 2 + 1;
                case Ease.InBack: return (back + 1) * t * t * t - back * t * t;
                case Ease.OutBack: return 1 + (back + 1) * pow(t - 1, 3) + back * pow(t - 1, 2);
                case Ease.InOutBack:
                    return t < 0.5f
                        ? pow(2 * t, 2) * ((backInOut + 1) * 2 * t - backInOut) / 2
                        : (pow(2 * t - 2, 2) * ((backInOut + 1) * (t * 2 - 2) + backInOut) + 2) / 2;
                case Ease.InBounce: return 1 - outBounce(1 - t);
                case Ease.OutBounce: return outBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1 - outBounce(1 - 2 * t)) / 2 : (1 + outBounce(2 * t - 1)) / 2;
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
