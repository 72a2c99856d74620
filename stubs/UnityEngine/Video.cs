// Stand-in for the Unity engine: UnityEngine.Video (VideoPlayer, VideoClip).
// Written from the calls in src/ and ../shared/design.md, not Unity's code.
// No frames are decoded: a player keeps its clip's play position. It runs on real (unscaled) time,
// as Unity's default free-running time reference does.
using System;

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        VideoClip() { }

        // HOST-ONLY, not Unity API (Unity's clips come from assets): a clip of that many seconds.
        public VideoClip(string name, double length) { this.name = name; this.length = Math.Max(0.0, length); }

        public double length { get; private set; }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        [SerializeField] VideoClip clipField;
        [SerializeField] bool loopingField;
        bool playing;

        // Raised when the clip reaches its end; a looping player goes on from the start, another stops.
        public event EventHandler loopPointReached;

        public VideoClip clip
        {
            get => clipField;
            set { if (clipField == value) return; clipField = value; playing = false; time = 0.0; }
        }
        public bool isLooping { get => loopingField; set => loopingField = value; }
        public bool isPlaying => playing;
        public double time { get; set; }

        // Play resumes from the current time, or starts over from the end.
        public void Play()
        {
            if (clipField == null) return;
            if (time >= clipField.length) time = 0.0;
            playing = true;
        }

        internal override void HostAdvance(float deltaTime, float unscaledDeltaTime)
        {
            if (!isEnabledNow || !playing || clipField == null) return;
            double length = clipField.length;
            time += unscaledDeltaTime;
            if (time < length) return;
            if (loopingField && length > 0.0) time %= length;
            else { time = length; playing = false; }
            try { loopPointReached?.Invoke(this); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
