// Stand-in for UnityEngine (Unity engine, not on this machine): Gradient and its keys.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    /// <summary>
    /// colorKeys and alphaKeys are plain fields here, so writing to an element of either array
    /// changes this gradient at once. In Unity they are properties whose getter returns a copy, so
    /// only assigning a whole array takes effect.
    /// </summary>
    [Serializable]
    public class Gradient
    {
        // A new gradient is plain white, as in the engine.
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        // Keys are blended linearly; before the first key and after the last one the end key holds.
        public Color Evaluate(float time)
        {
            Color c = EvaluateColor(time);
            c.a = EvaluateAlpha(time);
            return c;
        }

        private Color EvaluateColor(float time)
        {
            if (colorKeys == null || colorKeys.Length == 0) return Color.white;
            GradientColorKey[] keys = (GradientColorKey[])colorKeys.Clone();
            Array.Sort(keys, (p, q) => p.time.CompareTo(q.time));
            if (time <= keys[0].time) return keys[0].color;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    float span = keys[i].time - keys[i - 1].time;
                    float t = span > 0f ? (time - keys[i - 1].time) / span : 1f;
                    return Color.Lerp(keys[i - 1].color, keys[i].color, t);
                }
            }
            return keys[keys.Length - 1].color;
        }

        private float EvaluateAlpha(float time)
        {
            if (alphaKeys == null || alphaKeys.Length == 0) return 1f;
            GradientAlphaKey[] keys = (GradientAlphaKey[])alphaKeys.Clone();
            Array.Sort(keys, (p, q) => p.time.CompareTo(q.time));
            if (time <= keys[0].time) return keys[0].alpha;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    float span = keys[i].time - keys[i - 1].time;
                    float t = span > 0f ? (time - keys[i - 1].time) / span : 1f;
                    return Mathf.Lerp(keys[i - 1].alpha, keys[i].alpha, t);
                }
            }
            return keys[keys.Length - 1].alpha;
        }
    }
}
