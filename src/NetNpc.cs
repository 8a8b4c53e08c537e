using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// A person who lives on this map: walked near home by the host, followed by
/// every other copy, and able to be spoken to.
/// </summary>
public class NetNpc : MonoBehaviour
{
    public string id = "";
    public string npcName = "";
    public float leash = 4f;
    public string homeDir = "down";
    public string dialogEn = "";
    public string dialogFr = "";
    public string dialogQc = "";

    /// <summary>Rests 2.5-6s between wanders, and then walks at most one
    /// tile.</summary>
    const float RestMin = 2.5f;
    const float RestMax = 6f, StepDistance = 1f;
    const float Speed = 1.4f;

    /// <summary>How close is close enough to call the point we were walking to
    /// reached, so a draw that lands one pixel short of it does not make the man
    /// twitch between "still" and "start over" forever.</summary>
    const float Close = 0.05f;

    /// <summary>For how long after a step still counts as walking for the frame
    /// to show.</summary>
    const float WalkHold = 0.2f;

    /// <summary>How far off the server's position a copy may drift before it
    /// is snapped there.</summary>
    const float SnapDistance = 1.5f;

    private Vector2 home;
    private Vector2 target;
    private Vector2 remote;
    private float restUntil = 0f;
    private bool placed = false;
    private float lastMoved = -999f;
    private string facing = "down";
    private int sprite = -1;
    private RaycastHit2D[] hits = new RaycastHit2D[4];
    private Rigidbody2D rb;
    private ContactFilter2D solidOnly;
    private SpriteRenderer body;
    private Sprite[] frames;
    private int step = 0;
    private float stepAt = 0f;

    public string[] Lines
    {
        get
        {
            string picked = Lang.Pick(dialogEn, dialogFr, dialogQc);
            return string.IsNullOrEmpty(picked) ? new string[0] : picked.Split('|');
        }
    }

    /// <summary>
    /// Which NPC is mid-conversation right now, or nothing.
    /// </summary>
    public static string TalkingId
    {
        get { return talking != null && Dialog.Open ? talking.id : ""; }
    }
    static NetNpc talking;

    /// <summary>Every NPC in this room, so the one Z can speak to can be
    /// found.</summary>
    static readonly System.Collections.Generic.List<NetNpc> all = new System.Collections.Generic.List<NetNpc>();

    void OnEnable() { all.Add(this); }

    void OnDisable() { all.Remove(this); }

    /// <summary>Whether collisions with the local player are being ignored
    /// because the player is dead.</summary>
    bool ghosting;

    void Awake()
    {
        Rigidbody2D rigid = GetComponent<Rigidbody2D>();
        if (rigid == null)
        {
            rigid = gameObject.AddComponent<Rigidbody2D>();
        }
        // Kinematic, so physics never pushes him; NeverSleep keeps Rigidbody2D.Cast and trigger
        // stays working while he stands still.
        rigid.bodyType = RigidbodyType2D.Kinematic;
        rigid.sleepMode = RigidbodySleepMode2D.NeverSleep;
        rb = rigid;
        solidOnly = new ContactFilter2D();
        solidOnly.useTriggers = false;
        solidOnly.useLayerMask = false;
        if (GetComponent<SortingGroup>() == null)
        {
            gameObject.AddComponent<SortingGroup>();
        }
        body = GetComponentInChildren<SpriteRenderer>();
        if (body == null)
        {
            GameObject holder = new GameObject("Body");
            holder.transform.SetParent(transform, false);
            body = holder.AddComponent<SpriteRenderer>();
        }
    }

    public void Apply(NetNpcState s, bool amHost)
    {
        id = s.id;
        leash = s.leash;
        home = new Vector2(s.homeX, s.homeY);
        if (Charset.IsDir(s.homeDir))
        {
            homeDir = s.homeDir;
        }
        // The sheet is only loaded again when the sprite number changes.
        if (sprite != s.sprite)
        {
            sprite = s.sprite;
            frames = Resources.LoadAll<Sprite>("Charsets/npc/" + sprite);
            if (frames == null || frames.Length == 0)
            {
                Debug.LogWarning("[NetNpc] " + s.id + " wants Charsets/npc/" + sprite + " and there is no such sheet - 1 to 100 exist.");
            }
        }
        if (s.full == 1)
        {
            npcName = s.name;
            dialogEn = s.dialogEn;
            dialogFr = s.dialogFr;
            dialogQc = s.dialogQc;
        }
        remote = new Vector2(s.x, s.y);
        // The first record places him outright and starts a rest, so he does not walk in from the
        // origin.
        if (!placed)
        {
            placed = true;
            transform.position = new Vector3(s.x, s.y, 0);
            target = remote;
            restUntil = Time.time + Random.Range(RestMin, RestMax);
        }
        // A copy that has caught up with the server's position takes the
        // server's facing too.
        if (!amHost && Vector2.Distance(transform.position, remote) < 0.001f)
        {
            facing = s.dir;
        }
    }

