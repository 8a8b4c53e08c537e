using UnityEngine;

public class WaterDroplet : MonoBehaviour
{
    // Frame numbers in Events/waterSplash: the flight loops, the splash plays once on landing.
    private static readonly int[] FlyFrames    = { 9, 15, 10, 15 };
    private static readonly int[] RippleFrames = { 11, 12, 13, 14 };

    private const float FlyFrameSeconds    = 0.09f;
    private const float RippleFrameSeconds = 0.11f;

    private const string Sheet = "Events/waterSplash";

    /// <summary>How far this droplet flies, in tiles, before it lands on its own.</summary>
    public const float Range = 4f;

    /// <summary>How long a full flight takes, in seconds.</summary>
    public const float Flight = 0.9f;

    private const float HitPixels  = 7f;    // reach for hitting a player
    private const float WallPixels = 3f;    // reach for stopping against a wall
    private const float PixelsPerUnit = 16f;

    private NetEnemy owner;
    private Vector2 step;
    private float travelled;

    private SpriteRenderer art;
    private bool landed;
    private float frameAt;
    private int frame;

    private const string MoveSound = "bubble_move";
    private const int MoveSounds = 3;
    private const string PopSound = "bubble_pop";

    // Loops the flight sound, then plays the pop on landing.
    private AudioSource sound;

    private static Collider2D[] found = new Collider2D[8];

    private static Sprite[] frames;
    private static bool sheetTried;

    // Triggers included, so player colliders are found as well as walls.
    private static ContactFilter2D anything;
    private static bool filterReady;

    public static void Fire(NetEnemy owner, Vector2 from, Vector2 aim)
    {
        Vector2 step = aim - from;
        // Aiming at its own position would give a zero direction, so the droplet falls straight
        // down instead.
        if (step.sqrMagnitude < 0.0001f) step = Vector2.down;

        LoadSheet();
        // LoadSheet runs only once, so if the first load fails, every later Fire also returns
        // here.
        if (Frame(FlyFrames[0]) == null) return;      // not sliced: an invisible shot is worse than none

        GameObject go = new GameObject("Water droplet");
        go.transform.position = new Vector3(from.x, from.y, 0f);

        WaterDroplet d = go.AddComponent<WaterDroplet>();
        d.owner = owner;
        d.step = step.normalized;

        d.art = go.AddComponent<SpriteRenderer>();
        d.art.sprite = Frame(FlyFrames[0]);
        d.art.sortingOrder = 5;

        // Drawn on the same sorting layer as its caster.
        SpriteRenderer casterArt = owner != null ? owner.GetComponent<SpriteRenderer>() : null;
        if (casterArt != null) d.art.sortingLayerID = casterArt.sortingLayerID;

        d.sound = go.AddComponent<AudioSource>();
        d.sound.playOnAwake = false;
        d.sound.spatialBlend = 0f;    // 2D sound, volume set by distance through Sfx.VolumeAt
        // The flight sound loops until Land stops it.
        d.sound.loop = true;
        d.sound.clip = Sfx.Clip(Sfx.Cycled(MoveSound, MoveSounds));
        if (d.sound.clip != null) { d.sound.volume = Sfx.VolumeAt(from); d.sound.Play(); }
    }

    private static void LoadSheet()
    {
        if (sheetTried) return;
        sheetTried = true;

        Sprite[] all = Resources.LoadAll<Sprite>(Sheet);
        if (all == null || all.Length == 0)
        {
            // Easy to miss: an unsliced sheet looks perfectly healthy in the project, Load comes back empty, and the shot simply never appears.
            Debug.LogWarning("[WaterDroplet] Resources/" + Sheet + " is missing or has never been sliced - no droplet will be drawn. An unsliced sheet looks perfectly normal in the project and simply returns nothing.");
            return;
        }

        int top = 0;
        // Sprites whose names hold no number give -1 and are left out of the frames array, which
        // may leave gaps as nulls.
        for (int i = 0; i < all.Length; i++) top = Mathf.Max(top, NumberIn(all[i].name));

        frames = new Sprite[top + 1];
        for (int i = 0; i < all.Length; i++)
        {
            int n = NumberIn(all[i].name);
            if (n >= 0) frames[n] = all[i];
        }
    }

    private static Sprite Frame(int n) => frames != null && n >= 0 && n < frames.Length ? frames[n] : null;

    /// <summary>Sliced sprites end in <c>_number</c>; that number is the frame index.</summary>
    private static int NumberIn(string name)
    {
        int under = name.LastIndexOf('_');
        if (under < 0 || under == name.Length - 1) return -1;
        int n;
        return int.TryParse(name.Substring(under + 1), out n) ? n : -1;
    }

