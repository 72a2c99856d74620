// Stand-in for the Unity engine: Application, Debug, Screen, Cursor, QualitySettings, the script
// attributes and UnityEngine.Diagnostics. A Linux player.
// Written from the calls in src/ and ../shared/design.md, not Unity's code.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsPlayer = 2, LinuxPlayer = 13 }

    public static class Application
    {
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool runInBackground { get; set; }
        public static event Action quitting;

        /// <summary>
        /// Quit only sets Host.Quitted and raises quitting at once, and frames go on running in
        /// this stub; a Unity player shuts down instead.
        /// </summary>
        public static void Quit()
        {
            Host.Quitted = true;
            quitting?.Invoke();
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Host.Write(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Host.Write("Warning: " + message);
        public static void LogError(object message) => Host.Write("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Host.Write("Exception: " + exception);
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        static readonly Resolution[] modes =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };

        public static int width { get; private set; }
        public static int height { get; private set; }
        public static bool fullScreen { get; set; }
        public static Resolution[] resolutions => (Resolution[])modes.Clone();
        public static Resolution currentResolution => modes.Last();

        /// <summary>
        /// The new size and mode take effect at once in this stub, while Unity applies a resolution
        /// switch only when the current frame has finished.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
            fullScreen = fullscreen;
        }

        internal static void HostReset() => SetResolution(1920, 1080, true);
        static Screen() => HostReset();
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }
}

namespace UnityEngine.Diagnostics
{
    public enum ForcedCrashCategory { AccessViolation, FatalError, Abort, PureVirtualFunction, MonoAbort }

    public static class Utils
    {
        public static void ForceCrash(ForcedCrashCategory crashCategory) => Environment.FailFast("ForceCrash: " + crashCategory);
    }
}
