// Part of the stand-in for the Unity engine: UnityEngine.Object (identity, Unity's null rules,
// Destroy / Instantiate / DontDestroyOnLoad / Find*ByType) and the small enums around it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { DontSave = 52 }
    public enum FindObjectsSortMode { None = 0 }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public class Object
    {
        static int nextId;
        int instanceId = System.Threading.Interlocked.Increment(ref nextId);
        string m_Name = "";
        internal bool m_Destroyed;

        public string name { get => GetNameCore(); set => SetNameCore(value); }
        internal virtual string GetNameCore() => m_Name;
        internal virtual void SetNameCore(string value) => m_Name = value ?? "";
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => instanceId;

        public override string ToString() => IsAlive(this) ? name + " (" + GetType().FullName + ")" : "null";
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && !IsAlive(this);
        }

        internal static bool IsAlive(Object o) => (object)o != null && !o.m_Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = !IsAlive(a), bn = !IsAlive(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsAlive(obj)) Engine.QueueDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (IsAlive(obj)) Engine.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!IsAlive(go)) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.SetSceneRecursive(SceneManagement.SceneManager.DontDestroyHandle);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Clone(original, null, false, position, rotation);

        // Copy of an asset (not a scene object): a shallow copy with its own identity.
        internal virtual Object CloneAsset()
        {
            var copy = (Object)MemberwiseClone();
            copy.instanceId = System.Threading.Interlocked.Increment(ref nextId);
            copy.m_Name = m_Name + "(Clone)";
            return copy;
        }

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var go in Engine.AllObjectsInCreationOrder())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.ComponentsSnapshot())
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed) yield return c;
            }
        }
        public static T FindFirstObjectByType<T>() where T : Object => (T)FindAll(typeof(T), false).FirstOrDefault();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindAll(typeof(T), false).Cast<T>().ToArray();
    }
}
