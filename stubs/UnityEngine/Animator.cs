// Stand-in for the Unity engine: Animator and AnimatorStateInfo.
// Written from the calls in src/ and ../shared/design.md, not Unity's code.
// No clips are played: a state is a name and a normalized time that grows by
// deltaTime × speed / state length (1 s unless the host sets it) while the animator is enabled.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        // The entry state is whatever the host plays before the first frame ("" until then).
        [SerializeField] string stateName = "";
        [SerializeField] List<string> lengthStates = new List<string>();
        [SerializeField] List<float> lengthSeconds = new List<float>();
        float stateTime;

        public float speed { get; set; } = 1f;

        // Unity's default normalizedTime (-Infinity) keeps a state that is already playing.
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            stateName ??= "";
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (this.stateName == stateName) return;
                normalizedTime = 0f;
            }
            this.stateName = stateName;
            stateTime = normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(stateName, stateTime, StateLength(stateName));

        // HOST-ONLY, not Unity API: what the animator controller's clip would say, the length in seconds
        // of one play of a state (1 s for states never set).
        public void SetStateLength(string state, float seconds)
        {
            int i = lengthStates.IndexOf(state ?? "");
            if (i < 0) { lengthStates.Add(state ?? ""); lengthSeconds.Add(seconds); }
            else lengthSeconds[i] = seconds;
        }

        float StateLength(string state)
        {
            int i = lengthStates.IndexOf(state);
            return i >= 0 && i < lengthSeconds.Count ? lengthSeconds[i] : 1f;
        }

        internal override void HostAdvance(float deltaTime, float unscaledDeltaTime)
        {
            if (!isEnabledNow) return;
            float length = StateLength(stateName);
            if (length > 0f) stateTime += deltaTime * speed / length;
        }
    }

    public struct AnimatorStateInfo
    {
        readonly string stateName;

        internal AnimatorStateInfo(string stateName, float normalizedTime, float length)
        {
            this.stateName = stateName ?? "";
            this.normalizedTime = normalizedTime;
            this.length = length;
        }

        public float normalizedTime { get; }
        public float length { get; }

        // The state's name or its full path on the base layer.
        public bool IsName(string name) => name == stateName || name == "Base Layer." + stateName;
    }
}
