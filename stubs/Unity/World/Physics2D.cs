// Part of the stand-in for the Unity engine: 2D physics on axis-aligned boxes (rotation ignored).
// Queries, casts and trigger messages are real; nothing is ever pushed (velocities are only kept).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum RigidbodySleepMode2D { NeverSleep = 0, StartAwake = 1, StartAsleep = 2 }
    public enum RigidbodyInterpolation2D { None = 0, Interpolate = 1, Extrapolate = 2 }
    public enum CollisionDetectionMode2D { Discrete = 0, Continuous = 1 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    [Flags] public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }

    // World axis-aligned box of a collider or a query (stand-in only).
    internal struct Box2
    {
        public Vector2 min, max;
        public Box2(Vector2 center, Vector2 size) { Vector2 h = new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y)) * 0.5f; min = center - h; max = center + h; }
        public Vector2 center => (min + max) * 0.5f;
        public Vector2 half => (max - min) * 0.5f;
        public bool Overlaps(Box2 o) => min.x < o.max.x && o.min.x < max.x && min.y < o.max.y && o.min.y < max.y;
        public bool Touches(Box2 o) => min.x <= o.max.x && o.min.x <= max.x && min.y <= o.max.y && o.min.y <= max.y;
        public bool Contains(Vector2 p) => p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y;
        public Vector2 Clamp(Vector2 p) => new Vector2(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y));
        public bool OverlapsCircle(Vector2 c, float r) { Vector2 d = c - Clamp(c); return d.sqrMagnitude < r * r || Contains(c); }
    }

    public struct ContactFilter2D
    {
        public bool useTriggers, useLayerMask, useDepth, useOutsideDepth, useNormalAngle, useOutsideNormalAngle;
        public LayerMask layerMask;
        public float minDepth, maxDepth, minNormalAngle, maxNormalAngle;
        public bool isFiltering => !useTriggers || useLayerMask || useDepth || useNormalAngle;
        public ContactFilter2D NoFilter()
        {
            useTriggers = true; useLayerMask = useDepth = useOutsideDepth = useNormalAngle = useOutsideNormalAngle = false;
            layerMask = -1; minDepth = float.NegativeInfinity; maxDepth = float.PositiveInfinity; minNormalAngle = 0f; maxNormalAngle = 359.9999f;
            return this;
        }
        public void SetLayerMask(LayerMask mask) { layerMask = mask; useLayerMask = true; }
        public void ClearLayerMask() => useLayerMask = false;
        public void SetDepth(float min, float max) { minDepth = min; maxDepth = max; useDepth = true; }
        public void ClearDepth() => useDepth = false;
        public void SetNormalAngle(float min, float max) { minNormalAngle = min; maxNormalAngle = max; useNormalAngle = true; }
        public void ClearNormalAngle() => useNormalAngle = false;
        public bool IsFilteringTrigger(Collider2D collider) => !useTriggers && collider.isTrigger;
        public bool IsFilteringLayerMask(GameObject obj) => useLayerMask && ((int)layerMask & (1 << obj.layer)) == 0;
        public bool IsFilteringDepth(GameObject obj)
        {
            if (!useDepth) return false;
            float z = obj.transform.position.z; bool inside = z >= minDepth && z <= maxDepth;
            return useOutsideDepth ? inside : !inside;
        }
        internal bool Accepts(Collider2D c) => !IsFilteringTrigger(c) && !IsFilteringLayerMask(c.gameObject) && !IsFilteringDepth(c.gameObject);
        internal bool AcceptsNormal(Vector2 n)
        {
            if (!useNormalAngle) return true;
            float a = Mathf.Atan2(n.y, n.x) * Mathf.Rad2Deg; if (a < 0) a += 360f;
            bool inside = a >= minNormalAngle && a <= maxNormalAngle;
            return useOutsideNormalAngle ? !inside : inside;
        }
        internal static ContactFilter2D FromMask(int mask, float minDepth, float maxDepth)
        {
            var f = new ContactFilter2D { useTriggers = Physics2D.queriesHitTriggers, useLayerMask = true, layerMask = mask };
            if (!float.IsNegativeInfinity(minDepth) || !float.IsPositiveInfinity(maxDepth)) f.SetDepth(minDepth, maxDepth);
            return f;
        }
    }

    public struct RaycastHit2D
    {
        Collider2D m_Collider;
        public Vector2 centroid { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Collider2D collider => m_Collider;
        public Rigidbody2D rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        internal RaycastHit2D(Collider2D c) : this() { m_Collider = c; }
        public static implicit operator bool(RaycastHit2D hit) => hit.m_Collider != null;
    }

    public abstract class Collider2D : Behaviour
    {
        protected Collider2D() { Live<Collider2D>.Add(this); Physics2D.Hook(); }
        internal int id => GetInstanceID();
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public float density { get; set; } = 1f;
        public bool usedByEffector { get; set; }
        public bool usedByComposite { get; set; }
        public int shapeCount => 1;
        internal abstract Vector2 LocalSize { get; }
        public Rigidbody2D attachedRigidbody => gameObject != null ? GetComponentInParent<Rigidbody2D>(true) : null;
        internal Box2 Box
        {
            get
            {
                Vector3 s = transform.lossyScale, p = transform.position;
                Vector2 c = new Vector2(p.x + offset.x * s.x, p.y + offset.y * s.y);
                Vector2 l = LocalSize;
                return new Box2(c, new Vector2(l.x * Mathf.Abs(s.x), l.y * Mathf.Abs(s.y)));
            }
        }
        // Takes part in physics: not destroyed, enabled, on an active object, its body (if any) simulated.
        internal bool Active
        {
            get
            {
                if (this == null || !enabled || !gameObject.activeInHierarchy) return false;
                var rb = attachedRigidbody; return rb == null || rb.simulated;
            }
        }
        public Bounds bounds
        {
            get { Box2 b = Box; return new Bounds(new Vector3(b.center.x, b.center.y, transform.position.z), new Vector3(b.max.x - b.min.x, b.max.y - b.min.y, 0f)); }
        }
        public bool OverlapPoint(Vector2 point) => Active && Box.Contains(point);
        public Vector2 ClosestPoint(Vector2 position) => Box.Clamp(position);
        public int Overlap(ContactFilter2D contactFilter, Collider2D[] results) => Physics2D.Fill(Overlapping(contactFilter), results);
        public int Overlap(ContactFilter2D contactFilter, List<Collider2D> results) => Physics2D.Fill(Overlapping(contactFilter), results);
        public int Overlap(Collider2D[] results) => Overlap(new ContactFilter2D().NoFilter(), results);
        public int Overlap(List<Collider2D> results) => Overlap(new ContactFilter2D().NoFilter(), results);
        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results) => Overlap(contactFilter, results);
        public int OverlapCollider(ContactFilter2D contactFilter, List<Collider2D> results) => Overlap(contactFilter, results);
        List<Collider2D> Overlapping(ContactFilter2D f)
        {
            var r = new List<Collider2D>();
            if (!Active) return r;
            Box2 me = Box;
            foreach (var c in Physics2D.ActiveColliders()) if (c != this && f.Accepts(c) && me.Overlaps(c.Box)) r.Add(c);
            return r;
        }
        public bool IsTouching(Collider2D collider) => collider != null && Active && collider.Active && collider != this && Box.Touches(collider.Box);
        public bool IsTouching(ContactFilter2D contactFilter)
        {
            if (!Active) return false; Box2 me = Box;
            foreach (var c in Physics2D.ActiveColliders()) if (c != this && contactFilter.Accepts(c) && me.Touches(c.Box)) return true;
            return false;
        }
        public bool IsTouching(Collider2D collider, ContactFilter2D contactFilter) => collider != null && contactFilter.Accepts(collider) && IsTouching(collider);
        public bool IsTouchingLayers(int layerMask = Physics2D.AllLayers)
        {
            if (!Active) return false; Box2 me = Box;
            foreach (var c in Physics2D.ActiveColliders()) if (c != this && (layerMask & (1 << c.gameObject.layer)) != 0 && me.Touches(c.Box)) return true;
            return false;
        }
        public int Cast(Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, bool ignoreSiblingColliders = true)
            => Cast(direction, ContactFilter2D.FromMask(Physics2D.AllLayers, float.NegativeInfinity, float.PositiveInfinity), results, distance, ignoreSiblingColliders);
        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = float.PositiveInfinity, bool ignoreSiblingColliders = true)
        {
            if (!Active) return 0;
            var rb = attachedRigidbody;
            var hits = Physics2D.Sweep(new[] { this }, direction, distance, contactFilter,
                c => c == this || (ignoreSiblingColliders && rb != null && c.attachedRigidbody == rb));
            return Physics2D.Fill(hits, results);
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public float edgeRadius { get; set; }
        public bool autoTiling { get; set; }
        internal override Vector2 LocalSize => size;
    }

    // Treated as its bounding box.
    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal override Vector2 LocalSize => new Vector2(radius * 2f, radius * 2f);
    }

    // Treated as the bounding box of its points.
    public sealed class PolygonCollider2D : Collider2D
    {
        Vector2[] pts = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
        public Vector2[] points { get => (Vector2[])pts.Clone(); set => pts = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public int pathCount => 1;
        internal override Vector2 LocalSize
        {
            get
            {
                if (pts.Length == 0) return Vector2.zero;
                Vector2 mn = pts[0], mx = pts[0];
                foreach (var p in pts) { mn = Vector2.Min(mn, p); mx = Vector2.Max(mx, p); }
                return mx - mn;   // the box is centred on offset; the points' own centre is not kept
            }
        }
    }

    public sealed class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType { get; set; } = RigidbodyType2D.Dynamic;
        public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public RigidbodySleepMode2D sleepMode { get; set; } = RigidbodySleepMode2D.StartAwake;
        public RigidbodyInterpolation2D interpolation { get; set; }
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }
        public RigidbodyConstraints2D constraints { get; set; }
        public bool freezeRotation { get => (constraints & RigidbodyConstraints2D.FreezeRotation) != 0; set => constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation; }
        public bool simulated { get; set; } = true;
        public bool useFullKinematicContacts { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float linearDamping { get => drag; set => drag = value; }
        public float angularDrag { get; set; } = 0.05f;
        public float angularDamping { get => angularDrag; set => angularDrag = value; }
        public Vector2 velocity { get; set; }
        public Vector2 linearVelocity { get => velocity; set => velocity = value; }
        public float angularVelocity { get; set; }
        public float rotation { get; set; }
        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }
        public void MovePosition(Vector2 position) => this.position = position;
        public void MoveRotation(float angle) => rotation = angle;
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) { }
        public void Sleep() { }
        public void WakeUp() { }
        public bool IsAwake() => true;
        public bool IsSleeping() => false;
        internal List<Collider2D> Attached()
        {
            var r = new List<Collider2D>();
            foreach (var c in GetComponentsInChildren<Collider2D>(true)) if (c.attachedRigidbody == this) r.Add(c);
            return r;
        }
        public int GetAttachedColliders(Collider2D[] results) => Physics2D.Fill(Attached(), results);
        public int GetAttachedColliders(List<Collider2D> results) => Physics2D.Fill(Attached(), results);
        public bool OverlapPoint(Vector2 point) { foreach (var c in Attached()) if (c.OverlapPoint(point)) return true; return false; }
        public int Cast(Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity)
            => Cast(direction, ContactFilter2D.FromMask(Physics2D.AllLayers, float.NegativeInfinity, float.PositiveInfinity), results, distance);
        public int Cast(Vector2 direction, List<RaycastHit2D> results, float distance = float.PositiveInfinity)
            => Cast(direction, ContactFilter2D.FromMask(Physics2D.AllLayers, float.NegativeInfinity, float.PositiveInfinity), results, distance);
        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = float.PositiveInfinity)
            => Physics2D.Fill(CastAll(direction, contactFilter, distance), results);
        public int Cast(Vector2 direction, ContactFilter2D contactFilter, List<RaycastHit2D> results, float distance = float.PositiveInfinity)
            => Physics2D.Fill(CastAll(direction, contactFilter, distance), results);
        // Sweeps every solid collider of this body; the body's own colliders are never hit.
        List<RaycastHit2D> CastAll(Vector2 direction, ContactFilter2D filter, float distance)
        {
            if (!simulated) return new List<RaycastHit2D>();
            var mine = Attached();
            var casters = mine.FindAll(c => c.Active && !c.isTrigger);
            return Physics2D.Sweep(casters, direction, distance, filter, c => mine.Contains(c));
        }
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public static bool queriesHitTriggers = true;
        public static bool queriesStartInColliders = true;
        public static bool callbacksOnDisable = true;
        public static bool autoSyncTransforms;
        public static Vector2 gravity = new Vector2(0f, -9.81f);
        public static float defaultContactOffset = 0.01f;

        static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        static Dictionary<(int, int), (Collider2D a, Collider2D b)> pairs = new Dictionary<(int, int), (Collider2D, Collider2D)>();
        static readonly object gate = new object();
        static bool hooked;

        static (int, int) Key(Collider2D a, Collider2D b) => a.id < b.id ? (a.id, b.id) : (b.id, a.id);
        internal static void Hook()
        {
            lock (gate) { if (hooked) return; hooked = true; }
            Engine.AfterFixedStep += TriggerStep;
            Engine.AfterReset += () => { pairs = new Dictionary<(int, int), (Collider2D, Collider2D)>(); ignored.Clear(); };
        }

        public static void SyncTransforms() { }
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null) return;
            if (ignore) ignored.Add(Key(collider1, collider2)); else ignored.Remove(Key(collider1, collider2));
        }
        public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2)
            => collider1 != null && collider2 != null && ignored.Contains(Key(collider1, collider2));

        internal static List<Collider2D> ActiveColliders() => Live<Collider2D>.Items().FindAll(c => c.Active);

        internal static int Fill<T>(List<T> found, T[] results)
        {
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }
        internal static int Fill<T>(List<T> found, List<T> results) { results.Clear(); results.AddRange(found); return found.Count; }

        // ---- overlaps ----
        static List<Collider2D> Where(ContactFilter2D f, Func<Box2, bool> test)
        {
            var r = new List<Collider2D>();
            foreach (var c in ActiveColliders()) if (f.Accepts(c) && test(c.Box)) r.Add(c);
            return r;
        }
        static Collider2D First(List<Collider2D> l) => l.Count > 0 ? l[0] : null;
        static ContactFilter2D M(int mask, float minDepth, float maxDepth) => ContactFilter2D.FromMask(mask, minDepth, maxDepth);
        const float NI = float.NegativeInfinity, PI = float.PositiveInfinity;

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers, float minDepth = NI, float maxDepth = PI)
            => First(Where(M(layerMask, minDepth, maxDepth), b => b.Contains(point)));
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers, float minDepth = NI, float maxDepth = PI)
            => Where(M(layerMask, minDepth, maxDepth), b => b.Contains(point)).ToArray();
        public static int OverlapPoint(Vector2 point, ContactFilter2D contactFilter, Collider2D[] results) => Fill(Where(contactFilter, b => b.Contains(point)), results);
        public static int OverlapPoint(Vector2 point, ContactFilter2D contactFilter, List<Collider2D> results) => Fill(Where(contactFilter, b => b.Contains(point)), results);

        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers, float minDepth = NI, float maxDepth = PI)
            => First(Where(M(layerMask, minDepth, maxDepth), b => b.Overlaps(new Box2(point, size))));
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers, float minDepth = NI, float maxDepth = PI)
            => Where(M(layerMask, minDepth, maxDepth), b => b.Overlaps(new Box2(point, size))).ToArray();
        public static int OverlapBox(Vector2 point, Vector2 size, float angle, ContactFilter2D contactFilter, Collider2D[] results)
            => Fill(Where(contactFilter, b => b.Overlaps(new Box2(point, size))), results);
        public static int OverlapBox(Vector2 point, Vector2 size, float angle, ContactFilter2D contactFilter, List<Collider2D> results)
            => Fill(Where(contactFilter, b => b.Overlaps(new Box2(point, size))), results);

        public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers, float minDepth = NI, float maxDepth = PI)
            => First(Where(M(layerMask, minDepth, maxDepth), b => b.Overlaps(new Box2((pointA + pointB) * 0.5f, pointB - pointA))));
        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers, float minDepth = NI, float maxDepth = PI)
            => Where(M(layerMask, minDepth, maxDepth), b => b.Overlaps(new Box2((pointA + pointB) * 0.5f, pointB - pointA))).ToArray();

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers, float minDepth = NI, float maxDepth = PI)
            => First(Where(M(layerMask, minDepth, maxDepth), b => b.OverlapsCircle(point, radius)));
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers, float minDepth = NI, float maxDepth = PI)
            => Where(M(layerMask, minDepth, maxDepth), b => b.OverlapsCircle(point, radius)).ToArray();
        public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, Collider2D[] results)
            => Fill(Where(contactFilter, b => b.OverlapsCircle(point, radius)), results);
        public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, List<Collider2D> results)
            => Fill(Where(contactFilter, b => b.OverlapsCircle(point, radius)), results);

        // ---- casts ----
        // Moving box (centre c, half extents h) along unit d up to dist against box b: entry distance and normal.
        // A box overlapping at the start is hit at 0 with the normal pushing it out along the shallowest axis
        // (a ray starting inside gets -d).
        static bool SweepBox(Vector2 c, Vector2 h, Vector2 d, float dist, Box2 b, out float t, out Vector2 n)
        {
            Vector2 lo = b.min - h, hi = b.max + h;
            float tIn = float.NegativeInfinity, tOut = float.PositiveInfinity; t = 0; n = Vector2.zero;
            for (int i = 0; i < 2; i++)
            {
                float ci = i == 0 ? c.x : c.y, di = i == 0 ? d.x : d.y, l = i == 0 ? lo.x : lo.y, u = i == 0 ? hi.x : hi.y;
                if (Mathf.Abs(di) < 1e-9f) { if (!(ci > l && ci < u)) return false; continue; }
                float t1 = (l - ci) / di, t2 = (u - ci) / di;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tIn) { tIn = t1; n = i == 0 ? new Vector2(-Mathf.Sign(di), 0f) : new Vector2(0f, -Mathf.Sign(di)); }
                if (t2 < tOut) tOut = t2;
            }
            if (float.IsNegativeInfinity(tIn))
            {   // no motion: a plain overlap test
                tIn = -1f; tOut = 1f;
            }
            if (tIn >= tOut || tOut <= 0f || tIn > dist) return false;
            if (tIn < 0f)
            {
                if (h == Vector2.zero) { n = -d; return true; }
                float left = c.x - lo.x, right = hi.x - c.x, down = c.y - lo.y, up = hi.y - c.y;
                float m = Mathf.Min(Mathf.Min(left, right), Mathf.Min(down, up));
                n = m == left ? Vector2.left : m == right ? Vector2.right : m == down ? Vector2.down : Vector2.up;
                return true;
            }
            t = tIn; return true;
        }

        internal static List<RaycastHit2D> Sweep(IList<Collider2D> casters, Vector2 direction, float distance, ContactFilter2D filter, Func<Collider2D, bool> skip)
        {
            var best = new Dictionary<Collider2D, RaycastHit2D>();
            Vector2 d = direction.sqrMagnitude > 0 ? direction.normalized : Vector2.zero;
            if (float.IsNaN(distance) || distance < 0) distance = 0;
            var all = ActiveColliders();
            foreach (var caster in casters)
            {
                Box2 a = caster.Box;
                foreach (var c in all)
                {
                    if (skip(c) || !filter.Accepts(c) || ignored.Contains(Key(caster, c))) continue;
                    if (!Cast1(a.center, a.half, d, distance, c, filter, out var hit)) continue;
                    if (!best.TryGetValue(c, out var old) || hit.distance < old.distance) best[c] = hit;
                }
            }
            var list = new List<RaycastHit2D>(best.Values);
            list.Sort((x, y) => x.distance.CompareTo(y.distance));
            return list;
        }

        static bool Cast1(Vector2 c, Vector2 h, Vector2 d, float dist, Collider2D col, ContactFilter2D filter, out RaycastHit2D hit)
        {
            hit = default;
            Box2 b = col.Box;
            if (!SweepBox(c, h, d, dist, b, out float t, out Vector2 n)) return false;
            if (!filter.AcceptsNormal(n)) return false;
            Vector2 cen = c + d * t, p;
            if (t == 0f && new Box2(cen, h * 2f).Overlaps(b)) p = b.Clamp(cen);
            else if (n.x != 0f) p = new Vector2(n.x < 0 ? b.min.x : b.max.x, (Mathf.Max(cen.y - h.y, b.min.y) + Mathf.Min(cen.y + h.y, b.max.y)) * 0.5f);
            else p = new Vector2((Mathf.Max(cen.x - h.x, b.min.x) + Mathf.Min(cen.x + h.x, b.max.x)) * 0.5f, n.y < 0 ? b.min.y : b.max.y);
            hit = new RaycastHit2D(col) { centroid = cen, point = p, normal = n, distance = t, fraction = float.IsInfinity(dist) || dist <= 0 ? 0f : t / dist };
            return true;
        }

        static List<RaycastHit2D> CastShape(Vector2 origin, Vector2 half, Vector2 direction, float distance, ContactFilter2D filter)
        {
            var list = new List<RaycastHit2D>();
            Vector2 d = direction.sqrMagnitude > 0 ? direction.normalized : Vector2.zero;
            bool ray = half == Vector2.zero;
            foreach (var c in ActiveColliders())
            {
                if (!filter.Accepts(c)) continue;
                if (ray && !queriesStartInColliders && c.Box.Contains(origin)) continue;
                if (Cast1(origin, half, d, distance, c, filter, out var hit)) list.Add(hit);
            }
            list.Sort((x, y) => x.distance.CompareTo(y.distance));
            return list;
        }
        static RaycastHit2D FirstHit(List<RaycastHit2D> l) => l.Count > 0 ? l[0] : default;

        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = PI, int layerMask = DefaultRaycastLayers, float minDepth = NI, float maxDepth = PI)
            => FirstHit(CastShape(origin, new Box2(origin, size).half, direction, distance, M(layerMask, minDepth, maxDepth)));
        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = PI, int layerMask = DefaultRaycastLayers, float minDepth = NI, float maxDepth = PI)
            => CastShape(origin, new Box2(origin, size).half, direction, distance, M(layerMask, minDepth, maxDepth)).ToArray();
        public static int BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = PI)
            => Fill(CastShape(origin, new Box2(origin, size).half, direction, distance, contactFilter), results);
        public static int BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, ContactFilter2D contactFilter, List<RaycastHit2D> results, float distance = PI)
            => Fill(CastShape(origin, new Box2(origin, size).half, direction, distance, contactFilter), results);

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = PI, int layerMask = DefaultRaycastLayers, float minDepth = NI, float maxDepth = PI)
            => FirstHit(CastShape(origin, new Vector2(radius, radius), direction, distance, M(layerMask, minDepth, maxDepth)));
        public static int CircleCast(Vector2 origin, float radius, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = PI)
            => Fill(CastShape(origin, new Vector2(radius, radius), direction, distance, contactFilter), results);

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = PI, int layerMask = DefaultRaycastLayers, float minDepth = NI, float maxDepth = PI)
            => FirstHit(CastShape(origin, Vector2.zero, direction, distance, M(layerMask, minDepth, maxDepth)));
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = PI, int layerMask = DefaultRaycastLayers, float minDepth = NI, float maxDepth = PI)
            => CastShape(origin, Vector2.zero, direction, distance, M(layerMask, minDepth, maxDepth)).ToArray();
        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = PI)
            => Fill(CastShape(origin, Vector2.zero, direction, distance, contactFilter), results);
        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, List<RaycastHit2D> results, float distance = PI)
            => Fill(CastShape(origin, Vector2.zero, direction, distance, contactFilter), results);

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers, float minDepth = NI, float maxDepth = PI)
            => FirstHit(CastShape(start, Vector2.zero, end - start, (end - start).magnitude, M(layerMask, minDepth, maxDepth)));
        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers, float minDepth = NI, float maxDepth = PI)
            => CastShape(start, Vector2.zero, end - start, (end - start).magnitude, M(layerMask, minDepth, maxDepth)).ToArray();
        public static int Linecast(Vector2 start, Vector2 end, ContactFilter2D contactFilter, RaycastHit2D[] results)
            => Fill(CastShape(start, Vector2.zero, end - start, (end - start).magnitude, contactFilter), results);

        // ---- trigger messages, after each fixed step ----
        static void TriggerStep()
        {
            var live = new List<(Collider2D c, Box2 box, Rigidbody2D rb)>();
            foreach (var c in ActiveColliders()) live.Add((c, c.Box, c.attachedRigidbody));
            var now = new Dictionary<(int, int), (Collider2D a, Collider2D b)>();
            foreach (var t in live)
            {
                if (!t.c.isTrigger) continue;
                foreach (var o in live)
                {
                    if (o.c == t.c || (o.c.isTrigger && o.c.id < t.c.id)) continue;
                    if (t.rb == null && o.rb == null) continue;
                    if (t.rb != null && t.rb == o.rb) continue;
                    var key = Key(t.c, o.c);
                    if (ignored.Contains(key) || !t.box.Overlaps(o.box)) continue;
                    now[key] = (t.c, o.c);
                }
            }
            var old = pairs; pairs = now;
            foreach (var kv in old)
                if (!now.ContainsKey(kv.Key)) Both(kv.Value.a, kv.Value.b, "OnTriggerExit2D");
            foreach (var kv in now)
                if (!old.ContainsKey(kv.Key)) Both(kv.Value.a, kv.Value.b, "OnTriggerEnter2D");
            foreach (var kv in now) Both(kv.Value.a, kv.Value.b, "OnTriggerStay2D");
        }
        static void Both(Collider2D a, Collider2D b, string method) { Send(a, b, method); Send(b, a, method); }
        // To the collider's object and, when different, its rigidbody's object.
        static void Send(Collider2D self, Collider2D other, string method)
        {
            if (self == null) return;
            GameObject go = self.gameObject;
            if (go == null) return;
            var rb = self.attachedRigidbody;
            go.SendMessage(method, other);
            if (rb != null && rb.gameObject != go && rb.gameObject != null) rb.gameObject.SendMessage(method, other);
        }
    }
}
