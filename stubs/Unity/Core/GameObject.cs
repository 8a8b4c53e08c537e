// Part of the stand-in for the Unity engine: UnityEngine.GameObject (components, activation,
// tags and layers, Find, SendMessage).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform m_Transform;
        bool m_ActiveSelf = true;
        string m_Tag = "Untagged";
        int m_Layer;
        internal int creationIndex;
        internal bool isTemplate;          // a prefab asset: kept out of the scene, never active
        internal int sceneHandle;          // SceneManager handle; DontDestroyHandle when kept
        internal Resources.PrefabNode prefabSource;

        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components) : this(name, false, components) { }

        internal GameObject(string name, bool template, params Type[] components)
        {
            this.name = name;
            isTemplate = template || Engine.buildingTemplate > 0;
            creationIndex = Engine.NextCreationIndex();
            sceneHandle = SceneManagement.SceneManager.ActiveHandle;
            bool rect = components != null && components.Any(t => t == typeof(RectTransform));
            m_Transform = (Transform)CreateComponent(rect ? typeof(RectTransform) : typeof(Transform));
            this.components.Add(m_Transform);
            if (!isTemplate) Engine.Register(this);
            if (components != null)
                foreach (var t in components)
                    if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        Component CreateComponent(Type type)
        {
            var was = Engine.constructingFor;
            Engine.constructingFor = this;
            try { return (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            finally { Engine.constructingFor = was; }
        }

        public Transform transform => m_Transform;
        /// <summary>
        /// This setter accepts any int, whereas Unity's layer setter logs an error and rejects
        /// values outside 0 to 31.
        /// </summary>
        public int layer { get => m_Layer; set => m_Layer = value; }
        public string tag
        {
            get => m_Tag;
            set
            {
                if (!Tags.IsDefined(value)) throw new UnityException("Tag: " + value + " is not defined.");
                m_Tag = value;
            }
        }
        // ---- activation ----
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy
        {
            get
            {
                if (isTemplate || m_Destroyed) return false;
                for (var t = m_Transform; t != null; t = t.parent)
                    if (!t.gameObject.m_ActiveSelf) return false;
                return true;
            }
        }
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            m_ActiveSelf = value;
            Engine.SyncHierarchy(this);
        }
        internal void SetActiveSilently(bool value) => m_ActiveSelf = value;

        internal void SetSceneRecursive(int handle)
        {
            sceneHandle = handle;
            foreach (var c in m_Transform.children) c.gameObject.SetSceneRecursive(handle);
        }

        internal List<Component> ComponentsSnapshot() => new List<Component>(components);

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed) return null;
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType);
                return null;
            }
            if (componentType == typeof(Transform)) return m_Transform;
            if (componentType == typeof(RectTransform))
            {
                if (m_Transform is RectTransform r) return r;
                var rt = (RectTransform)CreateComponent(typeof(RectTransform));
                m_Transform.ReplaceWith(rt);
                components[components.IndexOf(m_Transform)] = rt;
                m_Transform.m_Destroyed = true;
                m_Transform = rt;
                return rt;
            }
            if (componentType.GetCustomAttribute<DisallowMultipleComponent>(true) != null && GetComponent(componentType) != null)
            {
                Debug.LogWarning("Can't add component '" + componentType.Name + "' to " + name + " because such a component is already added to the game object!");
                return null;
            }
            // Only m_Type0 of each RequireComponent is added here, while Unity also adds the
            // second and third types that the attribute can name.
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            var c = CreateComponent(componentType);
            components.Add(c);
            if (!isTemplate) Engine.RegisterComponent(c);
            return c;
        }

        internal void RemoveComponent(Component c) => components.Remove(c);

        static bool Matches<T>(Component c) => c is T && !c.m_Destroyed;

        public T GetComponent<T>()
        {
            foreach (var c in components) if (Matches<T>(c)) return (T)(object)c;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>() => components.Where(Matches<T>).Cast<T>().ToArray();

        // Pre-order walk of this object and its descendants, skipping inactive ones unless asked.
        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in m_Transform.children.ToArray())
                foreach (var g in child.gameObject.SelfAndDescendants(includeInactive)) yield return g;
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var g in SelfAndDescendants(includeInactive))
            {
                var c = g.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

        IEnumerable<GameObject> SelfAndAncestors(bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) yield return t.gameObject;
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            foreach (var g in SelfAndAncestors(includeInactive))
            {
                var c = g.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive) =>
            SelfAndAncestors(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

        // ---- messages ----
        // Every enabled MonoBehaviour on this object that has the method; a missing one is ignored.
        public void SendMessage(string methodName, object value)
        {
            // Unity's two-argument SendMessage uses SendMessageOptions.RequireReceiver and logs an
            // error when no component has the method; this stub stays silent instead.
            foreach (var c in ComponentsSnapshot())
            {
                if (!(c is MonoBehaviour mb) || mb.m_Destroyed || !mb.enabled) continue;
                var m = Engine.FindMethod(c.GetType(), methodName);
                if (m != null) Engine.Call(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
            }
        }

        // ---- finding ----
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool anchored = name.StartsWith("/");
            var parts = name.Trim('/').Split('/');
            foreach (var go in Engine.AllObjectsInCreationOrder())
            {
                if (go.name != parts[parts.Length - 1] || !go.activeInHierarchy) continue;
                var t = go.transform;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--)
                {
                    t = t.parent;
                    ok = t != null && t.name == parts[i];
                }
                if (ok && anchored && t.parent != null) ok = false;
                if (ok) return go;
            }
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            if (!Tags.IsDefined(tag)) throw new UnityException("Tag: " + tag + " is not defined.");
            return Engine.AllObjectsInCreationOrder().Where(g => g.m_Tag == tag && g.activeInHierarchy).ToArray();
        }

    }
}
