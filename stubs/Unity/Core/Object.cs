// Part of the stand-in for the Unity engine: UnityEngine.Object (identity, Unity's null rules,
// Destroy / Instantiate / DontDestroyOnLoad / Find*ByType) and the small enums around it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }
    public enum FindObjectsInactive { Exclude = 0, Include = 1 }
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception inner) : base(message, inner) { }
    }

    public class Object
    {
        static int nextId;
        readonly int instanceId = System.Threading.Interlocked.Increment(ref nextId);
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
        public static implicit operator bool(Object o) => IsAlive(o);

        // ---- destruction ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            Engine.QueueDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsAlive(obj)) return;
            Engine.DestroyNow(obj);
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

        // ---- instantiation ----
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => (T)Instantiate((Object)original, parent, instantiateInWorldSpace);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        public static Object Instantiate(Object original) => Engine.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Engine.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Engine.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Clone(original, null, false, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Engine.Clone(original, parent, false, position, rotation);

        // Copy of an asset (not a scene object): a shallow copy with its own identity.
        internal virtual Object CloneAsset()
        {
            var copy = (Object)MemberwiseClone();
            typeof(Object).GetField("instanceId", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(copy, System.Threading.Interlocked.Increment(ref nextId));
            copy.m_Name = m_Name + "(Clone)";
            return copy;
        }

        // ---- finding ----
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
        static IEnumerable<Object> Sorted(IEnumerable<Object> all, FindObjectsSortMode mode) =>
            mode == FindObjectsSortMode.InstanceID ? all.OrderBy(o => o.GetInstanceID()) : all;

        public static T FindFirstObjectByType<T>() where T : Object => (T)FindFirstObjectByType(typeof(T), FindObjectsInactive.Exclude);
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => (T)FindFirstObjectByType(typeof(T), findObjectsInactive);
        public static Object FindFirstObjectByType(Type type) => FindFirstObjectByType(type, FindObjectsInactive.Exclude);
        public static Object FindFirstObjectByType(Type type, FindObjectsInactive findObjectsInactive) =>
            FindAll(type, findObjectsInactive == FindObjectsInactive.Include).FirstOrDefault();
        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>();
        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => FindFirstObjectByType<T>(findObjectsInactive);
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            Sorted(FindAll(typeof(T), false), sortMode).Cast<T>().ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            Sorted(FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include), sortMode).Cast<T>().ToArray();
        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode) => Sorted(FindAll(type, false), sortMode).ToArray();
        public static Object[] FindObjectsByType(Type type, FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) =>
            Sorted(FindAll(type, findObjectsInactive == FindObjectsInactive.Include), sortMode).ToArray();
        public static T FindObjectOfType<T>() where T : Object => FindFirstObjectByType<T>();
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindAll(typeof(T), includeInactive).FirstOrDefault();
        public static Object FindObjectOfType(Type type) => FindFirstObjectByType(type);
        public static T[] FindObjectsOfType<T>() where T : Object => FindAll(typeof(T), false).Cast<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => FindAll(typeof(T), includeInactive).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => FindAll(type, false).ToArray();
    }
}
