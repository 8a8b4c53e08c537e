// Part of the stand-in for the Unity engine: audio sources. Nothing is heard; a source keeps its clip,
// volume and play state, its time advancing with the game's time, so a host can read it.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        static readonly List<AudioSource> sounding = new List<AudioSource>();
        static bool hooked;
        readonly List<float> oneShotsLeft = new List<float>();
        bool playing;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float time { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }

        // Playing while its clip plays (or loops) or a one-shot still sounds.
        public bool isPlaying => playing || oneShotsLeft.Count > 0;

        public void Play() { if (clip == null) return; playing = true; Track(); }
        public void Stop() { playing = false; time = 0f; oneShotsLeft.Clear(); }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null) return;
            oneShotsLeft.Add(clip.length);
            Track();
        }

        void Track()
        {
            lock (sounding)
            {
                if (!sounding.Contains(this)) sounding.Add(this);
                if (hooked) return; hooked = true;
            }
            Engine.BeforeFrame += StepAll;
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
            for (int i = oneShotsLeft.Count - 1; i >= 0; i--)
                if ((oneShotsLeft[i] -= adv) <= 0f) oneShotsLeft.RemoveAt(i);
            if (playing)
            {
                time += adv;
                if (clip == null) { playing = false; time = 0f; }
                else if (time >= clip.length)
                {
                    if (loop) time = clip.length > 0f ? time % clip.length : 0f;
                    else { playing = false; time = 0f; }
                }
            }
            return playing || oneShotsLeft.Count > 0;
        }
    }
}
