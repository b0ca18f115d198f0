// Stand-in for DOTween (DG.Tweening, tweening library, not on this machine): the shortcut tweens on Unity
// components that the game calls.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public enum ShakeRandomnessMode
    {
        Full,
    }

    public static class ShortcutExtensions
    {
        static Vector3 lerp(Vector3 a, Vector3 b, float k, bool snapping)
        {
            var v = new Vector3(a.x + (b.x - a.x) * k, a.y + (b.y - a.y) * k, a.z + (b.z - a.z) * k);
            return snapping ? new Vector3(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z)) : v;
        }

        static TweenerCore<Vector3, Vector3, VectorOptions> vectorTween(Transform target, DOGetter<Vector3> getter,
            DOSetter<Vector3> setter, Vector3 endValue, float duration, bool snapping)
        {
            var t = new TweenerCore<Vector3, Vector3, VectorOptions>
            {
                target = target,
                getter = getter,
                setter = setter,
                endValue = endValue,
                startFromCurrent = v => v,
                evaluate = (a, b, k) => lerp(a, b, k, snapping),
            };
            return TweenManager.add(t, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return vectorTween(target, () => target.position, v => target.position = v, endValue, duration, false);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping)
        {
            return vectorTween(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return vectorTween(target, () => target.localScale, v => target.localScale = v, endValue, duration, false);
        }

        // Turns by the shortest way on each axis, from the rotation the transform has when the tween starts.
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration)
        {
            var t = new TweenerCore<Quaternion, Vector3, QuaternionOptions>
            {
                target = target,
                getter = () => target.rotation,
                setter = q => target.rotation = q,
                endValue = endValue,
                startFromCurrent = q => q.eulerAngles,
                adjustEnd = (a, b) => new Vector3(a.x + shortest(b.x - a.x), a.y + shortest(b.y - a.y), a.z + shortest(b.z - a.z)),
                evaluate = (a, b, k) => Quaternion.Euler(lerp(a, b, k, false)),
            };
            return TweenManager.add(t, duration);
        }

        static float shortest(float degrees)
        {
            degrees %= 360;
            if (degrees > 180)
                degrees -= 360;
            if (degrees < -180)
                degrees += 360;
            return degrees;
        }

        /// <summary>
        /// randomnessMode is ignored here: this stub's ShakeRandomnessMode has only Full, and its
        /// offsets are always fully random, whereas DOTween also offers a Harmonic mode.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato,
            float randomness, bool snapping, bool fadeOut, ShakeRandomnessMode randomnessMode)
        {
            var shake = new ShakeTweener(target, strength, vibrato, randomness, snapping, fadeOut);
            shake.easeType = Ease.Linear;
            return TweenManager.add(shake, duration);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Light target, Color endValue, float duration)
        {
            var t = new TweenerCore<Color, Color, ColorOptions>
            {
                target = target,
                getter = () => target.color,
                setter = c => target.color = c,
                endValue = endValue,
                startFromCurrent = c => c,
                evaluate = (a, b, k) => new Color(a.r + (b.r - a.r) * k, a.g + (b.g - a.g) * k, a.b + (b.b - a.b) * k, a.a + (b.a - a.a) * k),
            };
            return TweenManager.add(t, duration);
        }

        // Moves through random offsets around the start position (fewer and smaller towards the end when fadeOut
        // is set) and ends back on it.
        sealed class ShakeTweener : Tweener
        {
            readonly Transform transform;
            readonly Vector3 strength;
            readonly int vibrato;
            readonly float randomness;
            readonly bool snapping;
            readonly bool fadeOut;
            Vector3 origin;
            Vector3[] offsets;

            internal ShakeTweener(Transform transform, Vector3 strength, int vibrato, float randomness, bool snapping,
                bool fadeOut)
            {
                target = transform;
                this.transform = transform;
                this.strength = strength;
                this.vibrato = vibrato;
                this.randomness = randomness;
                this.snapping = snapping;
                this.fadeOut = fadeOut;
            }

            internal override void startUp()
            {
                // This stub shakes transform.position in world space, whereas DOTween's
                // DOShakePosition on a Transform shakes localPosition. The two differ whenever the
                // transform's parent is moved, rotated or scaled.
                origin = transform.position;
                int count = Math.Max(2, (int)(vibrato * duration));
                offsets = new Vector3[count];
                var direction = randomDirection();
                float blend = Math.Clamp(randomness, 0, 180) / 180;
                for (int i = 0; i < count - 1; i++)
                {
                    float fade = fadeOut ? 1 - i / (float)(count - 1) : 1;
                    var random = randomDirection();
                    var back = new Vector3(-direction.x, -direction.y, -direction.z);
                    direction = normalize(lerp(back, random, blend, false));
                    offsets[i] = new Vector3(direction.x * strength.x, direction.y * strength.y, direction.z * strength.z) * fade;
                }
                offsets[count - 1] = Vector3.zero;
            }

            static Vector3 randomDirection()
            {
                return normalize(new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)));
            }

            static Vector3 normalize(Vector3 v)
            {
                float length = MathF.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
                return length > 1e-5f ? new Vector3(v.x / length, v.y / length, v.z / length) : new Vector3(0, 1, 0);
            }

            internal override void apply(int loopIndex, float loopPosition)
            {
                float k = Math.Clamp(easedProgress(loopIndex, loopPosition), 0, 1) * offsets.Length;
                int segment = Math.Min((int)k, offsets.Length - 1);
                var from = segment == 0 ? Vector3.zero : offsets[segment - 1];
                var offset = lerp(from, offsets[segment], k - segment, false);
                transform.position = lerp(origin, origin + offset, 1, snapping);
            }
        }
    }
}
