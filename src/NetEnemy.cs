using UnityEngine;

/// <summary>
/// An enemy that lives on the server. The host runs it; on every other client
/// this object replays what the server has already decided, drawn a little
/// behind the newest position it was sent.
/// </summary>
public class NetEnemy : MonoBehaviour
{
    [HideInInspector] public string enemyId = "";
    [HideInInspector] public int maxHp = 10;
    [HideInInspector] public int currentHp = 10;
    [HideInInspector] public int respawnSeconds = 30;
    [HideInInspector] public Vector2 homePos;

    [HideInInspector] public int atk;
    [HideInInspector] public int def;

    /// <summary>How long after <c>calmedAt</c> a target sent by the server is
    /// not taken as aggro.</summary>
    const float CalmGuard = 0.6f;
    [HideInInspector] public float calmedAt = -99f;

    public string dir = "down";
    public string state = "idle";
    public string aggroUid = "";
    public string attackers = "";
    public int stateSeq;
    [HideInInspector] public float respawnIn;

    [HideInInspector] public int lastDmg;
    [HideInInspector] public int lastDmgSeq;
    [HideInInspector] public bool lastCrit;

    [Tooltip("How long the blink lasts when this enemy is hit.")]
    public float hurtFlashTime = 0.25f;
    public int hurtFlashes = 2;

    [Tooltip("Where the death puff appears, in pixels from this enemy's centre. Positive y is up.")]
    public float puffOffsetX = 0f;
    public float puffOffsetY = -8f;

    /// <summary>While set, the brain stops acting.</summary>
    [HideInInspector] public bool busy = false;

    [HideInInspector] public int actionSeq = 0;

    [HideInInspector] public string action = "";

    [HideInInspector] public string behavior = "";
    [HideInInspector] public string wantAction = "";
    float askedAt;
    const float AskTimeout = 1f;

    EnemyBehavior brain;

    [HideInInspector] public bool hidden = false;
    [HideInInspector] public bool untouchable = false;

    /// <summary>
    /// Whoever is standing on this monster right now: a player's uid, or
    /// nothing. Only ever decided on the host, in <c>FindTouch</c>.
    /// </summary>
    [HideInInspector] public string touchUid = "";

    [HideInInspector] public string splashUid = "";

    static ContactFilter2D touchFilter;
    static bool touchFilterReady;
    static readonly Collider2D[] standingOn = new Collider2D[8];

    public bool IsChasing { get { return state == "chase"; } }
    public bool IsEvading { get { return state == "evade"; } }
    public bool IsDead { get { return state == "dead"; } }
    /// <summary>
    /// The renderers and colliders are gathered once here, inactive children included, so anything
    /// added to the enemy later is never hidden or switched off.
    /// </summary>
    void Awake()
    {
        renderers = GetComponentsInChildren<SpriteRenderer>(true);
        colliders = GetComponentsInChildren<Collider2D>(true);
        flash = GetComponent<SpriteFlash>();
        if (flash == null)
        {
            flash = gameObject.AddComponent<SpriteFlash>();
        }
        gameObject.AddComponent<Reflection>();
    }

    /// <summary>
    /// Tells apart what just arrived from what every drawing frame between
    /// arrivals was asking about, and does what each new beat asks for: hurt,
    /// killed, attack start. Runs once per Update so "this beat started"
    /// means exactly this, rather than being re-asked a hundred times a
    /// second.
    /// </summary>
    void React()
    {
        // First call only: take whatever has already happened as seen, so an enemy that appears
        // mid-fight or already dead shows no hurt, death or attack for the past.
        if (seenSeq < 0)
        {
            seenSeq = stateSeq;
            seenDmgSeq = lastDmgSeq;
            seenDead = IsDead;
            return;
        }

        bool alive = Globals.alive;
        // A hit for 0 shows a zero number with no sound or flash.
        if (lastDmgSeq != seenDmgSeq && lastDmg == 0)
        {
            if (Globals.alive)
            {
                DamageNumber.Show(transform, 0);
            }
        }
        else if (lastDmgSeq != seenDmgSeq && lastDmg > 0)
        {
            if (alive)
            {
                Sfx.PlayAt(gameObject, lastCrit ? "critical" : "Hurt", transform.position, 1f);
            }
            flash.Play(hurtFlashTime, hurtFlashes);
            if (Globals.alive)
            {
                DamageNumber.Show(transform, lastDmg);
            }
            // Music and camera shake only follow hits on a monster aimed at the local player.
            if (Globals.alive && aggroUid == Globals.uid)
            {
                BattleMusic.Engage(this);
            }
            if (Globals.alive && aggroUid == Globals.uid)
            {
                MainCamera.ShakeGiven();
            }
        }

        if (IsDead && !seenDead)
        {
            if (alive)
            {
                Sfx.PlayAt(gameObject, "Dead", transform.position, 1f);
            }
            if (Globals.alive)
            {
                DeathPuff.Play(transform.position, puffOffsetX, puffOffsetY);
            }
        }

        // Back from dead: a longer blink, four flashes over one second, marks the respawn.
        if (!IsDead && seenDead)
        {
            flash.Play(1f, 4);
        }

        // seenActionSeq stays -1 until the first pass here sets it, so the action already running
        // when the enemy first appeared is never replayed.
        if (actionSeq != seenActionSeq && seenActionSeq >= 0 && action != "" && !IsDead)
        {
            wantAction = "";
            if (brain != null) brain.Play(action);
        }
		// Record every counter after acting, so each change is handled exactly once.
		seenSeq = stateSeq;
        seenDmgSeq = lastDmgSeq;
        seenActionSeq = actionSeq;
        seenDead = IsDead;
    }

