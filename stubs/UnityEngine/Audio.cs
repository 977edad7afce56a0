// Stand-in for the Unity engine (UnityEngine, UnityEngine.Audio): audio clips, sources, listener and filter.
// Nothing is heard: a source keeps its settings and tracks whether, and how far, its clip is playing.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip { length = (float)lengthSamples / frequency };
            clip.name = name;
            return clip;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public float dopplerLevel = 1f;
        public float minDistance = 1f;
        public bool loop;
        public bool playOnAwake = true;
        [NonSerialized] bool playing;      // a copy made by Instantiate does not play
        [NonSerialized] float startedAt;   // Time.time at which the clip's start would have played
        [NonSerialized] float offset;      // where the next Play starts

        // The clip runs in game time (Time.time); pitch does not change its speed here.
        public bool isPlaying
        {
            get { return playing && isActiveAndEnabled && (loop || Time.time - startedAt < clip.length); }
        }

        public float time
        {
            get
            {
                if (!playing)
                    return offset;
                float t = Time.time - startedAt;
                return loop && clip.length > 0f ? t % clip.length : Mathf.Min(t, clip.length);
            }
            set
            {
                if (playing)
                    startedAt = Time.time - value;
                else
                    offset = value;
            }
        }

        // As Unity: a source without a clip, or disabled, does not play.
        public void Play()
        {
            if (clip == null || !isActiveAndEnabled)
                return;
            playing = true;
            startedAt = Time.time - offset;
            offset = 0f;
        }

        public void Stop()
        {
            playing = false;
            offset = 0f;
        }

        // As Unity: disabling stops the source; enabling plays it when it plays on awake.
        internal override void EnabledChanged()
        {
            if (!enabled)
                Stop();
            else if (playOnAwake)
                Play();
        }

        // As Unity: a temporary object plays the clip and is destroyed when it ends.
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.Play();
            Object.Destroy(go, clip.length);
        }
    }

    public static class AudioListener
    {
        public static float volume = 1f;
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
    }
}

namespace UnityEngine.Audio
{
    // Only imported by src (Enemy.cs); the namespace needs a type.
    public class AudioMixer : Object
    {
    }
}
