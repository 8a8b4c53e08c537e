using System.Collections;
using UnityEngine;

/// <summary>
/// The beetle. Most of the time it walks after you like anything else, but every so often it stops,
/// the body is hidden, and a copy made from the live body's sprite hops in an arc towards you or
/// somewhere nearby. The copy takes the real sprite every frame, so a change to it shows in the air too.
///
/// On the host the real enemy is moved along the jump. It cannot be touched while it is in the air,
/// and when the hop ends the body is shown again where it landed.
///
/// The shadow and the copy are made at runtime and tagged HideFlags.DontSave, so they are never saved
/// with the object they belong to.
/// </summary>
public class Bug : EnemyBehavior
{
    // ------------------------------------------------------------ tuned for Bugs

    // How often there is a decision.
    const float RollEvery = 1f;

    /// <summary>
    /// The chance of jumping, stepped. Each roll that does not jump adds another third to the chance
    /// (1/3, then 2/3, then all of it), and a jump takes it back to a third.
    /// </summary>
    const float ChanceStep = 1f / 3f;

    // How often a jump is aimed at the player rather than a random direction.
    const float ChanceAtPlayer = 0.75f;

    // How long the hop lasts.
    const float JumpSeconds = 0.5f;

    // How far a jump reaches, in world units.
    const float MinDistance = 4f;
    /// <summary>
    /// A jump's length is picked uniformly from MinDistance to MaxDistance, e.g. anywhere from 4 to
    /// 5 units, before Reachable shortens it.
    /// </summary>
    const float MaxDistance = 5f;

    // How far inside its give-up distance the beetle counts as out of range and jumps back home.
    const float LeashMargin = 5f;

    // The arc's peak, above the ground the body stands on.
    const float ArcHeight = 1.1f;
    /// <summary>
    /// Local to the bug's transform, so with a root scale of 2 the shadow sits 1.5 world units
    /// below the root.
    /// </summary>
    const float GroundDropY = -0.75f; // the shadow, in the bug's own units: feet level

    // The shadow is made at runtime from this sprite in Resources.
    const string ShadowSprite = "Events/bugShadow";
    // How much the shadow shrinks at the peak of the hop, so a smaller shadow reads as height.
    const float ShadowShrink = 0.35f;

    const string WalkSound = "bug_walk";

    // The copy in the air draws at this order, whatever the body's.
    const int CopyOrder = 5;

    // ------------------------------------------------------------ state

    float nextRoll;
    /// <summary>
    /// Time of the last Think call, used to spot a gap in thinking such as a pause in the chase.
    /// </summary>
    float lastThink;
    /// <summary>
    /// Rolls without a jump since the last jump; with ChanceStep this gives 1/3, 2/3, then a
    /// certain jump on the third roll.
    /// </summary>
    int misses;

    /// <summary>
    /// The hop in progress, or null; Play stops it before starting another so two hops never move
    /// the body at once.
    /// </summary>
    Coroutine running;
    /// <summary>
    /// Added to this object the first time the beetle walks with a clip available, then reused;
    /// null until then.
    /// </summary>
    AudioSource walking;

    // The two stand-ins for the body, plus the body's own renderer. Objects only, no physics.
    SpriteRenderer shadow;
    SpriteRenderer fake;
    /// <summary>
    /// Found in children at Awake; may be null, and every use below checks for that.
    /// </summary>
    SpriteRenderer real;

    protected override void Awake()
    {
        base.Awake();
        real = GetComponentInChildren<SpriteRenderer>();
    }

    // ================================================================ deciding

    public override void Think(Transform target)
    {
        // Thinking that has paused for more than half a second starts afresh: the misses are
        // forgotten and the next roll is a full interval away.
        if (Time.time - lastThink > 0.5f) { nextRoll = Time.time + RollEvery; misses = 0; }
        // Stamped every call so the gap test above only fires after Think has not run for half a
        // second.
        lastThink = Time.time;

        if (Time.time < nextRoll) return;
        nextRoll = Time.time + RollEvery;

        // Chance is (misses+1)/3: 1/3, then 2/3, then 1, where Random.value (at most 1) can no
        // longer exceed it.
        if (Random.value > (misses + 1) * ChanceStep) { misses++; return; }

        misses = 0;
        // The jump is only requested here; it starts when Play is called with "jump".
        enemy.RequestAction("jump");
    }

    // ================================================================ doing

    // Starts the hop. A hop already running is replaced by the new one.
    public override void Play(string action)
    {
        if (action != "jump") return;

        if (running != null) StopCoroutine(running);
        running = StartCoroutine(Jump());
    }

