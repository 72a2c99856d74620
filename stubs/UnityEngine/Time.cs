// Stand-in for the Unity engine: Time, advanced by Host frame by frame.
// Written from the calls in src/ and ../shared/design.md, not Unity's code.
namespace UnityEngine
{
    public static class Time
    {
        static float scaledDelta, unscaledDelta;
        // Kept in double, as the clocks run on for the whole process.
        static double scaledClock, unscaledClock;
        internal static double fixedClock;
        internal static bool inFixedStep;

        public static float time => (float)scaledClock;
        public static float unscaledTime => (float)unscaledClock;
        public static float realtimeSinceStartup => unscaledTime;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : scaledDelta;
        public static float unscaledDeltaTime => unscaledDelta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => (float)fixedClock;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float frameTime)
        {
            frameCount++;
            unscaledDelta = frameTime;
            unscaledClock += frameTime;
            scaledDelta = frameTime * timeScale;
            scaledClock += scaledDelta;
        }

        // The clocks run on, as Unity's never go back within a process.
        internal static void HostReset()
        {
            scaledDelta = unscaledDelta = 0f;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            inFixedStep = false;
        }
    }
}
