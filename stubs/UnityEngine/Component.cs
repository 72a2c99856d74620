// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour, coroutines and Invoke.
// Written from the calls in src/ and ../shared/design.md, not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string t) => gameObject.CompareTag(t);

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(string type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive = false) => gameObject.GetComponentInParent(type, includeInactive);

        // Host hooks: frame step 4 (navigation) and step 6 (audio, video and animator time).
        internal virtual void HostNavStep(float deltaTime) { }
        internal virtual void HostAdvance(float deltaTime, float unscaledDeltaTime) { }
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;
        internal bool awoken, isEnabledNow, started;

        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                if (!awoken || gameObject == null || !gameObject.activeInHierarchy) return;
                if (value) { isEnabledNow = true; OnHostEnable(); }
                else { isEnabledNow = false; OnHostDisable(); }
            }
        }
        public bool isActiveAndEnabled => isEnabledNow;

        internal void Activate()
        {
            if (!awoken) { awoken = true; OnHostAwake(); }
            if (destroyed || !gameObject.activeInHierarchy) return;
            if (enabledField && !isEnabledNow) { isEnabledNow = true; OnHostEnable(); }
        }

        internal void Deactivate(bool destroying = false)
        {
            if (isEnabledNow) { isEnabledNow = false; OnHostDisable(); }
            OnHostStop();
            if (destroying && awoken) OnHostDestroy();
        }

        internal virtual void OnHostAwake() { }
        internal virtual void OnHostEnable() { }
        internal virtual void OnHostDisable() { }
        internal virtual void OnHostStop() { }
        internal virtual void OnHostDestroy() { }
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invocations = new List<Invocation>();

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return methods[(type, name)] = m;
        }

        internal bool Message(string name, object[] args = null)
        {
            MethodInfo m = FindMethod(GetType(), name);
            if (m == null) return false;
            object[] pass = m.GetParameters().Length == 0 ? null : new[] { args?[0] };
            object result;
            try { result = m.Invoke(this, pass); }
            catch (TargetInvocationException e)
            {
                // Unity logs a script's exception and goes on with the frame.
                Debug.LogException(e.InnerException);
                return true;
            }
            if (result is IEnumerator routine) StartCoroutine(routine);
            return true;
        }

        internal override void OnHostAwake() => Message("Awake");
        internal override void OnHostEnable() => Message("OnEnable");
        internal override void OnHostDisable() => Message("OnDisable");
        internal override void OnHostDestroy() => Message("OnDestroy");
        internal override void OnHostStop()
        {
            if (gameObject == null || !gameObject.activeInHierarchy || destroyed || gameObject.destroyed) StopAllCoroutines();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = this, routine = routine };
            coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopAllCoroutines() { foreach (Coroutine c in coroutines.Where(c => c.owner == this).ToArray()) c.Stop(); }

        public void Invoke(string methodName, float time) => invocations.Add(new Invocation { owner = this, method = methodName, at = Time.time + time, rate = -1f });
        public void CancelInvoke() => invocations.RemoveAll(i => i.owner == this);
        public void CancelInvoke(string methodName) => invocations.RemoveAll(i => i.owner == this && i.method == methodName);

        // Frame step 5: coroutines and Invoke resume.
        internal static void ResumeAll()
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && c.Ready()) c.Step();
            foreach (Invocation i in invocations.OrderBy(i => i.at).ToArray())
            {
                if (!invocations.Contains(i) || Time.time + 1e-5f < i.at) continue;
                if (!i.owner) { invocations.Remove(i); continue; }
                if (i.rate > 0f) i.at += i.rate; else invocations.Remove(i);
                // A method that cannot be found is skipped without a word in this stub, while
                // Unity logs an error for an Invoke it cannot call.
                i.owner.Message(i.method);
            }
        }

        internal class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float at, rate;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        object waitingFor;
        int yieldFrame;
        float resumeAt;

        internal void Stop()
        {
            done = true;
            MonoBehaviour.coroutines.Remove(this);
        }

        internal bool Ready()
        {
            switch (waitingFor)
            {
                case null: return yieldFrame < Time.frameCount;
                case WaitForSeconds _: return yieldFrame < Time.frameCount && Time.time + 1e-5f >= resumeAt;
                case WaitForSecondsRealtime _: return yieldFrame < Time.frameCount && Time.realtimeSinceStartup + 1e-5f >= resumeAt;
                case Coroutine c: return c.done;
                case CustomYieldInstruction y: return !y.keepWaiting;
                case AsyncOperation op: return op.isDone;
                default: return yieldFrame < Time.frameCount;
            }
        }

        internal void Step()
        {
            if (!owner || !owner.gameObject.activeInHierarchy) { Stop(); return; }
            bool more;
            try { more = routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { Stop(); return; }
            waitingFor = routine.Current;
            yieldFrame = Time.frameCount;
            switch (waitingFor)
            {
                case WaitForSeconds w: resumeAt = Time.time + w.seconds; break;
                case WaitForSecondsRealtime r: resumeAt = Time.realtimeSinceStartup + r.waitTime; break;
                case IEnumerator nested: waitingFor = owner.StartCoroutine(nested); break;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        /// <summary>
        /// keepWaiting is always false in this stub, so the wait holds only when a coroutine yields
        /// it directly and Coroutine.Ready checks resumeAt; Unity's stays true until the real time
        /// has passed.
        /// </summary>
        public override bool keepWaiting => false;
    }
}
