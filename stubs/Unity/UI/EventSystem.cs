// Part of the stand-in for Unity's UI package (UnityEngine.EventSystems): the event system that
// keeps the selected object, and the input module base. No pointer events are sent.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    // Base of the UI components; the loop calls these protected messages like any MonoBehaviour's.
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        GameObject selected;
        bool selecting;

        // The last enabled EventSystem.
        public static EventSystem current { get { systems.RemoveAll(e => e == null); return systems.Count > 0 ? systems[systems.Count - 1] : null; } }

        public bool alreadySelecting => selecting;
        public GameObject currentSelectedGameObject => selected != null ? selected : null;

        protected override void OnEnable() { systems.Remove(this); systems.Add(this); }
        protected override void OnDisable() { systems.Remove(this); }

        // Deselects the old object and selects the new one (its Selectables are told, as Unity's
        // OnDeselect/OnSelect would).
        public void SetSelectedGameObject(GameObject go)
        {
            if (selecting || go == selected) return;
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

    public abstract class BaseInputModule : UIBehaviour { }
}
