// Stand-in for UnityEngine (Unity engine, not on this machine): Time, the frame clock (1/60 s a frame).
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        const float frameStep = 1f / 60f;
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static bool started;
        static double timeD;

        public static float fixedDeltaTime => frameStep;
        /// <summary>
        /// Always 1/60 s here, unlike Unity, which measures each frame's real duration.
        /// </summary>
        public static float deltaTime => frameStep;
        public static float time => (float)timeD;
        public static float unscaledTime => (float)timeD;
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
        public static double realtimeSinceStartupAsDouble => clock.Elapsed.TotalSeconds;

        internal static void beginFrame()
        {
            if (started)
                timeD += frameStep;
            started = true;
        }
    }
}
