using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Enemy AI: chase the aggro target, and walk home once calmed. Runs on the host only.
///
/// While it is chasing it walks at its own `speed` (or what its EnemyBehavior makes of it) toward
/// its target, going around walls along a route from EnemyPath. The moment it loses its target, or
/// is further from its spawn than its 'Give up' distance, it calms down and walks home.
/// </summary>
public class EnemyChase : MonoBehaviour
{
    [Tooltip("Units per second while chasing.")]
    public float speed = 2f;

    /// <summary>
    /// Measured from homePos each frame; Bug's jump leash also reads this value.
    /// </summary>
    [Tooltip("Give up once the enemy is this far from its OWN SPAWN. "
           + "0 means never give up.")]
    public float giveUpDistance = 0f;

    [Tooltip("When the straight line into you is blocked, keep whichever single axis is still "
           + "free so it hugs the wall instead of freezing. Untick for a slime that stops dead the "
           + "instant anything is in the way.")]
    public bool slideAlongWalls = true;

    [Tooltip("Go around walls instead of pressing into them. Untick for the original Classic "
           + "behaviour, where a wall is the end of the chase.")]
    public bool pathfind = true;

    [Tooltip("How often the route is worked out again, in seconds. It is also redone the moment the "
           + "target moves to another tile, so this is only the slow backstop.")]
    public float repathSeconds = 0.4f;

    string targetUid = "";
    NetEnemy enemy;
    Transform target;
    Collider2D body;
    ContactFilter2D solidsOnly;

    // Reused buffer for the box casts in Blocked.
    readonly RaycastHit2D[] castHits = new RaycastHit2D[8];

    // The route around walls. Kept per enemy and reused rather than reallocated.
    readonly List<Vector2> route = new List<Vector2>();
    int leg;
    Vector2 drift;
    bool goingHome;
    /// <summary>
    /// Time the homing walk first failed to move; 0 means not wedged.
    /// </summary>
    float wedgedSince;
    float repathAt;
    /// <summary>
    /// The goal's cell at the last route search; a change forces a new search.
    /// </summary>
    Vector2Int lastGoalCell;

    /// <summary>True while this instance is walking home after calming rather than going after someone.</summary>
    public bool GoingHome { get { return goingHome; } }

    // Close enough to home to stop.
    const float HomeClose = 0.5f;

    // Stuck this long on the way home, it is put straight back on its spawn.
    const float WedgedGiveUp = 3f;

    void Awake()
    {
        enemy = GetComponent<NetEnemy>();
        body = GetComponent<Collider2D>();
        // Triggers are left out of the casts so only solid colliders can block.
        solidsOnly = new ContactFilter2D { useTriggers = false };
    }

    void Update()
    {
        // The host owns walking.
        if (NetSync.instance == null || !NetSync.instance.IsHost) return;

        if (enemy == null) return;
        // Cleared so a revived enemy does not resume a stale trip home.
        if (enemy.IsDead) { goingHome = false; return; }

        // Doing something else just now - a jump, for the beetle.
        if (enemy.busy) return;

        if (!enemy.IsChasing)
        {
            WalkHome();
            return;
        }

        goingHome = false;

        // Re-resolve if the target changed; keep the cached one otherwise.
        if (enemy.aggroUid == "") { Calm(); return; }

        if (targetUid != enemy.aggroUid || target == null)
        {
            targetUid = enemy.aggroUid;
            target = NetSync.instance.FindPlayer(targetUid);
        }

        // A dead or missing target calms the enemy rather than leaving it chasing nothing.
        if (target == null || !NetSync.instance.IsPlayerAlive(targetUid)) { Calm(); return; }

        Vector2 here = transform.position;
        Vector2 dest = target.position;

        // Lets the enemy's behaviour decide on an action (the beetle's jump).
        enemy.Think(target);

        // Too far from its spawn: the chase is over.
        if (giveUpDistance > 0f && Vector2.Distance(here, enemy.homePos) > giveUpDistance) { Calm(); return; }

        // Straight at the target when the way is open, around the wall along a route when it is not.
        Vector2 goal = dest;
        if (pathfind && Blocked(dest - here))
            goal = NextCorner(here, dest + new Vector2(0f, -0.76f), dest);
        else
            route.Clear(); // about to walk it; a route left over would steer the return with it

        float run = enemy.WalkSpeed(speed);

        // One frame's step, never past the goal.
        Vector2 want = Vector2.MoveTowards(here, goal, run * Time.deltaTime) - here;
        Vector2 pushTo = Allowed(want);

        bool walking = pushTo != Vector2.zero;
        // Smoothed direction so facing does not flicker as the step switches between axes while
        // sliding.
        if (walking) drift = Vector2.Lerp(drift, pushTo.normalized, 6f * Time.deltaTime);

        // Faces its target when it cannot move, the way it is walking otherwise.
        enemy.dir = walking ? Facing(drift) : Facing(dest - here);
        if (!walking) return;

        transform.position = new Vector3(here.x + pushTo.x, here.y + pushTo.y, transform.position.z);
        Physics2D.SyncTransforms();
    }

