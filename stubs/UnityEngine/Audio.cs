// Stand-in for the Unity engine API: audio sources and the listener. They keep their state and
// timing; no sound is made.
using System.Diagnostics;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public static class AudioSettings
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        // The audio clock in seconds; it runs in real time.
        public static double dspTime { get { return clock.Elapsed.TotalSeconds; } }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    // Plays its clip silently: it counts as playing for the clip's length (at its pitch), or until
    // stopped when looping.
    public class AudioSource : Behaviour
    {
        private bool playing;
        private double startTime;
        private double endTime = double.MaxValue;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public bool ignoreListenerVolume { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }

        public bool isPlaying
        {
            get
            {
                if (!playing || clip == null)
                    return false;
                double now = AudioSettings.dspTime;
                if (now < startTime)
                    return true;
                if (now >= endTime)
                    return false;
                return loop || (now - startTime) * Mathf.Abs(pitch) < clip.length;
            }
        }

        public void Play()
        {
            PlayScheduled(AudioSettings.dspTime);
        }

        public void PlayScheduled(double time)
        {
            playing = clip != null;
            startTime = time;
            endTime = double.MaxValue;
        }

        public void SetScheduledEndTime(double time)
        {
            endTime = time;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }

        public void Stop()
        {
            playing = false;
        }
    }
}
