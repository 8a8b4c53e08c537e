// Part of the stand-in for the Unity engine: UnityEngine.Events (UnityAction, UnityEvent and the
// generic one). Only runtime listeners exist here.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> listeners = new List<Delegate>();
        protected void Add(Delegate d) { if (d != null) listeners.Add(d); }
        protected IEnumerable<T> Each<T>() where T : Delegate
        {
            foreach (var d in listeners.ToArray()) yield return (T)d;
        }
        // A throwing listener is logged and the others still run, as in Unity.
        protected static void Safe(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void Invoke() { foreach (var d in Each<UnityAction>()) Safe(() => d()); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0) { foreach (var d in Each<UnityAction<T0>>()) Safe(() => d(arg0)); }
    }
}