    // The walking sound loops while the beetle chases on foot, at a volume for where it is.
    void Update()
    {
        // Silent while in the air, since untouchable is set for the whole hop.
        bool walkingNow = enemy != null && enemy.IsChasing && !enemy.IsDead && !enemy.untouchable;

        if (walkingNow && walking == null)
        {
            AudioClip c = Sfx.Clip(WalkSound);
            // Without the clip no source is made, and this is tried again every frame while
            // walking.
            if (c != null)
            {
                walking = gameObject.AddComponent<AudioSource>();
                walking.playOnAwake  = false;
                // Fully 2D sound; distance is carried by the volume set below instead.
                walking.spatialBlend = 0f;
                walking.loop         = true;
                walking.clip         = c;
                walking.Play();
            }
        }

        if (walking != null)
        {
            if (walkingNow)
            {
                if (!walking.isPlaying) walking.Play();
                walking.volume = Sfx.VolumeAt(transform.position);
            }
            else if (walking.isPlaying)
            {
                walking.Stop();
            }
        }
    }

    // A beetle can be disabled mid-hop, and the copy has to vanish with it.
    void OnDisable()
    {
        // Hides the copy and shadow and clears hidden and untouchable, as the coroutine stopped by
        // disabling will never reach its own finish.
        Land();

        // And it is no longer busy, or a bug disabled in the air would never walk again.
        if (enemy != null) enemy.busy = false;

        // Disabling the component alone does not stop a coroutine, so the hop is stopped here and
        // the next Play starts fresh.
        if (running != null) StopCoroutine(running);
        running = null;
    }

    IEnumerator Jump()
    {
        // Only the host picks a destination and moves the body; elsewhere to equals from and only
        // the copy rises and falls.
        bool host = NetSync.instance != null && NetSync.instance.IsHost;

        // While the copy is up the body is hidden, not walked and not hittable.
        enemy.busy      = true;
        enemy.hidden    = true;
        enemy.untouchable = true; // the body is away, so there is nothing to be hit by

        Vector2 from = transform.position;
        Vector2 to   = from;
        if (host)
        {
            to = Destination(from);

            // It faces the way it is going before it leaves; the copy shows the same sprite.
            Vector2 go = to - from;
            // Skipped for a hop on the spot, which would have no direction to face.
            if (go.sqrMagnitude > 0.0001f) enemy.dir = Facing(go);
        }
        MakeParts();

        float t = 0f;
        Vector2 at = from;
        // k reached last frame; each frame moves by k - wasK of the whole jump, so the shares add
        // up to exactly to - from.
        float wasK = 0f;
        while (t < JumpSeconds)
        {
            t += Time.deltaTime;
            // Clamped so a long last frame cannot carry the body past the landing point.
            float k = Mathf.Clamp01(t / JumpSeconds);

            if (host)
            {
                // The host moves the body along the jump by the share of it covered this frame.
                Vector2 want = (to - from) * (k - wasK);
                at += want;
                transform.position = new Vector3(at.x, at.y, transform.position.z);
                // Lets the physics queries made this frame see the body at its new place.
                Physics2D.SyncTransforms();
            }

            wasK = k;

            Draw(k);
            yield return null;
        }

        // Normal finish: the same clearing as OnDisable, then busy is cleared so the chase takes
        // over again.
        Land();

        enemy.busy      = false;
        enemy.hidden    = false;
        enemy.untouchable = false;
        running         = null;
    }

    /// <summary>
    /// Where the jump lands. Past its ring the beetle jumps towards home. Otherwise it usually jumps
    /// at the player it is after, and in a random direction when it does not or cannot. Every jump is
    /// MinDistance to MaxDistance long, cut short where the way is blocked.
    /// </summary>
    Vector2 Destination(Vector2 from)
    {
        Vector2 away = Vector2.zero;

        // Out past its ring it jumps back towards home.
        float ring = Ring();
        // A ring of 0 means no leash, so the home jump never happens.
        if (ring > 0f && Vector2.Distance(from, enemy.homePos) > ring)
        {
            Vector2 toHome = enemy.homePos - from;
            if (toHome.sqrMagnitude > 0.0001f)
                return from + Reachable(toHome.normalized * Random.Range(MinDistance, MaxDistance));
        }

        if (Random.value < ChanceAtPlayer)
        {
            // Null when there is no NetSync or no player with aggroUid; the random direction below
            // covers that.
            Transform p = NetSync.instance != null ? NetSync.instance.FindPlayer(enemy.aggroUid) : null;
            if (p != null) away = (Vector2)p.position - from;
        }

        // Also catches a player standing on the beetle, where the direction would be undefined.
        if (away.sqrMagnitude < 0.0001f)
        {
            float a = Random.Range(0f, Mathf.PI * 2f);
            away = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
        }

        return from + Reachable(away.normalized * Random.Range(MinDistance, MaxDistance));
    }

    /// <summary>
    /// Shortens a jump a quarter unit at a time until the enemy's own <c>Blocked</c> check lets it
    /// through. If no length works the jump is zero, and the beetle hops on the spot.
    /// </summary>
    Vector2 Reachable(Vector2 away)
    {
        // Without an EnemyChase no check is possible and the jump is returned untouched.
        EnemyChase c = GetComponent<EnemyChase>();
        if (c == null || away == Vector2.zero) return away;

        float len = away.magnitude;
        Vector2 dir = away / len;
        // Only the end point's sweep is tested at each length, e.g. 4.6, 4.35, 4.1 down to 0.35;
        // lengths of 0.25 or less are never tried.
        for (float d = len; d > 0.25f; d -= 0.25f)
            if (!c.Blocked(dir * d)) return dir * d;
        return Vector2.zero;
    }

