// Stands in for Unity's audio: AudioClip (an asset with a length), AudioSource (plays a clip in the frame loop's
// unscaled time; a clip that is not looped stops at its end), AudioListener (global volume),
// AudioHighPassFilter (settings only) and UnityEngine.Audio.AudioMixer/AudioMixerGroup (groups by name). No
// sound is made; AudioSource.Played records each Play for tests.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>Seconds (a blank clip is empty).</summary>
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>Host hook: every clip played, in order, with the source that played it.</summary>
        public static readonly List<KeyValuePair<AudioSource, AudioClip>> Played = new List<KeyValuePair<AudioSource, AudioClip>>();

        float volumeValue = 1f, pitchValue = 1f, startedAt;
        bool playing;

        internal static void Reset() { Played.Clear(); AudioListener.volume = 1f; }

        public AudioClip clip { get; set; }
        public float volume { get { return volumeValue; } set { volumeValue = Mathf.Clamp01(value); } }
        public float pitch { get { return pitchValue; } set { pitchValue = Mathf.Clamp(value, -3f, 3f); } }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying
        {
            get
            {
                if (!playing || clip == null) return false;
                if (!loop && (Time.unscaledTime - startedAt) * Mathf.Abs(pitchValue) >= clip.length) playing = false;
                return playing;
            }
        }

        public void Play()
        {
            if (clip == null) return;
            playing = true; startedAt = Time.unscaledTime;
            Played.Add(new KeyValuePair<AudioSource, AudioClip>(this, clip));
        }

        public void Stop() { playing = false; }
    }

    public static class AudioListener
    {
        static float volumeValue = 1f;
        public static float volume { get { return volumeValue; } set { volumeValue = Mathf.Clamp01(value); } }
    }

    public class AudioHighPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
        public float highpassResonanceQ { get; set; } = 1f;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixer : Object
    {
        readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();

        public AudioMixer() { groups.Add(new AudioMixerGroup { name = "Master" }); }

        /// <summary>Groups whose path contains subPath (every mixer has its "Master" group).</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return groups.Where(g => string.IsNullOrEmpty(subPath) || g.name.Contains(subPath)).ToArray();
        }
    }
}