    /// <summary>
    /// <paramref name="wanted"/>, or with whatever part of it is blocked cut away.
    ///
    /// A step along one axis is simply tested. A slanted step is taken whole when both axes and the
    /// step itself are free; otherwise, when sliding along walls, whichever single axis is free.
    /// </summary>
    public Vector2 Allowed(Vector2 wanted)
    {
        if (wanted == Vector2.zero || body == null) return wanted;

        // Near-zero axes are treated as straight steps, which need only one sweep.
        if (Mathf.Approximately(wanted.x, 0f) || Mathf.Approximately(wanted.y, 0f))
            return Blocked(wanted) ? Vector2.zero : wanted;

        Vector2 x = new Vector2(wanted.x, 0f);
        Vector2 y = new Vector2(0f, wanted.y);
        bool xOk = !Blocked(x);
        bool yOk = !Blocked(y);

        // Both axes and the diagonal itself must be free; each axis alone is not enough at a
        // corner.
        if (xOk && yOk && !Blocked(wanted)) return wanted;
        if (!slideAlongWalls) return Vector2.zero;

        if (xOk) return x;
        if (yOk) return y;
        return Vector2.zero;
    }

    /// <summary>
    /// Whether sweeping this enemy's body along <paramref name="delta"/> would push it into anything
    /// solid. Its own colliders and players do not count, and neither does a surface it is only
    /// moving along or away from.
    /// </summary>
    public bool Blocked(Vector2 delta)
    {
        if (body == null || delta == Vector2.zero) return false;

        Vector2 dir = delta.normalized;

        Bounds b = body.bounds;
        // At most 8 hits are read; further ones are dropped.
        int n = Physics2D.BoxCast(b.center, b.size, 0f, dir, solidsOnly, castHits, delta.magnitude);

        for (int i = 0; i < n; i++)
        {
            Collider2D other = castHits[i].collider;
            if (other == null) continue;

            // Its own body is not in the way.
            if (other.transform == transform || other.transform.IsChildOf(transform)) continue;

            if (NetEnemy.IsPlayerCollider(other)) continue;

            // Skimming a wall along its own face is not pressing into it.
            if (Vector2.Dot(dir, castHits[i].normal) > -0.001f) continue;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Where to head next toward a point, along a route from EnemyPath.
    ///
    /// The route is worked out for the body's centre, so each point on it is turned back into where
    /// the root has to stand. It is worked out again when the goal moves to another cell, when the
    /// route runs out, or every repathSeconds. When no route is found, or only the last leg into the
    /// goal's own cell is left, the fallback is returned instead.
    /// </summary>
    Vector2 NextCorner(Vector2 here, Vector2 goalFeet, Vector2 fallback)
    {
        Vector2 lift = Lift();
        Vector2 from = here - lift;

        Vector2Int cell = EnemyPath.Cell(goalFeet);
        // A new search also resets leg, so the route is walked from its start.
        if (leg >= route.Count || cell != lastGoalCell || Time.time >= repathAt)
        {
            repathAt = Time.time + repathSeconds;
            lastGoalCell = cell;
            leg = 0;
            if (!EnemyPath.Find(from, goalFeet, route)) return fallback;
        }

        // Walk forward through any points already standing on.
        while (leg < route.Count && Vector2.Distance(from, route[leg]) < 0.35f)
            leg++;

        if (leg >= route.Count) return fallback;

        // On the last leg into the goal's own cell it heads straight for the fallback instead.
        if (EnemyPath.Cell(route[route.Count - 1]) == cell && leg == route.Count - 1)
            return fallback;

        // Route points are for the body's centre, so lift turns them back into a root position.
        return route[leg] + lift;
    }

    /// <summary>
    /// Walking home. It ends within HomeClose of the spawn; stuck against a wall for WedgedGiveUp
    /// seconds, it is put straight back on the spawn and declared home.
    /// </summary>
    void WalkHome()
    {
        // Starts homing when the enemy is evading without having been calmed here, for example
        // when it arrives evading on this machine.
        if (!goingHome && enemy.IsEvading) goingHome = true;
        if (!goingHome) return; // not homing, and not calmed while it was chasing

        Vector2 here = transform.position;
        Vector2 home = enemy.homePos;

        // Squared distance against 0.5 × 0.5 = 0.25, avoiding a square root.
        if ((home - here).sqrMagnitude <= HomeClose * HomeClose)
        {
            goingHome = false;
            wedgedSince = 0f;
            enemy.state = "idle";
            drift = Vector2.zero;
            route.Clear();
            return;
        }

        enemy.state = "evade";

        // Around the wall instead of into it: the same route the chase uses.
        Vector2 goal = home;
        if (pathfind && Blocked(home - here))
            goal = NextCorner(here, home - Lift(), home);
        else
            route.Clear(); // homing straight along: a route left over would steer it back in

        // Homing uses plain speed, not the behaviour's WalkSpeed.
        Vector2 at = Vector2.MoveTowards(here, goal, speed * Time.deltaTime);
        Vector2 pushTo = Allowed(at - here);

        if (pushTo == Vector2.zero)
        {
            // 0 marks not wedged, so a wedge starting at exactly time 0 would be restarted on the
            // next frame.
            if (wedgedSince == 0f) wedgedSince = Time.time;

            if (Time.time - wedgedSince < WedgedGiveUp) return;

            // Stuck for good: snapped onto the spawn and declared home.
            transform.position = new Vector3(home.x, home.y, transform.position.z);
            Physics2D.SyncTransforms();

            goingHome = false;
            wedgedSince = 0f;
            enemy.state = "idle";
            drift = Vector2.zero;
            route.Clear();
            return;
        }

        // Any movement at all resets the wedge timer.
        wedgedSince = 0f;
        drift = Vector2.Lerp(drift, pushTo.normalized, 6f * Time.deltaTime);
        enemy.dir = Facing(drift);

        transform.position = new Vector3(here.x + pushTo.x, here.y + pushTo.y, transform.position.z);
        Physics2D.SyncTransforms();
    }

    /// <summary>
    /// The root's position minus the body's centre; zero without a collider.
    /// </summary>
    Vector2 Lift()
    {
        if (body == null) return Vector2.zero;
        return (Vector2)transform.position - (Vector2)body.bounds.center;
    }

    /// <summary>
    /// Gone quiet: the target is dropped and the enemy starts walking home.
    /// </summary>
    void Calm()
    {
        enemy.state = "evade";
        wedgedSince = 0f;
        enemy.aggroUid = "";
        targetUid = "";
        target = null;

        // Recorded on the enemy when the chase ends.
        enemy.calmedAt = Time.time;

        goingHome = true; // cleared again the moment homePos is reached

        // The chase's route ends at the player, so it is dropped for the way home.
        route.Clear();
        // leg is reset with the route so a new search starts from its first point.
        leg = 0;
        drift = Vector2.zero;
    }

    void OnDrawGizmosSelected()
    {
        if (!Application.isPlaying) return;

        // The cells around the body that cannot be walked, in red.
        Vector2 lift = body != null ? (Vector2)transform.position - (Vector2)body.bounds.center : Vector2.zero;
        Vector2 feet = (Vector2)transform.position - lift;
        Vector2Int c = EnemyPath.Cell(feet);
        for (int dx = -6; dx <= 6; dx++)
            for (int dy = -6; dy <= 6; dy++)
            {
                Vector2Int p = new Vector2Int(c.x + dx, c.y + dy);
                if (!EnemyPath.Walkable(p))
                {
                    Gizmos.color = new Color(1f, 0f, 0f, 0.35f);
                    Gizmos.DrawCube(EnemyPath.Centre(p), new Vector3(0.9f, 0.9f, 0f));
                }
            }

        // The route, in yellow, with the current leg drawn larger.
        Gizmos.color = Color.yellow;
        Vector2 prev = feet;
        for (int i = 0; i < route.Count; i++)
        {
            Gizmos.DrawLine(prev, route[i]);
            Gizmos.DrawSphere(route[i], i == leg ? 0.16f : 0.08f);
            prev = route[i];
        }
    }

    // Palette-only heading, same split rule as everything else.
    static string Facing(Vector2 v)
    {
        // Ties go to the vertical here, unlike Bug's Facing, which favours the horizontal.
        if (Mathf.Abs(v.x) > Mathf.Abs(v.y)) return v.x > 0 ? "right" : "left";
        return v.y > 0 ? "up" : "down";
    }
}
