// Stand-in for UnityEngine (Unity engine, not on this machine): Time, the frame clock (1/60 s a frame).
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        const float frameStep = 1f / 60f;
        static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static bool inFixedStep;
        static double timeD, unscaledTimeD, fixedTimeD;

        public static float fixedDeltaTime { get; set; } = 1f / 60f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        public static float unscaledDeltaTime => frameStep;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameStep * timeScale;
        public static float time => inFixedStep ? (float)fixedTimeD : (float)timeD;
        public static float unscaledTime => (float)unscaledTimeD;
        public static float fixedTime => (float)fixedTimeD;
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
        public static double realtimeSinceStartupAsDouble => clock.Elapsed.TotalSeconds;

        internal static void beginFrame()
        {
            if (frameCount > 0)
            {
                timeD += frameStep * timeScale;
                unscaledTimeD += frameStep;
                fixedTimeD += fixedDeltaTime * timeScale;
            }
            frameCount++;
        }
    }
}
