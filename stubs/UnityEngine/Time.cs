// Stand-in for the Unity engine: Time, advanced by Host frame by frame.
// Written from the calls in src/ and ../shared/design.md, not Unity's code.
namespace UnityEngine
{
    public static class Time
    {
        static float scaledDelta, unscaledDelta;
        internal static bool inFixedStep;

        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup => unscaledTime;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : scaledDelta;
        public static float unscaledDeltaTime => unscaledDelta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float frameTime)
        {
            frameCount++;
            unscaledDelta = frameTime;
            unscaledTime += frameTime;
            scaledDelta = frameTime * timeScale;
            time += scaledDelta;
        }

        internal static void HostReset()
        {
            time = unscaledTime = fixedTime = scaledDelta = unscaledDelta = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            inFixedStep = false;
        }
    }
}
