using UnityEngine;

/// An instrument: what it is called and what its clips are.
///
/// The note names use trailing "b" for the flats (Do, Reb, Re, Mib...).
public class Instrument {
    public string name;
    public int icon;
    public string[] clips;

    /// Only for instruments whose clips are SAMPLED rather than one clip per
    /// note: the note each clip sits at. Null for the others.
    ///
    /// A sampled instrument shifts the nearest sample to the note that was
    /// asked for.
    public int[] sampled;
    AudioClip[] loaded;

    /// Twenty-five keys on every keyboard, so the chart is always the same shape.
    public const int Keys = 25;

    public int keyStart;                 // which key the first note sits on
    public int[] keyMap = null;          // keyMap[k] = note, -1 = that key is silent

    public const int Guitar  = 0;
    public const int Ocarina = 1;
    public const int Drum    = 2;

    /// <summary>
    /// A sampled instrument always has 25 notes however few clips it has, one per key.
    /// </summary>
    public int NoteCount { get { return sampled != null ? Keys : clips.Length; } }

    /// The note a key plays, or -1 if that key plays nothing.
    public int NoteFor(int key) {
        // With a keyMap, keyStart is ignored and keys past the map's end are silent.
        if (keyMap != null) return key >= 0 && key < keyMap.Length ? keyMap[key] : -1;
        int i = key - keyStart;
        return i >= 0 && i < NoteCount ? i : -1;
    }

    public AudioClip Clip(int note) {
        // A note with no sample, or sampled list empty, gives -1 and so no clip.
        int i = sampled != null ? Nearest(note) : note;
        if (i < 0 || i >= clips.Length) return null;

        // All clips load on the first request; a missing one stays null and is not retried.
        if (loaded == null) {
            loaded = new AudioClip[clips.Length];
            for (int k = 0; k < clips.Length; k++) {
                loaded[k] = Resources.Load<AudioClip>("Sounds/" + clips[k]);
                if (loaded[k] == null)
                    Debug.LogWarning("[Instrument] " + name + " is missing Resources/Sounds/" + clips[k]
                                     + " - that key will be silent.");
            }
        }
        return loaded[i];
    }

    /// How much to repitch the returned clip so it lands on [note]. 1.0 for the
    /// instruments that are not sampled.
    public float Pitch(int note) {
        if (sampled == null) return 1f;
        int i = Nearest(note);
        if (i < 0) return 1f;
        // Equal-tempered shift: 12 semitones doubles the rate, e.g. note 7 from sample 0 gives
        // 2^(7/12), about 1.50.
        return Mathf.Pow(2f, (note - sampled[i]) / 12f);
    }

    private int Nearest(int note) {
        int best = -1, bestd = int.MaxValue;
        for (int i = 0; i < sampled.Length; i++) {
            int d = Mathf.Abs(sampled[i] - note);
            // Strict less-than keeps the earlier sample on a tie.
            if (d < bestd) { bestd = d; best = i; }
        }
        return best;
    }

    public static Instrument Get(int which) {
        // Out of range falls back to the guitar rather than failing.
        return which >= 0 && which < All.Length ? All[which] : All[Guitar];
    }

    public static readonly Instrument[] All = new Instrument[] {
        new Instrument { name = "guitar", icon = Guitar,
            clips = new string[] { "guit_do1", "guit_reb1", "guit_re1", "guit_mib1", "guit_mi1",
                "guit_fa1", "guit_solb1", "guit_sol1", "guit_lab1", "guit_la1", "guit_sib1", "guit_si1",
                "guit_do2", "guit_reb2", "guit_re2", "guit_mib2", "guit_mi2", "guit_fa2", "guit_solb2",
                "guit_sol2", "guit_lab2", "guit_la2", "guit_sib2", "guit_si2", "guit_do3" } },

        // One sample, so every key is a shift of the same recording.
        new Instrument { name = "ocarina", icon = Ocarina,
            clips = new string[] { "Ocarina_C" },
            sampled = new int[] { 0 } },

        // One clip per drum, laid out over the keys by keyMap.
        new Instrument { name = "drum", icon = Drum,
            clips = new string[] { "drum_kick", "drum_snare", "drum_hat", "drum_tok",
                "drum_crash1", "drum_crash2", "drum_tom1", "drum_tom2", "drum_tom3",
                "drum_tom4", "drum_tom5", "drum_tom6" },
            keyMap = new int[] {
                 7,  8,  9, 10, 11,        -1, -1,
                10, 11,  0,  1,  2,         3,  4,  5,
                 6,  0,  1,  2,  3,         4,  5,  6,
                 7,  8,  9
            } },
    };
}
