// Stand-in for the Unity engine: Input, fed by Host.Press/Release/Tap/SetAxis/Touch.
// Written from the calls in src/ and ../shared/design.md, not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> pendingPress = new HashSet<KeyCode>(), pendingRelease = new HashSet<KeyCode>(), pendingTap = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), tapRelease = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static Touch[] touchList = new Touch[0];

        public static bool simulateMouseWithTouches { get; set; } = true;
        /// <summary>
        /// This property has a public setter in this stub, while Unity's Input.mousePosition can
        /// only be read.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
        public static bool anyKeyDown => down.Count > 0;
        public static int touchCount => touchList.Length;
        public static Touch GetTouch(int index) => touchList[index];

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>
        /// An axis name that was never set reads as 0 in this stub, unlike Unity, which throws an
        /// ArgumentException for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;

        // Frame step 1: this frame's edges from what the host gave since the last frame.
        internal static void BeginFrame()
        {
            down.Clear();
            up.Clear();
            foreach (KeyCode k in tapRelease) if (held.Remove(k)) up.Add(k);
            tapRelease.Clear();
            foreach (KeyCode k in pendingRelease) if (held.Remove(k)) up.Add(k);
            foreach (KeyCode k in pendingPress) if (held.Add(k)) down.Add(k);
            foreach (KeyCode k in pendingTap) { held.Add(k); down.Add(k); tapRelease.Add(k); }
            pendingPress.Clear(); pendingRelease.Clear(); pendingTap.Clear();
        }

        internal static void HostReset()
        {
            pendingPress.Clear(); pendingRelease.Clear(); pendingTap.Clear();
            held.Clear(); down.Clear(); up.Clear(); tapRelease.Clear();
            axes.Clear();
            touchList = new Touch[0];
            simulateMouseWithTouches = true;
            mousePosition = Vector3.zero;
        }
    }
}
