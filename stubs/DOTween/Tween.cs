// Stand-in for DOTween (DG.Tweening, tweening library, not on this machine): Tween and Tweener, the timeline
// every tween shares (delay, loops, direction, completion and callbacks).
using System;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum LoopType
    {
        Restart,
        Yoyo,
    }

    public abstract class Tween
    {
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal float delay;
        internal float elapsedDelay;
        internal bool delayComplete;
        internal Ease easeType = Ease.OutQuad;
        internal bool autoKill = true;
        internal bool active = true;
        internal bool isPlaying = true;
        internal bool isBackwards;
        internal bool isSequenced;
        internal bool startedUp;
        internal bool complete;
        internal float position;
        internal object target;
        internal TweenCallback onComplete;
        internal TweenCallback onStepComplete;

        internal bool infinite => loops < 0 && duration > 0;
        internal int loopTotal => infinite ? int.MaxValue : Math.Max(loops, 1);
        internal float fullDuration => infinite ? float.PositiveInfinity : duration * loopTotal;

        internal virtual void startUp()
        {
        }

        // loopPosition runs from 0 to duration inside loop number loopIndex.
        internal abstract void apply(int loopIndex, float loopPosition);

        // Eased progress (0..1, may overshoot) of a loop, mirrored on the return legs of a yoyo.
        internal float easedProgress(int loopIndex, float loopPosition)
        {
            float t = duration > 0 ? loopPosition / duration : 1;
            if (loopType == LoopType.Yoyo && loopIndex % 2 == 1)
                t = 1 - t;
            return EaseCurves.evaluate(easeType, t);
        }

        internal void update(float deltaTime)
        {
            if (!active || !isPlaying)
                return;
            if (!isBackwards && !delayComplete)
            {
                elapsedDelay += deltaTime;
                if (elapsedDelay < delay)
                    return;
                deltaTime = elapsedDelay - delay;
                delayComplete = true;
            }
            moveTo(isBackwards ? position - deltaTime : position + deltaTime);
            if (active && isBackwards && position <= 0)
                isPlaying = false;
        }

        int loopOf(float at, bool atEnd)
        {
            if (atEnd)
                return loopTotal;
            if (duration <= 0)
                return 0;
            return (int)Math.Min(at / duration, loopTotal - 1);
        }

        internal void moveTo(float to)
        {
            if (!active)
                return;
            if (!startedUp)
            {
                startedUp = true;
                startUp();
            }
            float full = fullDuration;
            if (to < 0)
                to = 0;
            if (to > full)
                to = full;
            float from = position;
            bool wasComplete = complete;
            bool nowComplete = to >= full;
            position = to;
            complete = nowComplete;

            int loopIndex;
            float loopPosition;
            if (nowComplete)
            {
                loopIndex = loopTotal - 1;
                loopPosition = duration;
            }
            else
            {
                loopIndex = loopOf(to, false);
                loopPosition = to - loopIndex * duration;
            }
            apply(loopIndex, loopPosition);

            if (to >= from)
            {
                int steps = loopOf(to, nowComplete) - loopOf(from, wasComplete);
                for (int i = 0; i < steps && active; i++)
                    onStepComplete?.Invoke();
            }
            if (nowComplete && !wasComplete && active)
            {
                isPlaying = false;
                onComplete?.Invoke();
                if (autoKill && !isSequenced)
                    kill();
            }
        }

        internal void rewind(bool includeDelay)
        {
            if (!active)
                return;
            isPlaying = false;
            isBackwards = false;
            if (includeDelay)
            {
                delayComplete = false;
                elapsedDelay = 0;
            }
            if (startedUp)
                moveTo(0);
        }

        internal void kill()
        {
            if (!active)
                return;
            active = false;
            isPlaying = false;
            TweenManager.remove(this);
            killNested();
        }

        internal virtual void killNested()
        {
        }

        internal bool targetDestroyed => target is UnityEngine.Object o && o == null;
    }

    public abstract class Tweener : Tween
    {
    }
}