    private void Update()
    {
        // After landing the splash plays to its end before the droplet is removed.
        Animate(landed ? RippleFrames : FlyFrames, landed ? RippleFrameSeconds : FlyFrameSeconds);
        if (landed) return;

        // The speed is Range / Flight = 4 / 0.9, about 4.44 tiles per second, so a droplet that
        // hits nothing lands after about 0.9 s.
        float move = Range / Flight * Time.deltaTime;
        travelled += move;
        transform.position += (Vector3)(step * move);
        if (sound != null) sound.volume = Sfx.VolumeAt(transform.position);

        // Brings the colliders up to the position just moved to before the overlap checks run.
        Physics2D.SyncTransforms();

        if (Check()) return;
        // An empty name means the droplet ran out of range, and Land skips the debug log for it.
        if (travelled >= Range) Land("");
    }

    private void Animate(int[] list, float hold)
    {
        if (Time.time < frameAt) return;
        frameAt = Time.time + hold;
        if (frame >= list.Length)
        {
            if (!landed) return;                // a drop loops until it meets something; the splash plays once and then goes
            art.enabled = false;
            // Kept until the pop has finished playing.
            if (sound == null || !sound.isPlaying) Destroy(gameObject);
            return;
        }

        Sprite s = Frame(list[frame]);
        if (s != null) art.sprite = s;

        frame++;
        // In flight the frame wraps to 0. After landing it runs past the end to trigger the
        // removal above.
        if (!landed && frame >= list.Length) frame = 0;
    }

    /// <summary>What this droplet has met, if anything.</summary>
    private bool Check()
    {
        if (!filterReady) { anything = default(ContactFilter2D); anything.useTriggers = true; filterReady = true; }

        // Players are looked for first, with the wider reach; walls after, with the narrower one.
        int n = Physics2D.OverlapCircle(transform.position, HitPixels / PixelsPerUnit, anything, found);
        for (int i = 0; i < n; i++)
        {
            Collider2D c = found[i];
            if (!Candidate(c)) continue;

            if (NetEnemy.IsPlayerCollider(c))
            {
                Hit(c);
                Land("player " + c.gameObject.name);
                return true;
            }
        }

        n = Physics2D.OverlapCircle(transform.position, WallPixels / PixelsPerUnit, anything, found);
        for (int i = 0; i < n; i++)
        {
            Collider2D c = found[i];
            // Triggers can be players or zones, never solid walls, so only solid colliders stop
            // the droplet here.
            if (!Candidate(c) || c.isTrigger) continue;
            Land(c.gameObject.name);
            return true;
        }
        return false;
    }

    /// <summary>Only on the host: records on the owner, in <see cref="NetEnemy.splashUid"/>, which living player the droplet hit.</summary>
    private void Hit(Collider2D c)
    {
        if (owner == null) return;
        // Only the host decides a hit, so each hit is recorded once, not once per client.
        if (NetSync.instance == null || !NetSync.instance.IsHost) return;

        // A carried local player is not hit.
        if (c.GetComponentInParent<Movement>() != null) { if (!Globals.alive || CarriedBody.Carried) return; owner.splashUid = Globals.uid; return; }

        RemotePlayerV2 p = c.GetComponentInParent<RemotePlayerV2>();
        // A later hit in the same flight overwrites splashUid, but Land stops the droplet after
        // the first one.
        if (p != null && p.IsAlive && !string.IsNullOrEmpty(p.uid)) owner.splashUid = p.uid;
    }

    /// <summary>Stops the flight and starts the splash; in debug builds logs how far it got and what it stopped on.</summary>
    private void Land(string what)
    {
        landed = true;
        if (Globals.debug && what != "") Debug.Log("[WaterDroplet] stopped after " + travelled.ToString("0.00") + " of " + Range.ToString() + " tiles, on: " + what);

        if (sound != null)
        {
            sound.Stop();
            sound.loop = false;
            sound.volume = Sfx.VolumeAt(transform.position);
            AudioClip impact = Sfx.Clip(PopSound);
            if (impact != null) sound.PlayOneShot(impact);
        }

        frame = 0;
        // Resetting frameAt lets the first splash frame show on the very next Update.
        frameAt = 0f;
    }

    /// <summary>Can the droplet stop against this? Not against enemies, and not against a sword hitbox.</summary>
    private static bool Candidate(Collider2D c)
    {
        if (c == null) return false;
        if (c.GetComponentInParent<NetEnemy>() != null) return false;
        if (c.gameObject.name == "Hitbox") return false;     // a swing's own sword box: touching one is not hitting the player standing behind it
        return true;
    }
}
