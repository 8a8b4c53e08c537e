using UnityEngine;

/// <summary>
/// Plays the notes another player sends. Their music line is "instrument:counter:note"; the
/// counter moves on with every note struck, so a note held on the wire is played once, and the same
/// note struck twice plays twice.
/// </summary>
public class MusicVoice : MonoBehaviour
{
    /// <summary>Whether they are playing; set on each new note, cleared by whoever sees them stop.</summary>
    public bool Playing;
    /// <summary>The instrument, as Instrument.Get takes it.</summary>
    public int Which;

    AudioSource source;
    string lastCounter;

    public void Feed(string line)
    {
        if (string.IsNullOrEmpty(line)) return;
        string[] parts = line.Split(':');
        int which, note;
        if (parts.Length < 3 || !int.TryParse(parts[0], out which) || !int.TryParse(parts[2], out note)) return;
        Which = which;
        if (parts[1] == lastCounter) return;
        lastCounter = parts[1];
        Playing = true;

        Instrument inst = Instrument.Get(which);
        AudioClip clip = inst.Clip(note);
        if (clip == null) return;
        if (source == null) source = gameObject.AddComponent<AudioSource>();
        source.pitch = inst.Pitch(note);
        // As loud as any other sound from that far away.
        source.PlayOneShot(clip, Sfx.VolumeAt(transform.position));
    }
}
