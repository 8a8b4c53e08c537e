/*
 * Plays the title track on one looping AudioSource that sits on a persistent holder object. Play
 * does nothing while a source exists. Stop destroys the holder and clears the reference, so a
 * later Play builds a fresh one.
 */
using UnityEngine;

// The title screen's looping track.
// It lives on its own little GameObject with DontDestroyOnLoad, so scene switches don't cut
// it - and so the music can be stopped without anything spawning more of it.
public static class RebornMusic {
    public const string Clip = "Musics/waitingroom"; // from Resources/, no extension

    private static AudioSource source;

    public static void Play() {
        if (source != null) return;

        var audioClip = Resources.Load<AudioClip>(Clip);
        // A missing clip only logs a warning. The source stays null, so every later Play retries
        // the load.
        if (audioClip == null) {
            Debug.LogWarning($"[Reborn] no music at Resources/{Clip}");
            return;
        }

        var holder = new GameObject("RebornTitleMusic");
        Object.DontDestroyOnLoad(holder);

        source        = holder.AddComponent<AudioSource>();
        source.clip   = audioClip;
        source.loop   = true;
        source.volume = 0.6f;
        source.Play();
    }

    public static void Stop() {
        if (source == null) return;
        Object.Destroy(source.gameObject);
        source = null;
    }
}