    public void Init(NetEnemyState s)
    {
        enemyId = s.id;
        maxHp = s.maxHp;
        respawnSeconds = s.respawnSeconds;
        homePos = new Vector2(s.homeX, s.homeY);
        atk = s.atk;
        def = s.def;
        behavior = s.behavior == null ? "" : s.behavior;
        Debug.Log("[NetEnemy] " + enemyId + " type " + s.type + " behavior \"" + behavior + "\"");
        AttachBehavior();
        transform.position = new Vector3(s.x, s.y, 0);
    }

    /// <summary>
    /// Adds the EnemyBehavior named by <c>behavior</c>, if there is one. A
    /// name no class matches is said so instead of silently ignored.
    /// </summary>
    void AttachBehavior()
    {
        if (brain != null || behavior == "")
        {
            return;
        }
        // Spaces are dropped so a name like "Slime Jump" finds the class SlimeJump.
        System.Type type = System.Type.GetType(behavior.Replace(" ", ""));
        if (type == null || !typeof(EnemyBehavior).IsAssignableFrom(type))
        {
            Debug.LogWarning("[NetEnemy] " + name + " wants behavior \"" + behavior
                + "\" but there is no EnemyBehavior class called " + behavior.Replace(" ", "") + " - it will just chase.", this);
            // Cleared so AttachBehavior does not look for the same missing class again.
            behavior = "";
            return;
        }
        brain = (EnemyBehavior)gameObject.AddComponent(type);
    }

    /// <summary>Ask the host to play one beat of this monster's fight.
    /// Nothing here plays it.</summary>
    public void RequestAction(string what)
    {
        wantAction = what;
        askedAt = Time.time;
    }

    /// <summary>
    /// A request the host has not answered within AskTimeout (1s) is dropped, so the brain is never
    /// stalled forever by one lost ask.
    /// </summary>
    public void Think(Transform target)
    {
        if (wantAction != "" && Time.time - askedAt > AskTimeout)
        {
            wantAction = "";
        }
        if (brain != null && !busy && wantAction == "")
        {
            brain.Think(target);
        }
    }

    public float WalkSpeed(float normal)
    {
        return brain == null ? normal : brain.WalkSpeed(normal);
    }

    /// <summary>A person's body counts whether it is the local one (Movement)
    /// or someone else's (RemotePlayerV2); a hit on a wall, a prop, or a
    /// monster is neither.</summary>
    public static bool IsPlayerCollider(Collider2D c)
    {
        if (c == null) { return false; }
        if (c.GetComponentInParent<Movement>() != null) { return true; }
        return c.GetComponentInParent<RemotePlayerV2>() != null;
    }

    /// <summary>
    /// Host side only: back to full health and home, with the position history dropped.
    /// </summary>
    public void Respawn()
    {
        currentHp = maxHp;
        state = "idle";
        aggroUid = "";
        attackers = "";
        // A new stateSeq tells every copy this is a new life.
        stateSeq++;
        respawnIn = 0f;
        transform.position = new Vector3(homePos.x, homePos.y, 0);
        snapshotN = 0;
    }

