// Part of the stand-in for the DOTween package (namespace DG.Tweening): tweens, sequences and the
// shortcuts the scripts use, stepped by the engine loop after Update with Time.deltaTime.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public enum Ease
    {
        Unset = 0, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc,
        InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce,
        Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom
    }
    public enum LoopType { Restart = 0, Yoyo = 1, Incremental = 2 }
    public enum UpdateType { Normal = 0, Late = 1, Fixed = 2, Manual = 3 }
    public enum LinkBehaviour
    {
        PauseOnDisable, PauseOnDisablePlayOnEnable, PauseOnDisableRestartOnEnable, PlayOnEnable, RestartOnEnable,
        KillOnDisable, KillOnDestroy, CompleteOnDisable, CompleteAndKillOnDisable, RewindOnDisable, RewindAndKillOnDisable
    }
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    public abstract class Tween
    {
        public object target { get; internal set; }
        public object id;
        public string stringId;
        public int intId = -999;
        public float timeScale = 1f;
        public TweenCallback onPlay, onPause, onRewind, onUpdate, onStepComplete, onComplete, onKill;
        internal TweenCallback onStart;
        internal float delay, duration, elapsed, delayLeft;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = DOTween.defaultEaseType;
        internal bool unscaled, autoKill = true, active = true, playing = true, started, complete, relative, snapping;
        internal GameObject link; internal bool hasLink; internal LinkBehaviour linkBehaviour;
        internal Sequence parent;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;
        internal virtual void Startup() { }
        internal abstract void ApplyAt(float t, int loop);   // t: 0..1 of one loop, not yet eased

        // Puts the tween at a position (delay excluded); true once every loop is done.
        internal bool Goto(float position)
        {
            bool done = loops >= 0 && position >= FullDuration;
            if (duration <= 0f) { ApplyAt(1f, 0); return loops >= 0; }
            int loop; float local;
            if (done) { loop = Math.Max(0, loops - 1); local = duration; }
            else { loop = (int)(position / duration); local = position - loop * duration; }
            float frac = Mathf.Clamp01(local / duration);
            if (loopType == LoopType.Yoyo && loop % 2 == 1) frac = 1f - frac;
            ApplyAt(frac, loop);
            return done;
        }

        internal void Update(float dt)
        {
            if (!active || !playing) return;
            dt *= timeScale;
            if (delayLeft > 0f) { delayLeft -= dt; if (delayLeft > 0f) return; dt = -delayLeft; delayLeft = 0f; }
            if (!started) { started = true; Startup(); onStart?.Invoke(); onPlay?.Invoke(); }
            elapsed += dt;
            bool done = Goto(elapsed);
            onUpdate?.Invoke();
            if (done && active) { complete = true; playing = false; onComplete?.Invoke(); if (autoKill) Kill(); }
        }

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete && !this.complete)
            {
                if (!started) { started = true; Startup(); }
                if (loops >= 0) Goto(FullDuration); this.complete = true; onComplete?.Invoke();
            }
            active = false; playing = false;
            DOTween.Remove(this);
            onKill?.Invoke();
        }
        public void Complete() => Complete(false);
        public void Complete(bool withCallbacks)
        {
            if (!active || complete || loops < 0) return;
            if (!started) { started = true; Startup(); }
            delayLeft = 0f; elapsed = FullDuration; Goto(elapsed); complete = true; playing = false;
            onComplete?.Invoke();
            if (autoKill) Kill();
        }
        public void Pause() { if (playing) { playing = false; onPause?.Invoke(); } }
        public void Play() { if (active && !complete) playing = true; }
        public void PlayForward() => Play();
        public void TogglePause() { if (playing) Pause(); else Play(); }
        public void Restart(bool includeDelay = true)
        {
            if (!active) return;
            elapsed = 0f; delayLeft = includeDelay ? delay : 0f; complete = false; playing = true;
            if (started) Goto(0f);
        }
        public void Rewind(bool includeDelay = true) { if (!active) return; if (started) Goto(0f); elapsed = 0f; delayLeft = includeDelay ? delay : 0f; complete = false; playing = false; onRewind?.Invoke(); }
        public void Goto(float to, bool andPlay = false) { if (!active) return; if (!started) { started = true; Startup(); } elapsed = to; delayLeft = 0f; Goto(to); playing = andPlay; }
        public bool IsActive() => active;
        public bool IsPlaying() => active && playing;
        public bool IsComplete() => complete;
        public float Duration(bool includeLoops = true) => includeLoops ? FullDuration : duration;
        public float Elapsed(bool includeLoops = true) => includeLoops || duration <= 0 ? elapsed : elapsed % duration;
        public float ElapsedPercentage(bool includeLoops = true) { float d = Duration(includeLoops); return d > 0 && !float.IsInfinity(d) ? Mathf.Clamp01(Elapsed(includeLoops) / d) : 0f; }
        public int CompletedLoops() => duration > 0 ? (int)(elapsed / duration) : 0;
        public IEnumerator WaitForCompletion() { while (active && !complete) yield return null; }
        public IEnumerator WaitForKill() { while (active) yield return null; }
    }

    public class Tweener : Tween
    {
        readonly Action startup;
        readonly Action<float> apply;
        internal Tweener(Action startup, Action<float> apply, float duration) { this.startup = startup; this.apply = apply; this.duration = duration; }
        internal override void Startup() => startup?.Invoke();
        internal override void ApplyAt(float t, int loop) => apply(DOTween.Evaluate(ease, t));
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween t, TweenCallback cb)> items = new List<(float, Tween, TweenCallback)>();
        float lastAppendAt;
        internal Sequence() { ease = Ease.Linear; }

        Sequence Add(float at, Tween t)
        {
            if (t == null) return this;
            DOTween.Remove(t); t.parent = this; t.delayLeft = 0f;
            items.Add((at + t.delay, t, null));
            duration = Math.Max(duration, at + t.delay + t.FullDuration);
            return this;
        }
        public Sequence Append(Tween t) { lastAppendAt = duration; return Add(duration, t); }
        public Sequence Join(Tween t) => Add(lastAppendAt, t);
        public Sequence Insert(float atPosition, Tween t) => Add(atPosition, t);
        public Sequence AppendInterval(float interval) { lastAppendAt = duration; duration += interval; return this; }
        public Sequence AppendCallback(TweenCallback callback) { items.Add((duration, null, callback)); return this; }
        public Sequence InsertCallback(float atPosition, TweenCallback callback) { items.Add((atPosition, null, callback)); duration = Math.Max(duration, atPosition); return this; }

        float played = -1f;
        internal override void ApplyAt(float t, int loop)
        {
            float local = DOTween.Evaluate(ease, t) * duration;
            foreach (var it in items)
            {
                if (it.t == null)
                {
                    if (it.at <= local && it.at > played) it.cb?.Invoke();
                    continue;
                }
                Tween c = it.t;
                if (!c.active) continue;
                float ct = local - it.at;
                if (ct < 0f) { if (c.started && !c.complete) c.Goto(0f); continue; }
                if (!c.started) { c.started = true; c.Startup(); c.onStart?.Invoke(); }
                float full = c.FullDuration;
                c.elapsed = Math.Min(ct, full);
                bool done = c.Goto(c.elapsed);
                c.onUpdate?.Invoke();
                if (done && !c.complete) { c.complete = true; c.onComplete?.Invoke(); }
            }
            played = local;
        }
    }

    public static class DOTween
    {
        public static Ease defaultEaseType = Ease.OutQuad;
        public static LoopType defaultLoopType = LoopType.Restart;
        public static bool defaultAutoKill = true;
        public static float timeScale = 1f;
        static readonly List<Tween> running = new List<Tween>();
        static bool hooked;

        internal static void Add(Tween t)
        {
            lock (running) { running.Add(t); if (hooked) return; hooked = true; }
            Engine.AfterUpdate += StepAll;
            Engine.AfterReset += () => { lock (running) running.Clear(); };
        }
        internal static void Remove(Tween t) { lock (running) running.Remove(t); }

        static void StepAll()
        {
            List<Tween> list; lock (running) list = new List<Tween>(running);
            foreach (var t in list)
            {
                if (!t.active || t.parent != null) continue;
                if (t.hasLink)
                {
                    if (t.link == null) { t.Kill(); continue; }
                    bool on = t.link.activeInHierarchy;
                    switch (t.linkBehaviour)
                    {
                        case LinkBehaviour.KillOnDisable: if (!on) { t.Kill(); continue; } break;
                        case LinkBehaviour.CompleteAndKillOnDisable: if (!on) { t.Kill(true); continue; } break;
                        case LinkBehaviour.KillOnDestroy: break;
                        default: if (!on) continue; break;
                    }
                }
                if (t.target is UnityEngine.Object o && o == null) { t.Kill(); continue; }
                t.Update((t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime) * timeScale);
            }
        }

        static Tweener Make<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            T start = default;
            Tweener tw = null;
            tw = new Tweener(() => start = getter(), f => setter(lerp(start, endValue, f)), duration);
            Add(tw);
            return tw;
        }
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Make(getter, setter, endValue, duration, (a, b, f) => a + (b - a) * f);
        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
            => Make(getter, setter, endValue, duration, (a, b, f) => (int)Math.Round(a + (b - a) * f));
        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
            => Make(getter, setter, endValue, duration, (a, b, f) => a + (b - a) * f);
        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => Make(getter, setter, endValue, duration, (a, b, f) => a + (b - a) * f);
        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
            => Make(getter, setter, endValue, duration, (a, b, f) => new Color(a.r + (b.r - a.r) * f, a.g + (b.g - a.g) * f, a.b + (b.b - a.b) * f, a.a + (b.a - a.a) * f));
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
            => Make(() => startValue, setter, endValue, duration, (a, b, f) => a + (b - a) * f);
        // A tween whose start is read at start-up and whose value is applied through apply(start, eased t).
        internal static Tweener Shortcut<T>(object target, Func<T> read, Action<T, float> apply, float duration)
        {
            T start = default;
            var tw = new Tweener(() => start = read(), f => apply(start, f), duration) { target = target };
            Add(tw);
            return tw;
        }

        public static Sequence Sequence() { var s = new Sequence(); Add(s); return s; }
        public static Sequence Sequence(object target) { var s = Sequence(); s.target = target; return s; }

        static List<Tween> Matching(object targetOrId)
        {
            lock (running) return running.FindAll(t => t.active && t.parent == null && (Equals(t.target, targetOrId) || Equals(t.id, targetOrId) || (targetOrId is string s && t.stringId == s)));
        }
        public static int Kill(object targetOrId, bool complete = false) { var l = Matching(targetOrId); foreach (var t in l) t.Kill(complete); return l.Count; }
        public static int KillAll(bool complete = false) { List<Tween> l; lock (running) l = new List<Tween>(running); foreach (var t in l) t.Kill(complete); return l.Count; }
        public static int Complete(object targetOrId, bool withCallbacks = false) { var l = Matching(targetOrId); foreach (var t in l) t.Complete(withCallbacks); return l.Count; }
        public static int Pause(object targetOrId) { var l = Matching(targetOrId); foreach (var t in l) t.Pause(); return l.Count; }
        public static int Play(object targetOrId) { var l = Matching(targetOrId); foreach (var t in l) t.Play(); return l.Count; }
        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false) => Matching(targetOrId).Exists(t => !alsoCheckIfIsPlaying || t.playing);
        public static int TotalPlayingTweens() { lock (running) return running.FindAll(t => t.active && t.playing).Count; }
        public static int TotalActiveTweens() { lock (running) return running.FindAll(t => t.active).Count; }
        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity) { }

        const float HalfPi = Mathf.PI / 2f;
        public static float Evaluate(Ease e, float t)
        {
            switch (e)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * HalfPi);
                case Ease.OutSine: return Mathf.Sin(t * HalfPi);
                case Ease.InOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.Unset:
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { float u = t - 1f; return u * u * u + 1f; }
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f;
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: { float u = t - 1f; return 1f - u * u * u * u; }
                case Ease.InOutQuart: { if (t < 0.5f) return 8f * t * t * t * t; float u = t - 1f; return 1f - 8f * u * u * u * u; }
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutQuint: { float u = t - 1f; return 1f + u * u * u * u * u; }
                case Ease.InOutQuint: { if (t < 0.5f) return 16f * t * t * t * t * t; float u = t - 1f; return 1f + 16f * u * u * u * u * u; }
                case Ease.InExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
                case Ease.InOutExpo: return t <= 0f ? 0f : t >= 1f ? 1f : t < 0.5f ? 0.5f * Mathf.Pow(2f, 20f * t - 10f) : 1f - 0.5f * Mathf.Pow(2f, -20f * t + 10f);
                case Ease.InCirc: return 1f - Mathf.Sqrt(1f - t * t);
                case Ease.OutCirc: { float u = t - 1f; return Mathf.Sqrt(1f - u * u); }
                case Ease.InOutCirc: return t < 0.5f ? 0.5f * (1f - Mathf.Sqrt(1f - 4f * t * t)) : 0.5f * (Mathf.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f);
                case Ease.InBack: { const float s = 1.70158f; return t * t * ((s + 1f) * t - s); }
                case Ease.OutBack: { const float s = 1.70158f; float u = t - 1f; return u * u * ((s + 1f) * u + s) + 1f; }
                case Ease.InOutBack: { const float s = 1.70158f * 1.525f; float u = t * 2f; if (u < 1f) return 0.5f * u * u * ((s + 1f) * u - s); u -= 2f; return 0.5f * (u * u * ((s + 1f) * u + s) + 2f); }
                case Ease.InElastic: return t <= 0f || t >= 1f ? t : -Mathf.Pow(2f, 10f * t - 10f) * Mathf.Sin((t * 10f - 10.75f) * (2f * Mathf.PI / 3f));
                case Ease.OutElastic: return t <= 0f || t >= 1f ? t : Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * (2f * Mathf.PI / 3f)) + 1f;
                case Ease.InOutElastic: return t < 0.5f ? 0.5f * Evaluate(Ease.InElastic, 2f * t) : 0.5f + 0.5f * Evaluate(Ease.OutElastic, 2f * t - 1f);
                case Ease.InBounce: return 1f - Evaluate(Ease.OutBounce, 1f - t);
                case Ease.OutBounce:
                    if (t < 1f / 2.75f) return 7.5625f * t * t;
                    if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
                case Ease.InOutBounce: return t < 0.5f ? 0.5f * Evaluate(Ease.InBounce, 2f * t) : 0.5f + 0.5f * Evaluate(Ease.OutBounce, 2f * t - 1f);
                case Ease.INTERNAL_Zero: return 1f;
                default: return t;
            }
        }
    }

    // Settings, chained on any tween type (DOTween's TweenSettingsExtensions).
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.ease = ease; return t; }
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween => SetLink(t, gameObject, LinkBehaviour.KillOnDestroy);
        public static T SetLink<T>(this T t, GameObject gameObject, LinkBehaviour behaviour) where T : Tween
        { if (t != null && gameObject != null) { t.link = gameObject; t.hasLink = true; t.linkBehaviour = behaviour; } return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { if (t != null) t.target = target; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { if (t != null) { t.id = id; if (id is string s) t.stringId = s; if (id is int i) t.intId = i; } return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (t != null && !t.started) { t.delay = delay; t.delayLeft = delay; } return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { if (t != null && !t.started) t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { if (t != null && !t.started) { t.loops = loops == 0 ? 1 : loops; t.loopType = loopType; } return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { if (t != null) t.autoKill = autoKillOnCompletion; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { if (t != null) t.unscaled = isIndependentUpdate; return t; }
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween { if (t != null) t.unscaled = isIndependentUpdate; return t; }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { if (t != null) t.relative = isRelative; return t; }
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween => t;
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onKill = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onUpdate = action; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStart = action; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onPlay = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStepComplete = action; return t; }
        public static Tweener From(this Tweener t) => t;
    }

    // DOTween's shortcuts on Unity types.
    public static class ShortcutExtensions
    {
        static float Snap(float v, bool snapping) => snapping ? Mathf.Round(v) : v;
        static Vector3 Lerp(Vector3 a, Vector3 b, float f, bool s) => new Vector3(Snap(a.x + (b.x - a.x) * f, s), Snap(a.y + (b.y - a.y) * f, s), Snap(a.z + (b.z - a.z) * f, s));

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => DOTween.Shortcut(target, () => target.position, (a, f) => target.position = Lerp(a, endValue, f, snapping), duration);
        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => DOTween.Shortcut(target, () => target.position.x, (a, f) => { var p = target.position; p.x = Snap(a + (endValue - a) * f, snapping); target.position = p; }, duration);
        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => DOTween.Shortcut(target, () => target.position.y, (a, f) => { var p = target.position; p.y = Snap(a + (endValue - a) * f, snapping); target.position = p; }, duration);
        public static Tweener DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
            => DOTween.Shortcut(target, () => target.position.z, (a, f) => { var p = target.position; p.z = Snap(a + (endValue - a) * f, snapping); target.position = p; }, duration);
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => DOTween.Shortcut(target, () => target.localPosition, (a, f) => target.localPosition = Lerp(a, endValue, f, snapping), duration);
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => DOTween.Shortcut(target, () => target.localPosition.x, (a, f) => { var p = target.localPosition; p.x = Snap(a + (endValue - a) * f, snapping); target.localPosition = p; }, duration);
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => DOTween.Shortcut(target, () => target.localPosition.y, (a, f) => { var p = target.localPosition; p.y = Snap(a + (endValue - a) * f, snapping); target.localPosition = p; }, duration);
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => DOTween.Shortcut(target, () => target.localScale, (a, f) => target.localScale = Lerp(a, endValue, f, false), duration);
        public static Tweener DOScale(this Transform target, float endValue, float duration) => DOScale(target, new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
            => DOTween.Shortcut(target, () => target.color.a, (a, f) => { var c = target.color; c.a = a + (endValue - a) * f; target.color = c; }, duration);
        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
            => DOTween.Shortcut(target, () => target.color, (a, f) => target.color = Color.Lerp(a, endValue, f), duration);

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
        public static int DOComplete(this Component target, bool withCallbacks = false) => DOTween.Complete(target, withCallbacks);
    }
}