    /// <summary>
    /// The chase's give-up distance less LeashMargin; 0 when the enemy has no leash.
    /// </summary>
    float Ring()
    {
        EnemyChase c = GetComponent<EnemyChase>();
        if (c == null || c.giveUpDistance <= 0f) return 0f; // no leash at all

        // E.g. a give-up distance of 12 gives a ring of 7; 5 or less gives 0, which Destination
        // reads as no leash.
        return Mathf.Max(0f, c.giveUpDistance - LeashMargin);
    }

    // ================================================================ drawing the copy

    /// <summary>
    /// One shadow and one sprite, both made once and reused on every later jump. Neither has physics
    /// or a collider, so nothing about the copy can get in the way of the real thing.
    /// </summary>
    void MakeParts()
    {
        if (shadow == null)
        {
            var so = new GameObject("Bug shadow");
            // Parented without keeping world position, so it follows the body and is destroyed
            // with it.
            so.transform.SetParent(transform, false);
            so.hideFlags = HideFlags.DontSave; // a child, made at runtime; never saved
            shadow = so.AddComponent<SpriteRenderer>();
            shadow.sprite = Resources.Load<Sprite>(ShadowSprite);
            if (shadow.sprite == null)
                Debug.LogWarning("[Bug] Resources/" + ShadowSprite + " is missing - the jump will have no shadow under it.");

            // Drawn just under the enemy's own sprite.
            if (real != null)
            {
                shadow.sortingLayerID = real.sortingLayerID;
                // One below the body, and below the copy, so it draws beneath both.
                shadow.sortingOrder   = Mathf.Min(real.sortingOrder, CopyOrder) - 1;
            }
        }

        if (fake == null)
        {
            // Not parented, so the copy's place is set in world space each frame in Draw.
            var go = new GameObject("Bug in the air");
            go.hideFlags = HideFlags.DontSave; // made at runtime; see above
            fake = go.AddComponent<SpriteRenderer>();

            if (real != null)
            {
                fake.sortingLayerID = real.sortingLayerID;
                // A fixed order rather than one taken from the body.
                fake.sortingOrder   = CopyOrder;
            }
        }

        // Re-enabled each hop, as Land only disables them.
        shadow.enabled = true;
        fake.enabled   = true;
    }

    // k is 0..1 across the whole jump. The copy takes the real sprite every frame rather than
    // keeping the one it started with, so it follows any change to the enemy's sprite.
    void Draw(float k)
    {
        if (real != null && fake != null)
            fake.sprite = real.sprite;

        float h = Height(k);

        // The copy goes over the ground - raised by h, nothing else.
        if (fake != null) fake.transform.position = transform.position + new Vector3(0f, h, 0f);

        if (shadow != null)
        {
            // A child of the bug itself, so it stays at its feet while the copy rises.
            shadow.transform.localPosition = new Vector3(0f, GroundDropY, 0f);
            // Redone every frame in case the body's order changes mid-hop.
            if (real != null)
                shadow.sortingOrder = Mathf.Min(real.sortingOrder, CopyOrder) - 1;

            // Shrinks with the height, so a smaller shadow reads as "in the air".
            float s = 1f - ShadowShrink * (h / Mathf.Max(0.0001f, ArcHeight));
            // E.g. at the peak h equals ArcHeight, so the scale is 1 - 0.35 = 0.65; at take-off
            // and landing it is 1.
            shadow.transform.localScale = new Vector3(s, s, 1f);
        }
    }

    // A little hop: 0 at both ends, ArcHeight at the middle.
    static float Height(float k)
    {
        // Parabola: k = 0.5 gives 4 × 1.1 × 0.5 × 0.5 = 1.1, the peak; k = 0 or 1 gives 0.
        return 4f * ArcHeight * k * (1f - k);
    }

    // Hides the copy and the shadow and shows the body again. Safe to call from both the normal
    // finish and OnDisable.
    void Land()
    {
        if (fake != null)   fake.enabled   = false;
        if (shadow != null) shadow.enabled = false;

        if (enemy != null)
        {
            enemy.hidden      = false;
            enemy.untouchable = false;
        }
    }

    void OnDestroy()
    {
        // The copy is a root object, so it is not destroyed with the beetle and has to go here.
        if (fake != null)
            Object.Destroy(fake.gameObject);

        // shadow is a child of this transform, so Unity takes it with us.
    }

    // Palette-only heading, same split rule as everything else.
    static string Facing(Vector2 v)
    {
        // Ties go to the horizontal, and an exact zero x counts as right.
        if (Mathf.Abs(v.x) >= Mathf.Abs(v.y)) return v.x < 0f ? "left" : "right";
        return v.y < 0f ? "down" : "up";
    }
}
