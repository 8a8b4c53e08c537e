// Part of the stand-in for the Unity engine: 2D physics on axis-aligned boxes (rotation ignored).
// Queries, casts and trigger messages are real; nothing is ever pushed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Models 2D physics as axis-aligned boxes, each built from a collider's transform position,
    /// lossy scale and offset, so every query and sweep reads the live transforms when it is
    /// called. Overlap and box queries test these boxes. Casts sweep a box against them and return
    /// the hits sorted by distance. Trigger messages are worked out after each fixed step by
    /// comparing the overlapping pairs found in this step with those found in the step before.
    /// </summary>
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1 }
    public enum RigidbodySleepMode2D { NeverSleep = 0, StartAwake = 1 }

    // World axis-aligned box of a collider or a query (stand-in only).
    internal struct Box2
    {
        public Vector2 min, max;
        public Box2(Vector2 center, Vector2 size) { Vector2 h = new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y)) * 0.5f; min = center - h; max = center + h; }
        public Vector2 center => (min + max) * 0.5f;
        public Vector2 half => (max - min) * 0.5f;
        public bool Overlaps(Box2 o) => min.x < o.max.x && o.min.x < max.x && min.y < o.max.y && o.min.y < max.y;
        public bool OverlapsCircle(Vector2 c, float r)
        {
            Vector2 d = c - new Vector2(Mathf.Clamp(c.x, min.x, max.x), Mathf.Clamp(c.y, min.y, max.y));
            return d.sqrMagnitude < r * r || (c.x >= min.x && c.x <= max.x && c.y >= min.y && c.y <= max.y);
        }
    }

    public struct ContactFilter2D
    {
        public bool useTriggers, useLayerMask;
        public LayerMask layerMask;
        internal bool Accepts(Collider2D c) => (useTriggers || !c.isTrigger) && (!useLayerMask || ((int)layerMask & (1 << c.gameObject.layer)) != 0);
    }

    public struct RaycastHit2D
    {
        Collider2D m_Collider;
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public Collider2D collider => m_Collider;
        internal RaycastHit2D(Collider2D c) : this() { m_Collider = c; }
    }

    public abstract class Collider2D : Behaviour
    {
        protected Collider2D() { Live<Collider2D>.Add(this); Physics2D.Hook(); }
        internal int id => GetInstanceID();
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        internal abstract Vector2 LocalSize { get; }
        internal Rigidbody2D attachedRigidbody => gameObject != null ? GetComponentInParent<Rigidbody2D>(true) : null;
        internal Box2 Box
        {
            get
            {
                Vector3 s = transform.lossyScale, p = transform.position;
                Vector2 l = LocalSize;
                return new Box2(new Vector2(p.x + offset.x * s.x, p.y + offset.y * s.y), new Vector2(l.x * Mathf.Abs(s.x), l.y * Mathf.Abs(s.y)));
            }
        }
        // Takes part in physics: not destroyed, enabled, on an active object.
        internal bool Active => this != null && enabled && gameObject.activeInHierarchy;
        public Bounds bounds
        {
            get { Box2 b = Box; return new Bounds(new Vector3(b.center.x, b.center.y, transform.position.z), new Vector3(b.max.x - b.min.x, b.max.y - b.min.y, 0f)); }
        }
        public int Overlap(ContactFilter2D contactFilter, Collider2D[] results)
        {
            var r = new List<Collider2D>();
            if (Active)
                foreach (var c in Physics2D.ActiveColliders()) if (c != this && contactFilter.Accepts(c) && Box.Overlaps(c.Box)) r.Add(c);
            return Physics2D.Fill(r, results);
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override Vector2 LocalSize => size;
    }

    public sealed class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType { get; set; } = RigidbodyType2D.Dynamic;
        public RigidbodySleepMode2D sleepMode { get; set; } = RigidbodySleepMode2D.StartAwake;
        // Sweeps every solid collider of this body; the body's own colliders are never hit.
        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = float.PositiveInfinity)
        {
            var mine = new List<Collider2D>();
            foreach (var c in GetComponentsInChildren<Collider2D>(true)) if (c.attachedRigidbody == this) mine.Add(c);
            var casters = mine.FindAll(c => c.Active && !c.isTrigger);
            return Physics2D.Fill(Physics2D.Sweep(casters, direction, distance, contactFilter, c => mine.Contains(c)), results);
        }
    }

    public static class Physics2D
    {
        static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        static Dictionary<(int, int), (Collider2D a, Collider2D b)> pairs = new Dictionary<(int, int), (Collider2D, Collider2D)>();
        static readonly object gate = new object();
        static bool hooked;

        static (int, int) Key(Collider2D a, Collider2D b) => a.id < b.id ? (a.id, b.id) : (b.id, a.id);
        internal static void Hook()
        {
            lock (gate) { if (hooked) return; hooked = true; }
            Engine.AfterFixedStep += TriggerStep;
        }

        /// <summary>
        /// Empty in this stub because every query rebuilds its boxes from the current transforms;
        /// in Unity this call pushes pending transform changes into the physics scene.
        /// </summary>
        public static void SyncTransforms() { }
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null) return;
            if (ignore) ignored.Add(Key(collider1, collider2)); else ignored.Remove(Key(collider1, collider2));
        }

        internal static List<Collider2D> ActiveColliders() => Live<Collider2D>.Items().FindAll(c => c.Active);

        internal static int Fill<T>(List<T> found, T[] results)
        {
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        static int Where(ContactFilter2D f, Func<Box2, bool> test, Collider2D[] results)
            => Fill(ActiveColliders().FindAll(c => f.Accepts(c) && test(c.Box)), results);
        /// <summary>
        /// The angle is ignored in this stub, so the query box stays axis-aligned; Unity rotates
        /// the query box by this angle.
        /// </summary>
        public static int OverlapBox(Vector2 point, Vector2 size, float angle, ContactFilter2D contactFilter, Collider2D[] results)
            => Where(contactFilter, b => b.Overlaps(new Box2(point, size)), results);
        public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, Collider2D[] results)
            => Where(contactFilter, b => b.OverlapsCircle(point, radius), results);

        // Moving box (centre c, half extents h) along unit d up to dist against box b: entry distance and normal.
        // A box overlapping at the start is hit at 0 with the normal pushing it out along the shallowest axis.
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
            if (float.IsNegativeInfinity(tIn)) { tIn = -1f; tOut = 1f; }   // no motion: a plain overlap test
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

        static bool Cast1(Vector2 c, Vector2 h, Vector2 d, float dist, Collider2D col, out RaycastHit2D hit)
        {
            hit = default;
            if (!SweepBox(c, h, d, dist, col.Box, out float t, out Vector2 n)) return false;
            hit = new RaycastHit2D(col) { normal = n, distance = t };
            return true;
        }

        static List<RaycastHit2D> Sorted(List<RaycastHit2D> list) { list.Sort((x, y) => x.distance.CompareTo(y.distance)); return list; }
        static Vector2 Unit(Vector2 v) => v.sqrMagnitude > 0 ? v.normalized : Vector2.zero;

        internal static List<RaycastHit2D> Sweep(IList<Collider2D> casters, Vector2 direction, float distance, ContactFilter2D filter, Func<Collider2D, bool> skip)
        {
            var best = new Dictionary<Collider2D, RaycastHit2D>();
            Vector2 d = Unit(direction);
            if (float.IsNaN(distance) || distance < 0) distance = 0;
            var all = ActiveColliders();
            foreach (var caster in casters)
            {
                Box2 a = caster.Box;
                foreach (var c in all)
                {
                    if (skip(c) || !filter.Accepts(c) || ignored.Contains(Key(caster, c))) continue;
                    if (!Cast1(a.center, a.half, d, distance, c, out var hit)) continue;
                    if (!best.TryGetValue(c, out var old) || hit.distance < old.distance) best[c] = hit;
                }
            }
            return Sorted(new List<RaycastHit2D>(best.Values));
        }

        /// <summary>
        /// The angle is ignored here as well, unlike Unity, which casts a box rotated by it.
        /// </summary>
        public static int BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = float.PositiveInfinity)
        {
            var list = new List<RaycastHit2D>();
            Vector2 half = new Box2(origin, size).half, d = Unit(direction);
            foreach (var c in ActiveColliders())
                if (contactFilter.Accepts(c) && Cast1(origin, half, d, distance, c, out var hit)) list.Add(hit);
            return Fill(Sorted(list), results);
        }

        // Trigger messages, after each fixed step.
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
            // Only enter and stay messages are sent in this stub. A pair that stops overlapping is
            // simply left out of pairs, with no OnTriggerExit2D, whereas Unity sends that message
            // when triggers separate.
            var old = pairs; pairs = now;
            foreach (var kv in now)
                if (!old.ContainsKey(kv.Key)) Both(kv.Value.a, kv.Value.b, "OnTriggerEnter2D");
            foreach (var kv in now) Both(kv.Value.a, kv.Value.b, "OnTriggerStay2D");
        }
        static void Both(Collider2D a, Collider2D b, string method) { Send(a, b, method); Send(b, a, method); }
        // To the collider's object and, when different, its rigidbody's object.
        static void Send(Collider2D self, Collider2D other, string method)
        {
            GameObject go = self == null ? null : self.gameObject;
            if (go == null) return;
            var rb = self.attachedRigidbody;
            go.SendMessage(method, other);
            if (rb != null && rb.gameObject != go && rb.gameObject != null) rb.gameObject.SendMessage(method, other);
        }
    }
}
