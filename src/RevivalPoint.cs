using UnityEngine;

/// <summary>
/// A revival portal. It is drawn and animated only while the player is dead;
/// touching it then revives them.
/// </summary>
public class RevivalPoint : MonoBehaviour
{
    const float FrameTime = 0.08f;

    SpriteRenderer portal;
    Sprite[] frames;
    int frame;
    float next;

    void Awake()
    {
        // Includes inactive children so the portal can be found while hidden.
        portal = GetComponentInChildren<SpriteRenderer>(true);
        // Frames are seated by MusicIcon.IndexOf, so a sprite without an index
        // is left out and any unfilled slot stays null; Update skips those.
        Sprite[] all = Resources.LoadAll<Sprite>("Events/evento2");
        // Finds the highest index to size the array; sprites with no index never raise it.
        int last = -1;
        foreach (Sprite s in all)
        {
            int i = MusicIcon.IndexOf(s);
            if (i > last) last = i;
        }

        // Sized by the highest index, so gaps become null slots; with no indexed sprites this is
        // empty.
        frames = new Sprite[last + 1];
        foreach (Sprite s in all)
        {
            int i = MusicIcon.IndexOf(s);
            if (i >= 0) frames[i] = s;
        }
        if (frames.Length == 0) Debug.LogWarning("[RevivalPoint] nothing at Resources/Events/evento2 - the portal will not be drawn.", this);
    }

    void Update()
    {
        if (portal == null) return;

        // Written only on change; the portal shows exactly while the player is dead.
        if (portal.enabled != !Globals.alive) portal.enabled = !Globals.alive;
        if (Globals.alive || frames == null || frames.Length == 0) return;

        // Steps on real time rather than per render frame.
        if (Time.time < next) return;
        next = Time.time + FrameTime;

        // Wraps through every slot, including null ones, which simply keep the previous sprite.
        frame = (frame + 1) % frames.Length;
        if (frames[frame] != null) portal.sprite = frames[frame];
    }

    void OnTriggerEnter2D(Collider2D other) { TryRevive(other); }
    /// <summary>
    /// Stay as well as Enter, so a player already standing on the portal when they die is revived
    /// without stepping off.
    /// </summary>
    void OnTriggerStay2D(Collider2D other) { TryRevive(other); }

    static void TryRevive(Collider2D other)
    {
        // The alive check keeps Revive from being called again once the player is back.
        if (Globals.alive) return;
        if (other == null) return;
        if (other.GetComponentInParent<Movement>() == null) return;
        Death.Revive();
    }
}
