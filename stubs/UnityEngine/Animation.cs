// Stands in for Unity's animation and particle components as recorders (no controller graphs, curves or
// particles are simulated): Animator keeps its parameters, the triggers set and the state last played;
// Animation plays its clip for the clip's length; ParticleSystem plays until stopped.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public struct AnimatorStateInfo
    {
        readonly string state;
        internal AnimatorStateInfo(string state) { this.state = state; }
        public bool IsName(string name) { return state == name; }
    }

    public class Animator : Behaviour
    {
        // Lists (not dictionaries) so that Instantiate's copy gets its own.
        List<string> keys = new List<string>();
        List<object> values = new List<object>();
        string state;

        /// <summary>Every trigger set, in order (host hook for tests; no controller graph consumes them).</summary>
        public List<string> Triggers { get; private set; } = new List<string>();
        public float speed { get; set; } = 1f;

        T Get<T>(string key) { int i = keys.IndexOf(key); return i >= 0 && values[i] is T ? (T)values[i] : default(T); }
        void Set(string key, object value) { int i = keys.IndexOf(key); if (i >= 0) values[i] = value; else { keys.Add(key); values.Add(value); } }

        public void SetTrigger(string name) { Triggers.Add(name); }
        public void SetBool(string name, bool value) { Set(name, value); }
        public void SetFloat(string name, float value) { Set(name, value); }
        public void SetInteger(string name, int value) { Set(name, value); }
        public int GetInteger(string name) { return Get<int>(name); }

        /// <summary>Makes stateName the current state of the base layer (host hook: as the controller would reach it).</summary>
        public void Play(string stateName) { state = stateName; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(state); }
    }

    public class Animation : Behaviour
    {
        float startedAt;
        bool playing;

        public AnimationClip clip { get; set; }

        public bool isPlaying
        {
            get
            {
                if (playing && (clip == null || Time.time - startedAt >= clip.length)) playing = false;
                return playing;
            }
        }

        public bool Play()
        {
            if (clip == null) return false;
            playing = true; startedAt = Time.time;
            return true;
        }
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        bool playing;
        public bool isPlaying { get { return playing; } }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { Set(true, withChildren); }
        public void Stop() { Set(false, true); }
        public void Stop(bool withChildren) { Set(false, withChildren); }

        void Set(bool play, bool withChildren)
        {
            playing = play;
            if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) p.playing = play;
        }
    }
}
