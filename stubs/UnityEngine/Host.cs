// Stand-in for the Unity engine: the host API that does Unity's part (not in Unity): boot, the frame
// loop in Unity's order, scripted input and the scene builders. Used by example/ and tests/.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>
        /// Every frame lasts exactly this long, whatever real time passes; Unity measures deltaTime
        /// from the real clock.
        /// </summary>
        public const float FrameTime = 1f / 60f;
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        public static readonly List<string> Log = new List<string>();
        public static bool Quitted { get; internal set; }

        internal static float fixedAccumulator;

        public static void Reset()
        {
            // Cleared objects count as destroyed, so statics that kept them read as null.
            foreach (GameObject go in Object.sceneObjects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            Object.sceneObjects.Clear();
            Object.pendingDestroy.Clear();
            Object.timedDestroy.Clear();
            MonoBehaviour.coroutines.Clear();
            MonoBehaviour.invocations.Clear();
            Time.HostReset();
            Input.HostReset();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Screen.HostReset();
            Application.runInBackground = false;
            QualitySettings.vSyncCount = 1;
            SceneManager.HostReset();
            Physics.HostReset();
            RenderSettings.HostReset();
            AudioListener.HostReset();
            Quitted = false;
            fixedAccumulator = 0f;
        }

        // Names a user layer, as a project's settings do; the names outlive Reset.
        public static void NameLayer(int layer, string name) => LayerMask.names[layer] = name;

        // Every [RuntimeInitializeOnLoadMethod] of the loaded script assemblies, SubsystemRegistration first.
        public static void Boot()
        {
            var calls = new List<(RuntimeInitializeLoadType when, MethodInfo method)>();
            // The script assemblies (those built against the engine), loaded as Unity loads them before the first
            // scene: the loaded ones and what they reference. Others may hold attributes that do not load.
            string engine = typeof(Host).Assembly.GetName().Name;
            var seen = new HashSet<string>();
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            while (queue.Count > 0)
            {
                Assembly a = queue.Dequeue();
                AssemblyName[] refs = a.GetReferencedAssemblies();
                if (!seen.Add(a.FullName) || (a.GetName().Name != engine && !refs.Any(n => n.Name == engine))) continue;
                foreach (AssemblyName n in refs)
                    try { queue.Enqueue(Assembly.Load(n)); } catch (Exception e) when (e is System.IO.IOException || e is BadImageFormatException) { }
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is RuntimeInitializeOnLoadMethodAttribute attr)
                            calls.Add((attr.loadType, m));
            }
            // AfterSceneLoad methods run here in Boot with the rest, last; Unity runs them only
            // after the first scene has loaded.
            int Order(RuntimeInitializeLoadType t) => t switch
            {
                RuntimeInitializeLoadType.SubsystemRegistration => 0,
                RuntimeInitializeLoadType.AfterAssembliesLoaded => 1,
                RuntimeInitializeLoadType.BeforeSplashScreen => 2,
                RuntimeInitializeLoadType.BeforeSceneLoad => 3,
                _ => 4,
            };
            foreach (var call in calls.OrderBy(c => Order(c.when))) call.method.Invoke(null, null);
        }

        public static void Run(float seconds) => Frame(Mathf.CeilToInt((seconds - 1e-5f) / FrameTime));

        public static void Frame(int count = 1)
        {
            for (int i = 0; i < count; i++) OneFrame();
        }

        static IEnumerable<Behaviour> LiveBehaviours() =>
            Object.sceneObjects.ToArray().Where(g => !g.destroyed && g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<Behaviour>()).OrderBy(b => b.GetInstanceID()).ToArray();

        static void OneFrame()
        {
            Time.BeginFrame(FrameTime);
            Input.BeginFrame();

            fixedAccumulator += Time.deltaTime;
            // Fixed steps run before Start, and only started behaviours get FixedUpdate, so a new
            // behaviour misses the fixed steps of its first frame; in Unity, Start comes first and
            // FixedUpdate follows in that same frame.
            while (Time.timeScale > 0f && fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                Time.fixedClock += Time.fixedDeltaTime;
                foreach (Behaviour b in LiveBehaviours())
                    if (b is MonoBehaviour m && m.isEnabledNow && m.started) m.Message("FixedUpdate");
                Physics.HostStep(Time.fixedDeltaTime);
                Time.inFixedStep = false;
            }

            Behaviour[] live = LiveBehaviours().ToArray();
            foreach (Behaviour b in live)
                if (!b.started && b.isEnabledNow && !b.destroyed)
                {
                    b.started = true;
                    if (b is MonoBehaviour m) m.Message("Start");
                }
            foreach (Behaviour b in live)
                if (b is MonoBehaviour m && m.started && m.isEnabledNow && !m.destroyed) m.Message("Update");

            foreach (Component c in AllComponents()) c.HostNavStep(Time.deltaTime);
            MonoBehaviour.ResumeAll();
            foreach (Component c in AllComponents()) c.HostAdvance(Time.deltaTime, Time.unscaledDeltaTime);

            foreach (Behaviour b in LiveBehaviours())
                if (b is MonoBehaviour m && m.started && m.isEnabledNow && !m.destroyed) m.Message("LateUpdate");

            EndOfFrame();
        }

        static Component[] AllComponents() =>
            Object.sceneObjects.ToArray().Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components).ToArray();

        static void EndOfFrame()
        {
            foreach (var timed in Object.timedDestroy.ToArray())
                if (Time.time + 1e-5f >= timed.at) { Object.timedDestroy.Remove(timed); Object.Destroy(timed.obj); }
            while (Object.pendingDestroy.Count > 0)
            {
                Object o = Object.pendingDestroy[0];
                Object.pendingDestroy.RemoveAt(0);
                Object.DestroyNow(o);
            }
            SceneManager.LoadPending();
        }

        // Input for the coming frames.
        public static void Press(KeyCode key) => Input.pendingPress.Add(key);
        public static void Release(KeyCode key) => Input.pendingRelease.Add(key);
        public static void Tap(KeyCode key) => Input.pendingTap.Add(key);
        public static void SetAxis(string axis, float value) => Input.axes[axis] = value;
        public static void Touch(TouchPhase phase) => Input.touchList = new[] { new Touch { phase = phase, fingerId = 0 } };
        public static void EndTouch() => Input.touchList = new Touch[0];

        internal static void Write(string line)
        {
            Log.Add(line);
            Console.WriteLine(line);
        }
    }
}
