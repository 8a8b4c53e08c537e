// Part of the stand-in for the Unity engine: Component, Behaviour, MonoBehaviour (coroutines, Invoke)
// and ScriptableObject.
// Lifecycle messages are found by reflection (private too, as Unity): Awake and OnDestroy go to
// every Component; OnEnable, OnDisable, Start, Update, FixedUpdate, LateUpdate to Behaviours.
using System;
using System.Collections;
using System.Collections.Generic;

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
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public Component GetComponent(string type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public bool TryGetComponent(Type type, out Component component) => gameObject.TryGetComponent(type, out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => gameObject.GetComponents(results);
        public Component[] GetComponents(Type type) => gameObject.GetComponents(type);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type t, bool includeInactive = false) => gameObject.GetComponentInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => gameObject.GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInChildren(includeInactive, results);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) => gameObject.GetComponentsInChildren(t, includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => gameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type t, bool includeInactive = false) => gameObject.GetComponentInParent(t, includeInactive);
        public T[] GetComponentsInParent<T>() => gameObject.GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => gameObject.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName) => gameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => gameObject.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => gameObject.SendMessage(methodName, value, options);
        public void SendMessage(string methodName, SendMessageOptions options) => gameObject.SendMessage(methodName, null, options);
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.SendMessageUpwards(methodName, value, options);
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.BroadcastMessage(methodName, parameter, options);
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

    public class MonoBehaviour : Behaviour
    {
        public bool useGUILayout { get; set; } = true;
        public bool runInEditMode { get; set; }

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
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Engine.FindMethod(GetType(), methodName);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var e = m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }) as IEnumerator;
            return e != null ? StartCoroutine(e) : null;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) Coroutines.Stop(routine); }
        public void StopCoroutine(IEnumerator routine) { if (routine != null) Coroutines.Stop(this, routine); }
        public void StopCoroutine(string methodName) => Coroutines.StopNamed(this, methodName);
        public void StopAllCoroutines() => Coroutines.StopAll(this);

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (!gameObject.activeInHierarchy) return;
            Coroutines.Start(this, InvokeRoutine(methodName, time, repeatRate)).invokeName = methodName;
        }
        IEnumerator InvokeRoutine(string methodName, float time, float repeatRate)
        {
            if (time > 0f) yield return new WaitForSeconds(time); else yield return null;
            while (true)
            {
                var m = Engine.FindMethod(GetType(), methodName);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called."); yield break; }
                if (enabled || repeatRate < 0f) Engine.Call(this, m, null);
                if (repeatRate < 0f) yield break;
                if (repeatRate > 0f) yield return new WaitForSeconds(repeatRate); else yield return null;
            }
        }
        public void CancelInvoke() => Coroutines.StopInvokes(this, null);
        public void CancelInvoke(string methodName) => Coroutines.StopInvokes(this, methodName);
        public bool IsInvoking() => Coroutines.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => Coroutines.IsInvoking(this, methodName);

        public static void print(object message) => Debug.Log(message);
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
