// Part of the stand-in for the Unity engine: Component, Behaviour, MonoBehaviour (coroutines) and
// ScriptableObject.
// Lifecycle messages are found by reflection (private too, as Unity): Awake and OnDestroy go to
// every Component; OnEnable, OnDisable, Start, Update, FixedUpdate, LateUpdate to Behaviours.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal int creationIndex;
        internal bool awoken, enableCalled, started, queuedForSync;

        public Component()
        {
            m_GameObject = Engine.constructingFor;
            creationIndex = Engine.NextCreationIndex();
        }

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        internal override string GetNameCore() => m_GameObject != null ? m_GameObject.name : base.GetNameCore();
        internal override void SetNameCore(string value) { if (m_GameObject != null) m_GameObject.name = value; else base.SetNameCore(value); }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => gameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_GameObject != null) Engine.RequestSync(this);
            }
        }
        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && !m_Destroyed && m_GameObject.activeInHierarchy;
    }

    /// <summary>
    /// Only the IEnumerator form of StartCoroutine and the Coroutine form of StopCoroutine are
    /// offered here, whereas Unity's MonoBehaviour can also start and stop a coroutine by method
    /// name and has StopAllCoroutines and Invoke.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (m_Destroyed || gameObject == null || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (gameObject != null ? gameObject.name : name) + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) Coroutines.Stop(routine); }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            foreach (var msg in new[] { "Awake", "OnEnable" })
            {
                var m = Engine.FindMethod(type, msg);
                if (m != null) Engine.Call(so, m, null);
            }
            return so;
        }
    }
}
