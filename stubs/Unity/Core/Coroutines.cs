// Part of the stand-in for the Unity engine: coroutines and the yield instructions
// (WaitForSeconds, WaitForFixedUpdate, AsyncOperation, Coroutine).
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

    // Base of the asynchronous operations (web requests, scene loads): a coroutine waits until isDone.
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Only isDone is offered here, whereas Unity's AsyncOperation also has progress, priority,
        /// allowSceneActivation and a completed event.
        /// </summary>
        internal bool m_Done;
        public virtual bool isDone => m_Done;
        internal void Complete() => m_Done = true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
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

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            running.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(Coroutine co) { co.done = true; running.Remove(co); }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in running.Where(c => c.owner == (object)owner).ToList()) Stop(co);
        }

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
                    case Coroutine _:
                    case AsyncOperation _:
                        co.wait = Wait.Object; co.waitOn = cur; return;
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    default: co.wait = Wait.Frame; return;
                }
            }
        }
    }
}
