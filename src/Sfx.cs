using System.Collections.Generic;
using UnityEngine;

/// Short sounds, from Resources/Sounds.
///
/// Each clip is loaded once. A sound far from the player is quieter, and
/// past Silent units away it is not heard at all.
public static class Sfx
{
    /// <summary>Within this many units of the player a sound is at full volume.</summary>
    const float Near = 3f;

    /// <summary>From this many units away a sound is silent.</summary>
    const float Silent = 12f;

    const string SwordSound = "sword";
    const int SwordSounds = 3;

    static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
    static readonly Dictionary<string, int> turns = new Dictionary<string, int>();

    /// <summary>The clip at Resources/Sounds/name; null (with one warning) when there is none.</summary>
    public static AudioClip Clip(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        AudioClip c;
        if (clips.TryGetValue(name, out c)) return c;
        c = Resources.Load<AudioClip>("Sounds/" + name);
        // A missing clip is remembered too, so it is not looked for again.
        if (c == null) Debug.LogWarning("[Sfx] no clip at Resources/Sounds/" + name);
        clips[name] = c;
        return c;
    }

    /// <summary>Plays the sound once on an AudioSource of go, added if it has none.</summary>
    public static void Play(GameObject go, string name, float volume)
    {
        if (go == null) return;
        AudioClip c = Clip(name);
        if (c == null) return;
        AudioSource source = go.GetComponent<AudioSource>();
        if (source == null)
        {
            source = go.AddComponent<AudioSource>();
            source.playOnAwake = false;
        }
        source.PlayOneShot(c, volume);
    }

    /// <summary>As Play, quieter the farther pos is from the player.</summary>
    public static void PlayAt(GameObject go, string name, Vector2 pos, float volume)
    {
        float v = volume * VolumeAt(pos);
        // Out of earshot: nothing to play.
        if (v <= 0f) return;
        Play(go, name, v);
    }

    /// <summary>1 near the player, falling in a straight line to 0 at Silent units; 1 when there is no player.</summary>
    public static float VolumeAt(Vector2 pos)
    {
        GameObject player = GameObject.Find("/Player");
        if (player == null) return 1f;
        float d = Vector2.Distance(player.transform.position, pos);
        if (d <= Near) return 1f;
        return Mathf.Clamp01(1f - (d - Near) / (Silent - Near));
    }

    /// <summary>The next of the sword sounds, in turn.</summary>
    public static string Sword()
    {
        return Cycled(SwordSound, SwordSounds);
    }

    /// <summary>name1, name2 ... nameN, then name1 again: one step per call, kept per name.</summary>
    public static string Cycled(string name, int count)
    {
        if (count <= 1) return name + "1";
        int turn;
        turns.TryGetValue(name, out turn);
        turns[name] = (turn + 1) % count;
        return name + (turn + 1);
    }
}