    public NetNpcState Report()
    {
        return new NetNpcState
        {
            id = id,
            x = transform.position.x,
            y = transform.position.y,
            dir = facing,
        };
    }

    private void Update()
    {
        bool host = NetSync.instance != null && NetSync.instance.IsHost;
        if (talking == this && !Dialog.Open)
        {
            talking = null;
            // Stop where he stands once the talk ends, rather than finish an old step.
            if (host) { target = transform.position; }
        }
        // On the host, a person in conversation or reported busy neither wanders nor follows.
        bool held = host
            && ((talking == this && Dialog.Open) || (NetSync.instance != null && NetSync.instance.BusyNpc(id)));
        Vector2 before = transform.position;
        if (!held)
        {
            if (host)
            {
                Wander();
            }
            else
            {
                Follow();
            }
        }
        // While talking, he faces the player.
        Vector2 movedBy = (Vector2)transform.position - before;
        if (talking == this && Dialog.Open)
        {
            GameObject player = GameObject.Find("/Player");
            if (player != null)
            {
                Face((Vector2)player.transform.position - (Vector2)transform.position);
            }
        }
        else if (leash <= 0f)
        {
            // Asked not to move, so he keeps facing his home direction.
            facing = homeDir;
        }
        else
        {
            Face(movedBy);
        }
        if (movedBy.sqrMagnitude > 0.0000001f)
        {
            lastMoved = Time.time;
        }
        Animate();
        Sort();
        Ghost();
    }

    /// <summary>
    /// While the local player is dead, their body passes through this NPC.
    /// </summary>
    void Ghost()
    {
        // Only acts when the player's life state changes, so collisions are not set again every
        // frame.
        if (ghosting == !Globals.alive)
        {
            return;
        }
        GameObject me = GameObject.Find("/Player");
        if (me == null)
        {
            return;
        }
        // Set only once the player is found, so a missing player is tried again next frame.
        ghosting = !Globals.alive;
        foreach (Collider2D mine in GetComponentsInChildren<Collider2D>())
        {
            if (mine == null || mine.isTrigger)
            {
                continue;
            }
            foreach (Collider2D hero in me.GetComponents<Collider2D>())
            {
                if (hero != null && !hero.isTrigger)
                {
                    Physics2D.IgnoreCollision(mine, hero, ghosting);
                }
            }
        }
    }

    /// <summary>
    /// Stand still, then take one step of at most a tile in one straight line,
    /// then stand still again. No way home: if the man has wandered over the
    /// leash he is not walked back over it here.
    /// </summary>
    void Wander()
    {
        Vector2 pos = transform.position;
        if (Vector2.Distance(pos, target) > Close)
        {
            Vector2 move = Vector2.MoveTowards(pos, target, Speed * Time.deltaTime);
            // If the step is going to run into something solid, stop at it.
            if (Blocked(move - pos))
            {
                // Giving up the step makes the next frame count as arrived and start a rest.
                target = pos;
                return;
            }
            transform.position = new Vector3(move.x, move.y, 0);
            return;
        }

        // At the point; rest for a beat before deciding the next one.
        if (Time.time < restUntil)
        {
            return;
        }
        restUntil = Time.time + Random.Range(RestMin, RestMax);
        if (leash <= 0f)
        {
            return;
        }

        Vector2 dir;
        switch (Random.Range(0, 4))
        {
            case 0: dir = Vector2.up; break;
            case 1: dir = Vector2.down; break;
            case 2: dir = Vector2.left; break;
            default: dir = Vector2.right; break;
        }
        // Back the way we came if this step would take us off the leash.
        Vector2 chosen = pos + dir * StepDistance;
        // Steps one tile the other way instead. From a point already past the leash that can still
        // stay outside it.
        if (Vector2.Distance(chosen, home) > leash)
        {
            chosen = pos - dir * StepDistance;
        }

        target = chosen;
    }

    private void Follow()
    {
        Vector2 pos = transform.position;
        float gap = Vector2.Distance(pos, remote);
        if (gap < 0.001f)
        {
            return;
        }
        // A gap over 1.5 units is jumped to rather than walked.
        if (gap > SnapDistance)
        {
            transform.position = new Vector3(remote.x, remote.y, 0);
            return;
        }
        Vector2 move = Vector2.MoveTowards(pos, remote, Speed * Time.deltaTime);
        // Stops against the same solid colliders `Wander` stops at.
        if (Blocked(move - pos))
        {
            return;
        }
        transform.position = new Vector3(move.x, move.y, 0);
    }

    /// <summary>
    /// `Rigidbody2D.Cast` along the move: whether the body runs into a solid
    /// collider facing it.
    /// </summary>
    private bool Blocked(Vector2 move)
    {
        if (rb == null || move.sqrMagnitude < 0.000001f)
        {
            return false;
        }
        Vector2 dir = move.normalized;
        int hitCount = rb.Cast(dir, solidOnly, hits, move.magnitude);
        for (int i = 0; i < hitCount; i++)
        {
            // Only a surface facing the move counts, so a collider he is leaving or sliding past
            // does not hold him.
            if (Vector2.Dot(dir, hits[i].normal) < 0f) { return true; }
        }
        return false;
    }

