// Part of the stand-in for Unity's UI package (UnityEngine.EventSystems): the event system that
// keeps the selected object, and the input module base. No pointer events are sent.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// Base of the UI components; the loop calls these protected messages like any MonoBehaviour's.
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        GameObject selected;
        bool selecting;

        /// The last enabled EventSystem.
        public static EventSystem current
        {
            get { systems.RemoveAll(e => e == null); return systems.Count > 0 ? systems[systems.Count - 1] : null; }
            set { if (value == null) return; systems.Remove(value); systems.Add(value); }
        }

        public GameObject firstSelectedGameObject;
        public bool alreadySelecting => selecting;
        public GameObject currentSelectedGameObject => selected != null ? selected : null;
        public BaseInputModule currentInputModule => GetComponent<BaseInputModule>();

        protected override void OnEnable() { systems.Remove(this); systems.Add(this); }
        protected override void OnDisable() { systems.Remove(this); }
        protected override void Start() { if (firstSelectedGameObject != null && selected == null) SetSelectedGameObject(firstSelectedGameObject); }

        /// Deselects the old object and selects the new one (its Selectables are told, as Unity's
        /// OnDeselect/OnSelect would).
        public void SetSelectedGameObject(GameObject go)
        {
            if (selecting) return;
            if (go == selected) return;
            selecting = true;
            try
            {
                var old = selected;
                selected = go;
                if (old != null) foreach (var s in old.GetComponents<UnityEngine.UI.Selectable>()) s.Deselected();
                if (go != null) foreach (var s in go.GetComponents<UnityEngine.UI.Selectable>()) s.Selected();
            }
            finally { selecting = false; }
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();
        public abstract void Process();
    }

    public abstract class BaseRaycaster : UIBehaviour { }
}
