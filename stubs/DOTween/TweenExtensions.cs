// Stand-in for DOTween (DG.Tweening, tweening library, not on this machine): the control extension methods;
// on a null or killed tween they do nothing.
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        static bool usable(Tween t) => t != null && t.active && !t.isSequenced;

        public static T Play<T>(this T t) where T : Tween
        {
            if (usable(t))
                t.isPlaying = true;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (usable(t))
                t.isPlaying = false;
            return t;
        }

        public static bool IsPlaying(this Tween t) => usable(t) && t.isPlaying;

        public static void PlayForward(this Tween t)
        {
            if (!usable(t))
                return;
            t.isBackwards = false;
            t.isPlaying = true;
        }

        public static void PlayBackwards(this Tween t)
        {
            if (!usable(t))
                return;
            t.isBackwards = true;
            t.isPlaying = true;
        }

        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (!usable(t))
                return;
            t.delayComplete = true;
            t.isPlaying = andPlay;
            t.moveTo(to);
            if (andPlay && t.active && !t.complete)
                t.isPlaying = true;
        }

        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (usable(t))
                t.rewind(includeDelay);
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (!usable(t))
                return;
            if (complete && !t.infinite)
                t.moveTo(t.fullDuration);
            t.kill();
        }
    }
}