    private void Face(Vector2 move)
    {
        if (move.sqrMagnitude < 0.000001f)
        {
            return;
        }
        facing = Toward(move);
    }

    /// <summary>
    /// Ties between x and y go to up or down.
    /// </summary>
    private static string Toward(Vector2 v)
    {
        if (Mathf.Abs(v.x) > Mathf.Abs(v.y))
        {
            return v.x > 0f ? "right" : "left";
        }
        return v.y > 0f ? "up" : "down";
    }

    void Animate()
    {
        if (body == null)
        {
            return;
        }
        if (!Globals.alive)
        {
            // Hidden while the local player is dead.
            body.enabled = false;
            return;
        }
        if (!body.enabled)
        {
            body.enabled = true;
        }
        if (frames == null || frames.Length == 0)
        {
            return;
        }
        // Standing frame 1 once WalkHold (0.2s) passes without a move; walking cycles 0, 1, 2
        // every 0.18s.
        if (Time.time - lastMoved >= WalkHold)
        {
            body.sprite = Frame(1);
            return;
        }
        if (Time.time - stepAt > 0.18f)
        {
            stepAt = Time.time;
            step = (step + 1) % 3;
        }
        body.sprite = Frame(step);
    }

    private Sprite Frame(int which)
    {
        int part = Charset.Part(facing, Mathf.Clamp(which, 0, 2));
        // A part outside the sheet falls back to its first frame.
        return part < 0 || part >= frames.Length ? frames[0] : frames[part];
    }

    /// <summary>
    /// Drawn behind the player when standing above them, in front when below.
    /// </summary>
    void Sort()
    {
        SortingGroup group = GetComponent<SortingGroup>();
        if (group == null)
        {
            return;
        }
        GameObject p = GameObject.Find("/Player");
        if (p == null)
        {
            return;
        }
        // Orders 3 and 5 lie either side of what the player is drawn at.
        group.sortingOrder = transform.position.y > p.transform.position.y ? 3 : 5;
    }

    // -- speaking to one ---------------------------------------------------

    /// <summary>
    /// When the local player's body was last inside this NPC's trigger zone.
    /// </summary>
    float inZoneAt = -1f;

    /// <summary>How long a touch on an NPC's zone still counts after the player
    /// pulls away.</summary>
    const float LingerFor = 0.15f;

    /// <summary>
    /// The zone counts for LingerFor (0.15s) after the last stay, so a frame without a trigger call
    /// does not break it.
    /// </summary>
    public bool PlayerInZone { get { return Time.time - inZoneAt < LingerFor; } }

    void OnTriggerStay2D(Collider2D other)
    {
        // Only the player's solid body counts, not their trigger colliders.
        if (other == null || other.isTrigger) { return; }
        if (other.GetComponentInParent<Movement>() == null) { return; }
        inZoneAt = Time.time;
    }

    /// <summary>
    /// Speak to the first NPC in this room that has lines, has the player in
    /// its zone and is in the direction the player faces.
    /// </summary>
    public static bool TryUse()
    {
        if (Dialog.Open) { return false; }
        GameObject player = GameObject.Find("/Player");
        if (player == null) { return false; }

        Vector2 feet = Feet(player);
        string dir = Movement.player_anim_direction;

        NetNpc chosen = null;
        foreach (NetNpc n in all)
        {
            if (n == null || n.Lines.Length == 0) { continue; }
            if (!n.PlayerInZone) { continue; }
            // Must match the player's facing exactly, so someone off to the side is not spoken to.
            if (Toward(n.Middle() - feet) != dir) { continue; }
            chosen = n;
            break;
        }
        if (chosen == null) { return false; }

        talking = chosen;
        // Halts any step in progress so he stays put while the dialogue opens.
        chosen.target = chosen.transform.position;
        chosen.Face(feet - chosen.Middle());
        Dialog.Show(chosen.Lines);
        return true;
    }

    /// <summary>
    /// Where "in front of" is measured from, on a man: the middle of his
    /// first solid collider rather than the point his transform happens to be.
    /// </summary>
    public Vector2 Middle()
    {
        foreach (Collider2D c in GetComponentsInChildren<Collider2D>())
        {
            if (c == null || c.isTrigger) { continue; }
            return (Vector2)c.bounds.center;
        }
        return (Vector2)transform.position;
    }

    /// <summary>
    /// Where the player is measured from: the centre of all their solid
    /// colliders together.
    /// </summary>
    static Vector2 Feet(GameObject player)
    {
        Collider2D[] cols = player.GetComponents<Collider2D>();

        Bounds bounds = default;
        bool any = false;
        foreach (Collider2D c in cols)
        {
            if (c == null || c.isTrigger)
            {
                continue;
            }
            if (!any)
            {
                bounds = c.bounds;
                any = true;
            }
            else
            {
                bounds.Encapsulate(c.bounds);
            }
        }

        if (!any)
        {
            return (Vector2)player.transform.position;
        }
        return bounds.center;
    }
}