    /// <summary>
    /// Host side: take the server's health, hits and actions but keep the host's own movement,
    /// snapping only past DriftSnap (4 units).
    /// </summary>
    public void ApplyServerState(NetEnemyState s)
    {
        currentHp = s.hp;
        lastDmg = s.dmg;
        lastDmgSeq = s.dmgSeq;
        lastCrit = s.dmgCrit == 1;
        respawnIn = s.respawnIn;
        action = s.action == null ? "" : s.action;
        actionSeq = s.actionSeq;

        string targetUid = s.target ?? "";
        // A target that arrives within CalmGuard (0.6s) of calmedAt is ignored, so a monster just
        // calmed is not set on by a target already in flight.
        if (targetUid != "" && Time.time - calmedAt > CalmGuard)
        {
            aggroUid = targetUid;
        }
        if (currentHp <= 0)
        {
            state = "dead";
            aggroUid = "";
        }
        else if (state == "dead")
        {
            state = "idle";
            aggroUid = "";
            SnapTo(s.x, s.y);
        }
        else if (aggroUid != "")
        {
            // Only a resting or walking monster is set chasing; evading and other states are left
            // alone.
            if (state == "idle" || state == "walk")
            {
                state = "chase";
            }
        }
        if (!IsDead && Vector2.Distance(transform.position, new Vector2(s.x, s.y)) > DriftSnap)
        {
            SnapTo(s.x, s.y);
        }
    }

    void SnapTo(float sx, float sy)
    {
        transform.position = new Vector3(sx, sy, 0f);
        hasTarget = false;
        snapshotN = 0;
    }

    /// <summary>
    /// Every other client: take the whole state as sent, and queue the position to be drawn
    /// RenderDelay behind.
    /// </summary>
    public void ApplyRemote(NetEnemyState s)
    {
        currentHp = s.hp;
        lastDmg = s.dmg;
        lastDmgSeq = s.dmgSeq;
        lastCrit = s.dmgCrit == 1;
        maxHp = s.maxHp;
        dir = string.IsNullOrEmpty(s.dir) ? "down" : s.dir;
        state = s.state;
        stateSeq = s.seq;
        aggroUid = s.target == null ? "" : s.target;
        attackers = s.attackers == null ? "" : s.attackers;
        respawnIn = s.respawnIn;
        action = s.action == null ? "" : s.action;
        actionSeq = s.actionSeq;

        Vector2 pos = new Vector2(s.x, s.y);
        // The first position, or one over SnapDistance (3 units) away, as after a respawn, is
        // jumped to instead of being slid across.
        if (!hasTarget || Vector2.Distance(transform.position, pos) > SnapDistance)
        {
            hasTarget = true;
            snapshotN = 0;
            transform.position = new Vector3(pos.x, pos.y, 0f);
        }
        Push(pos);
    }

    /// <summary>How far the host's copy may drift from the server's position
    /// before it is snapped there.</summary>
    const float DriftSnap = 4f;

    /// <summary>How far a remote copy may be from a newly sent position before
    /// its history is dropped and it is snapped there.</summary>
    const float SnapDistance = 3f;

    const int SnapshotCount = 12;

    /// <summary>One beat of where this enemy has been, and when it got
    /// there.</summary>
    private struct Snapshot
    {
        public float time;
        public Vector2 pos;
    }

    private readonly Snapshot[] snapshots = new Snapshot[SnapshotCount];
    int snapshotN = 0;

    /// <summary>How far behind the newest beat a remote copy draws this
    /// enemy: any enemy on someone else's screen.</summary>
    private const float RenderDelay = 0.2f;

    bool hasTarget = false;
    int seenSeq = -1;
    int seenDmgSeq = -1;
    int seenActionSeq = -1;
    bool seenDead;

    /// <summary>Store one beat. Once the list is full the oldest one drops
    /// off and the rest slide down, so `snapshots[0]` is always the oldest
    /// one still kept.</summary>
    void Push(Vector2 pos)
    {
        if (snapshotN < SnapshotCount)
        {
            snapshots[snapshotN].time = Time.time;
            snapshots[snapshotN].pos = pos;
            snapshotN++;
            return;
        }
        for (int i = 1; i < SnapshotCount; i++)
        {
            snapshots[i - 1] = snapshots[i];
        }
        snapshots[SnapshotCount - 1].time = Time.time;
        snapshots[SnapshotCount - 1].pos = pos;
    }

