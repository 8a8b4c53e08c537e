// Part of the stand-in for the DOTween package (namespace DG.Tweening): tweens, sequences and the
// shortcuts the scripts use, stepped by the engine loop after Update with Time.deltaTime.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Only these two curves exist here, while DOTween's Ease has many more; OutQuad is also
    /// DOTween's default for tweens.
    /// </summary>
    public enum Ease { Linear, OutQuad }

    public abstract class Tween
    {
        internal object target;
        internal GameObject link;
        internal Ease ease = Ease.OutQuad;
        internal float duration, elapsed;
        internal bool active = true, started, complete;

        internal virtual void Startup() { }
        internal abstract void ApplyAt(float t);   // t: 0..1, not yet eased
        internal void Start() { if (!started) { started = true; Startup(); } }

        // Puts the tween at a position; true once it is done.
        internal bool Goto(float position)
        {
            if (duration <= 0f) { ApplyAt(1f); return true; }
            ApplyAt(Mathf.Clamp01(position / duration));
            return position >= duration;
        }

        internal void Update(float dt)
        {
            if (!active) return;
            Start();
            elapsed += dt;
            if (Goto(elapsed) && active) { complete = true; Kill(); }
        }

        internal void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete) { Start(); Goto(duration); }
            active = false;
            DOTween.Remove(this);
        }
    }

    public class Tweener : Tween
    {
        readonly Action startup;
        readonly Action<float> apply;
        internal Tweener(Action startup, Action<float> apply, float duration) { this.startup = startup; this.apply = apply; this.duration = duration; }
        internal override void Startup() => startup();
        internal override void ApplyAt(float t) => apply(DOTween.Evaluate(ease, t));
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween t)> items = new List<(float, Tween)>();
        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t)
        {
            if (t == null) return this;
            DOTween.Remove(t);
            items.Add((duration, t));
            duration += t.duration;
            return this;
        }
        public Sequence AppendInterval(float interval) { duration += interval; return this; }

        internal override void ApplyAt(float t)
        {
            float local = DOTween.Evaluate(ease, t) * duration;
            foreach (var (at, c) in items)
            {
                if (!c.active) continue;
                float ct = local - at;
                if (ct < 0f) { if (c.started && !c.complete) c.Goto(0f); continue; }
                c.Start();
                c.elapsed = Math.Min(ct, c.duration);
                if (c.Goto(c.elapsed)) c.complete = true;
            }
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> running = new List<Tween>();
        static bool hooked;

        internal static T Add<T>(T t) where T : Tween
        {
            lock (running) { running.Add(t); if (hooked) return t; hooked = true; }
            Engine.AfterUpdate += StepAll;
            return t;
        }
        internal static void Remove(Tween t) { lock (running) running.Remove(t); }

        static void StepAll()
        {
            List<Tween> list; lock (running) list = new List<Tween>(running);
            foreach (var t in list)
            {
                if (!t.active) continue;
                // Killed once its linked object or its target is destroyed.
                if ((!ReferenceEquals(t.link, null) && t.link == null) || (t.target is UnityEngine.Object o && o == null)) { t.Kill(); continue; }
                t.Update(Time.deltaTime);
            }
        }

        public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration)
            => Shortcut(null, getter, (a, f) => setter(a + (endValue - a) * f), duration);
        // A tween whose start is read at start-up and whose value is applied through apply(start, eased t).
        internal static Tweener Shortcut<T>(object target, Func<T> read, Action<T, float> apply, float duration)
        {
            T start = default;
            return Add(new Tweener(() => start = read(), f => apply(start, f), duration) { target = target });
        }

        public static Sequence Sequence() => Add(new Sequence());

        public static int Kill(object target, bool complete = false)
        {
            List<Tween> l; lock (running) l = running.FindAll(t => t.active && Equals(t.target, target));
            foreach (var t in l) t.Kill(complete);
            return l.Count;
        }

        internal static float Evaluate(Ease e, float t) => e == Ease.Linear ? t : -t * (t - 2f);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.ease = ease; return t; }
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween { if (t != null && gameObject != null) t.link = gameObject; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { if (t != null) t.target = target; return t; }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
            => DOTween.Shortcut(target, () => target.position.y, (a, f) => { var p = target.position; p.y = a + (endValue - a) * f; target.position = p; }, duration);
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
            => DOTween.Shortcut(target, () => target.color.a, (a, f) => { var c = target.color; c.a = a + (endValue - a) * f; target.color = c; }, duration);
        public static int DOKill(this Component target) => DOTween.Kill(target);
    }
}
