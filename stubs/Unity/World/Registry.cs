// Part of the stand-in for the Unity engine: bookkeeping of live render/physics/audio objects
// (not a Unity type; internal to the stand-in).
using System.Collections.Generic;

namespace UnityEngine
{
    // Every instance of T ever created that is not yet destroyed, in creation order.
    internal static class Live<T> where T : Object
    {
        static readonly List<T> all = new List<T>();
        internal static void Add(T item) { lock (all) all.Add(item); }
        internal static List<T> Items()
        {
            lock (all)
            {
                all.RemoveAll(x => x == null);
                return new List<T>(all);
            }
        }
    }
}
