using System.Collections;
using UnityEngine;

/// <summary>
/// The overworld's music is one cross-fading player: two looping
/// AudioSources, one fading in while the other fades out.
///
/// It lives on its own GameObject named Music that survives scene loads and
/// is built on demand by Ensure or Play.
/// </summary>
public class MusicPlayer : MonoBehaviour
{
    /// <summary>
    /// Each fade tick moves volume by 1/seconds per unscaled second, so a full 0-to-1 fade takes
    /// exactly these seconds.
    /// </summary>
    public const float CrossfadeSeconds = 20f;
    public const float DoorFadeSeconds = 1.8f;
    public const float ArriveFadeSeconds = 1.2f;
    public const float QuickFadeSeconds = 1.0f;

    AudioSource srcA, srcB;
    float volA, volB, targetA, targetB;
    static MusicPlayer instance;
    bool dying;

    public static MusicPlayer Instance
    {
        get
        {
            if (instance != null) return instance;
            var go = GameObject.Find("/Music");
            // Looks only for a root object named Music, which a renamed player that is fading out
            // no longer matches.
            if (go == null) return null;
            instance = go.GetComponent<MusicPlayer>();
            return instance;
        }
    }

    public static float Master => master;
    public static void SetDuck (float value) => duck = Mathf.Clamp01(value);

    public static void TickMaster (float dt) =>
        master = Mathf.MoveTowards(master, masterTarget, masterSpeed * dt);

    static float masterTarget = 1f;
    static float masterSpeed = 99f;
    static float master = 1f;
    static float duck = 1f;

    public static void Ensure (AudioClip clip)
    {
        if (Instance != null) return;
        // With no clip nothing is built, so Instance stays null and the next Play or Ensure tries
        // again.
        if (clip == null) return;
        var go = new GameObject("Music");
        // The player survives scene loads, so music keeps playing across map changes.
        DontDestroyOnLoad(go);
        instance = go.AddComponent<MusicPlayer>();
        instance.Build();
        instance.PlayNow(clip);
    }

    public static void Play (AudioClip clip, float seconds)
    {
        if (clip == null) return;
        var player = Instance;
        if (player == null) { Ensure(clip); return; }
        player.Swap(clip, seconds);
    }

    /// <summary>Fades the current player out and destroys it. It is renamed
    /// and forgotten at once, so a new player can be built meanwhile.</summary>
    public static void FadeOutAndDestroy (float seconds)
    {
        var player = Instance;
        if (player == null) return;
        // Forgotten before the fade starts, so an Ensure during the fade builds a fresh player and
        // leaves this one alone.
        instance = null;
        player.gameObject.name = "MusicFadingOut";
        player.StartCoroutine(player.FadeOutRoutine(seconds));
    }

    public static void SetMaster (float target, float seconds)
    {
        masterTarget = Mathf.Clamp01(target);
        // Zero or negative seconds gives speed 99 per second, which completes a full fade in about
        // 1/99 s.
        masterSpeed = seconds <= 0 ? 99f : 1f / seconds;
    }

    void Build ()
    {
        srcA = gameObject.AddComponent<AudioSource>();
        srcB = gameObject.AddComponent<AudioSource>();
        srcA.loop = srcB.loop = true;
        srcA.playOnAwake = srcB.playOnAwake = false;
        srcA.volume = srcB.volume = 0f;
    }

    bool aIsCurrent = true;

    void PlayNow (AudioClip clip)
    {
        srcA.clip = clip;
        srcA.Play();
        aIsCurrent = true;
        volA = 0; targetA = 1;
        volB = 0; targetB = 0;
        // Fresh players fade in over ArriveFadeSeconds from silence.
        fadeSpeed = 1f / ArriveFadeSeconds;
    }

    void Swap (AudioClip clip, float seconds)
    {
        AudioSource cur = aIsCurrent ? srcA : srcB;
        AudioSource next = aIsCurrent ? srcB : srcA;
        // The clip already current is never restarted.
        if (cur.clip == clip) return;
        // If the other source still holds this clip and is fading out, it keeps playing and its
        // position; the fade just reverses.
        if (next.clip != clip || !next.isPlaying)
        {
            next.clip = clip;
            next.time = 0f;
            next.Play();
        }
        aIsCurrent = !aIsCurrent;
        targetA = aIsCurrent ? 1 : 0;
        targetB = aIsCurrent ? 0 : 1;
        fadeSpeed = seconds <= 0 ? 99f : 1f / seconds;
    }

    float fadeSpeed = 99f;
    float fadeOut = 1f; // whole-player gate for the dying fade - the master is never touched there
    IEnumerator FadeOutRoutine (float seconds)
    {
        // Stops Update so volA and volB freeze; only fadeOut moves from here on.
        dying = true;
        float t = 0f;
        // With zero or negative seconds the loop never runs and the object is destroyed at once.
        while (t < seconds)
        {
            t += Time.unscaledDeltaTime;
            fadeOut = seconds <= 0 ? 0f : 1f - Mathf.Clamp01(t / seconds);
            Apply();
            yield return null;
        }
        Destroy(gameObject);
    }

    void Update ()
    {
        if (dying) return;
        float dt = Time.unscaledDeltaTime;
        volA = Mathf.MoveTowards(volA, targetA, fadeSpeed * dt);
        volB = Mathf.MoveTowards(volB, targetB, fadeSpeed * dt);
        TickMaster(dt);
        Apply();
    }

    void Apply ()
    {
        // All four factors multiply, so duck, master and the dying fade each scale the crossfade
        // without touching it.
        if (srcA != null) srcA.volume = volA * master * duck * fadeOut;
        if (srcB != null) srcB.volume = volB * master * duck * fadeOut;
    }

    /// <summary>The clip on the source that is playing or fading in.</summary>
    public AudioClip CurrentClip
    {
        get
        {
            // After Swap this is the incoming source, even while it is still quiet.
            AudioSource s = aIsCurrent ? srcA : srcB;
            return s == null ? null : s.clip;
        }
    }
}
