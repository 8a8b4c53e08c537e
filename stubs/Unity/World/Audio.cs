// Part of the stand-in for the Unity engine: audio sources and the listener. Nothing is heard; a source
// keeps its clip, volume and play state, its time advancing with the game's time, so a host can read it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public class AudioBehaviour : Behaviour { }

    public sealed class AudioListener : AudioBehaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public sealed class AudioSource : AudioBehaviour
    {
        static readonly List<AudioSource> sounding = new List<AudioSource>();
        static bool hooked;
        readonly List<(AudioClip clip, float volume, float left)> oneShots = new List<(AudioClip, float, float)>();
        bool playing, paused;
        float delay;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float time { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float panStereo { get; set; }
        public int priority { get; set; } = 128;
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public bool bypassEffects { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        // Playing while its clip plays (or loops) or a one-shot still sounds.
        public bool isPlaying => (playing && !paused) || oneShots.Count > 0;
        // Stand-in only: the one-shots still sounding, for a host or a test.
        public IReadOnlyList<(AudioClip clip, float volume)> OneShots => oneShots.ConvertAll(o => (o.clip, o.volume));

        public void Play() { if (clip == null) return; playing = true; paused = false; delay = 0f; Track(); }
        public void PlayDelayed(float delay) { Play(); this.delay = Mathf.Max(0f, delay); }
        public void Stop() { playing = paused = false; time = 0f; delay = 0f; oneShots.Clear(); }
        public void Pause() { if (playing) paused = true; }
        public void UnPause() { paused = false; }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            oneShots.Add((clip, volumeScale, clip.length));
            Track();
        }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1f);
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var s = go.AddComponent<AudioSource>();
            s.clip = clip; s.volume = volume; s.spatialBlend = 1f; s.Play();
            Object.Destroy(go, clip.length);
        }

        void Track()
        {
            lock (sounding)
            {
                if (!sounding.Contains(this)) sounding.Add(this);
                if (hooked) return; hooked = true;
            }
            Engine.BeforeFrame += StepAll;
            Engine.AfterReset += () => { lock (sounding) sounding.Clear(); };
        }

        static void StepAll()
        {
            List<AudioSource> list;
            lock (sounding) { sounding.RemoveAll(s => s == null); list = new List<AudioSource>(sounding); }
            float dt = Time.deltaTime;
            foreach (var s in list) if (!s.Step(dt)) lock (sounding) sounding.Remove(s);
        }

        // Advances by dt * pitch; false once nothing sounds any more.
        bool Step(float dt)
        {
            if (!enabled || !gameObject.activeInHierarchy) { Stop(); return false; }
            float adv = dt * Mathf.Abs(pitch);
            for (int i = oneShots.Count - 1; i >= 0; i--)
            {
                var o = oneShots[i]; o.left -= adv;
                if (o.left <= 0f) oneShots.RemoveAt(i); else oneShots[i] = o;
            }
            if (playing && !paused)
            {
                if (delay > 0f) { delay -= dt; }
                else
                {
                    float len = clip != null ? clip.length : 0f;
                    time += adv;
                    if (clip == null) { playing = false; time = 0f; }
                    else if (time >= len)
                    {
                        if (loop) time = len > 0f ? time % len : 0f;
                        else { playing = false; time = 0f; }
                    }
                }
            }
            return playing || oneShots.Count > 0;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

