// Stand-in for the Unity engine: AudioSource, AudioClip and AudioListener.
// Written from the calls in src/ and ../shared/design.md, not Unity's code.
// Sound is not produced; only play positions are kept. Audio runs in real time (unscaled, × pitch),
// as Unity's does regardless of Time.timeScale.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        AudioClip() { }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? samples / (float)frequency : 0f;

        // What an audio asset holds: the host makes its clips with this.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = Mathf.Max(0, lengthSamples), channels = channels, frequency = frequency };
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }

        internal static void HostReset() { volume = 1f; pause = false; }
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip clipField;
        [SerializeField] float volumeField = 1f, pitchField = 1f, spatialBlendField, minDistanceField = 1f, maxDistanceField = 500f;
        [SerializeField] bool loopField, ignoreListenerPauseField, bypassEffectsField, bypassListenerEffectsField;

        bool mainOn, paused;
        float position;
        readonly List<float> oneShots = new List<float>(); // seconds left of each PlayOneShot voice

        public AudioClip clip
        {
            get => clipField;
            set { if (clipField == value) return; clipField = value; mainOn = false; position = 0f; }
        }
        public float volume { get => volumeField; set => volumeField = Mathf.Clamp01(value); }
        public float pitch { get => pitchField; set => pitchField = value; }
        public bool loop { get => loopField; set => loopField = value; }
        public float spatialBlend { get => spatialBlendField; set => spatialBlendField = Mathf.Clamp01(value); }
        public float minDistance { get => minDistanceField; set => minDistanceField = Mathf.Max(0f, value); }
        public float maxDistance { get => maxDistanceField; set => maxDistanceField = Mathf.Max(0f, value); }
        public bool ignoreListenerPause { get => ignoreListenerPauseField; set => ignoreListenerPauseField = value; }
        public bool bypassEffects { get => bypassEffectsField; set => bypassEffectsField = value; }
        public bool bypassListenerEffects { get => bypassListenerEffectsField; set => bypassListenerEffectsField = value; }

        // The play position of the clip (one-shots do not move it); it goes back to 0 when the clip ends.
        public float time
        {
            get => position;
            set => position = Mathf.Clamp(value, 0f, clipField != null ? clipField.length : 0f);
        }
        public bool isPlaying => !paused && (mainOn || oneShots.Count > 0);

        bool CanPlay()
        {
            if (isEnabledNow) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }

        // Play on a paused source resumes it; otherwise the clip starts over (or from a time set before).
        public void Play()
        {
            if (!CanPlay()) return;
            bool resume = paused && mainOn;
            paused = false;
            if (resume) return;
            if (clipField == null) { mainOn = false; return; }
            if (mainOn || position >= clipField.length) position = 0f;
            mainOn = true;
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null || !CanPlay()) return;
            oneShots.Add(clip.length);
        }

        public void Stop()
        {
            mainOn = paused = false;
            position = 0f;
            oneShots.Clear();
        }

        public void Pause() { if (mainOn || oneShots.Count > 0) paused = true; }
        public void UnPause() => paused = false;

        // Unity stops a source when it is disabled or its object deactivated.
        internal override void OnHostDisable() => Stop();

        internal override void HostAdvance(float deltaTime, float unscaledDeltaTime)
        {
            if (!isEnabledNow || paused || (AudioListener.pause && !ignoreListenerPauseField)) return;
            float step = unscaledDeltaTime * Mathf.Abs(pitchField);
            for (int i = oneShots.Count - 1; i >= 0; i--)
                if ((oneShots[i] -= step) <= 0f) oneShots.RemoveAt(i);
            if (!mainOn) return;
            float length = clipField != null ? clipField.length : 0f;
            position += step;
            if (position < length) return;
            if (loopField && length > 0f) position %= length;
            else { position = 0f; mainOn = false; }
        }
    }
}