    /// <summary>Where this copy should draw the enemy at `renderTime`: between
    /// the two beats on either side of it when there are two, held at the
    /// newest one when that time has caught up with us, or at the oldest when
    /// there is almost nowhere to look up from.</summary>
    Vector3 Sample(float renderTime)
    {
        if (snapshotN == 0)
        {
            return transform.position;
        }
        if (snapshotN == 1)
        {
            return new Vector3(snapshots[0].pos.x, snapshots[0].pos.y, 0f);
        }
        if (renderTime <= snapshots[0].time)
        {
            return new Vector3(snapshots[0].pos.x, snapshots[0].pos.y, 0f);
        }
        Vector2 newest = snapshots[snapshotN - 1].pos;
        if (renderTime >= snapshots[snapshotN - 1].time)
        {
            return new Vector3(newest.x, newest.y, 0f);
        }
        for (int i = 0; i < snapshotN - 1; i++)
        {
            if (renderTime < snapshots[i].time)
            {
                continue;
            }
            if (renderTime > snapshots[i + 1].time)
            {
                continue;
            }
            float span = snapshots[i + 1].time - snapshots[i].time;
            // Two beats stamped in the same frame have no span; the earlier one is used rather
            // than dividing by zero.
            float t = span > 0.0001f ? (renderTime - snapshots[i].time) / span : 0f;
            Vector2 mixed = Vector2.Lerp(snapshots[i].pos, snapshots[i + 1].pos, t);
            return new Vector3(mixed.x, mixed.y, 0f);
        }
        return new Vector3(newest.x, newest.y, 0f);
    }

    /// <summary>
    /// Hides or shows every renderer on this enemy, and turns its colliders
    /// on or off, without stopping the object itself. Only runs on a change,
    /// so calling it every frame costs nothing.
    /// </summary>
    void UpdateVisibility()
    {
        // Hidden while the local player is dead, but still solid; only death takes the colliders
        // away.
        bool show = !IsDead && Globals.alive && !hidden;
        bool solid = !IsDead;
        if (visible != show)
        {
            visible = show;
            foreach (SpriteRenderer r in renderers)
            {
                if (r != null) r.enabled = show;
            }
        }
        if (tangible != solid)
        {
            tangible = solid;
            foreach (Collider2D c in colliders)
            {
                if (c != null) c.enabled = solid;
            }
        }
    }

    private bool visible = true;
    private bool tangible = true;
    private SpriteRenderer[] renderers;
    private Collider2D[] colliders;
    private SpriteFlash flash;

    /// <summary>
    /// Host only: the first living player overlapping this chasing monster. Colliders named
    /// "Hitbox" are skipped, and the local player does not count while CarriedBody.Carried is set.
    /// </summary>
    void FindTouch()
    {
        touchUid = "";
        if (IsDead || !IsChasing) return;

        Collider2D own = GetComponent<Collider2D>();
        if (own == null) return;
        if (!touchFilterReady)
        {
            touchFilter = new ContactFilter2D();
            touchFilter.useTriggers = true;
            touchFilterReady = true;
        }
        // Overlap fills at most 8 results into the shared array; anything beyond that is never
        // seen.
        int n = own.Overlap(touchFilter, standingOn);
        for (int i = 0; i < n; i++)
        {
            Collider2D c = standingOn[i];
            if (c == null) continue;
            if (c.gameObject.name == "Hitbox") { continue; }
            if (c.GetComponentInParent<Movement>() != null)
            {
                if (!CarriedBody.Carried && Globals.alive)
                {
                    touchUid = Globals.uid;
                    return;
                }
                continue;
            }
            RemotePlayerV2 remote = c.GetComponentInParent<RemotePlayerV2>();
            if (remote != null && remote.IsAlive && !string.IsNullOrEmpty(remote.uid))
            {
                touchUid = remote.uid;
                return;
            }
        }
    }

    void Update()
    {
        bool host = NetSync.instance != null && NetSync.instance.IsHost;
        if (host)
        {
            FindTouch();
        }
        // The respawn countdown runs on the host alone; other copies learn of it from the server.
        if (host && IsDead)
        {
            respawnIn -= Time.deltaTime;
            if (respawnIn <= 0f)
            {
                Respawn();
            }
        }
        React();
        UpdateVisibility();
        // The host drives position itself; a copy with no positions yet stays where Init put it.
        if (host || !hasTarget) return;
        transform.position = Sample(Time.time - RenderDelay);
    }
}
