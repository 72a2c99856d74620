// Stand-in for the Unity engine: UnityEngine.SceneManagement, with scenes built by Host.Scenes.
// Written from the calls in src/ and ../shared/design.md, not Unity's code.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// A scene load here finishes all at once at the end of the frame in which it is asked for. An
    /// unknown name still clears the scene and becomes the active scene with build index -1, while
    /// Unity refuses to load a scene that is not in the build.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene active = new Scene { name = "", buildIndex = 0 };
        static (string name, AsyncOperation op)? pending;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName) => pending = (sceneName, new AsyncOperation());
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            LoadScene(sceneName);
            return pending.Value.op;
        }

        // End of frame: all but DontDestroyOnLoad objects go, the scene's builder runs, sceneLoaded fires.
        internal static void LoadPending()
        {
            if (pending == null) return;
            var (sceneName, op) = pending.Value;
            pending = null;
            foreach (GameObject go in Object.sceneObjects.ToArray())
                if (go.transform.parent == null && !go.keptOnLoad) Object.DestroyNow(go);
            int index = Host.Scenes.Keys.ToList().IndexOf(sceneName);
            active = new Scene { name = sceneName, buildIndex = index };
            if (Host.Scenes.TryGetValue(sceneName, out var build)) build?.Invoke();
            op.isDone = true;
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void HostReset()
        {
            active = new Scene { name = "", buildIndex = 0 };
            pending = null;
        }
    }
}
