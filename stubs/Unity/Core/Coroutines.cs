// Part of the stand-in for the Unity engine: coroutines and the yield instructions
// (WaitForSeconds, WaitForSecondsRealtime, WaitForFixedUpdate, WaitForEndOfFrame, WaitUntil,
// WaitWhile, CustomYieldInstruction, AsyncOperation, Coroutine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double until;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; until = Time.realtimeD + time; }
        public override bool keepWaiting => Time.realtimeD < until;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    // Base of the asynchronous operations (web requests, scene loads): a coroutine waits until isDone.
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_Done;
        public virtual bool isDone => m_Done;
        public virtual float progress => isDone ? 1f : 0f;
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;
        internal void Complete() { m_Done = true; completed?.Invoke(this); }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal IEnumerator root;
        internal bool done;
        internal string invokeName;
        internal Coroutines.Wait wait;
        internal int waitFrame;
        internal double waitUntil;
        internal object waitOn;
        internal Coroutine() { }
    }

    internal static class Coroutines
    {
        internal enum Wait { Frame, Seconds, FixedUpdate, EndOfFrame, Object }

        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static void Clear() { foreach (var c in running) c.done = true; running.Clear(); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            running.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(Coroutine co) { co.done = true; running.Remove(co); }
        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in running.Where(c => c.owner == (object)owner && c.root == routine).ToList()) Stop(co);
        }
        internal static void StopNamed(MonoBehaviour owner, string method)
        {
            foreach (var co in running.Where(c => c.owner == (object)owner && c.root.GetType().Name.Contains("<" + method + ">")).ToList()) Stop(co);
        }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in running.Where(c => c.owner == (object)owner).ToList()) Stop(co);
        }
        internal static void StopInvokes(MonoBehaviour owner, string name)
        {
            foreach (var co in running.Where(c => c.owner == (object)owner && c.invokeName != null && (name == null || c.invokeName == name)).ToList()) Stop(co);
        }
        internal static bool IsInvoking(MonoBehaviour owner, string name) =>
            running.Any(c => c.owner == (object)owner && c.invokeName != null && (name == null || c.invokeName == name));

        static bool Ready(Coroutine co, Wait phase)
        {
            switch (co.wait)
            {
                case Wait.Frame: return phase == Wait.Frame && Time.frameCount > co.waitFrame;
                case Wait.Seconds: return phase == Wait.Frame && Time.timeD >= co.waitUntil - 1e-9 && Time.frameCount > co.waitFrame;
                case Wait.FixedUpdate: return phase == Wait.FixedUpdate;
                case Wait.EndOfFrame: return phase == Wait.EndOfFrame;
                default:
                    if (phase != Wait.Frame) return false;
                    switch (co.waitOn)
                    {
                        case Coroutine other: return other.done;
                        case CustomYieldInstruction cy: return !cy.keepWaiting;
                        case AsyncOperation ao: return ao.isDone;
                        default: return true;
                    }
            }
        }

        internal static void Resume(Wait phase)
        {
            foreach (var co in running.ToArray())
            {
                if (co.done) continue;
                if (co.owner == null || !co.owner.gameObject.activeInHierarchy) { Stop(co); continue; }
                bool ready;
                try { ready = Ready(co, phase); }
                catch (Exception e) { Debug.LogException(e, co.owner); Stop(co); continue; }
                if (ready) Step(co);
            }
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, co.owner); Stop(co); return; }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Stop(co); return; }
                    continue;
                }
                object cur = top.Current;
                co.waitFrame = Time.frameCount;
                co.waitOn = null;
                switch (cur)
                {
                    case null: co.wait = Wait.Frame; return;
                    case WaitForSeconds ws: co.wait = Wait.Seconds; co.waitUntil = Time.timeD + ws.m_Seconds; return;
                    case WaitForFixedUpdate _: co.wait = Wait.FixedUpdate; return;
                    case WaitForEndOfFrame _: co.wait = Wait.EndOfFrame; return;
                    case Coroutine _:
                    case CustomYieldInstruction _:
                    case AsyncOperation _:
                        co.wait = Wait.Object; co.waitOn = cur; return;
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    default: co.wait = Wait.Frame; return;
                }
            }
        }
    }
}
