// Part of the stand-in for Unity's UI package (UnityEngine.UI.Selectable, Button, InputField,
// ScrollRect). Nothing is drawn or pointed at: the host invokes onClick and selects fields; a
// focused InputField takes the characters typed on the Keyboard stand-in, Backspace, Enter and Escape.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }

        // Makes this the EventSystem's selected object (nothing without an EventSystem, as in Unity).
        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        internal virtual void Selected() { }
        internal virtual void Deselected() { }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    // A single-line field.
    public class InputField : Selectable
    {
        public enum ContentType { Standard, Password }

        string value = "", original = "";
        bool focused;
        Text label;
        Graphic hint;
        ContentType content;

        public Text textComponent { get => label; set { label = value; Show(); } }
        public Graphic placeholder { get => hint; set { hint = value; Show(); } }
        public ContentType contentType { get => content; set { content = value; Show(); } }
        public string text { get => value; set => SetText(value); }

        // Focused: selected by the current EventSystem and activated.
        public bool isFocused => focused && isActiveAndEnabled && Focused() == this;

        // Selecting a field (the host's click too) also activates it, as clicking does in Unity.
        public override void Select() { base.Select(); Activate(); }

        void Activate()
        {
            if (!isActiveAndEnabled || !interactable) return;
            var es = EventSystem.current;
            if (es == null) return;
            if (es.currentSelectedGameObject != gameObject) es.SetSelectedGameObject(gameObject);
            if (focused) return;
            focused = true; original = value;
        }

        internal override void Selected() => Activate();
        internal override void Deselected() => focused = false;
        protected override void OnEnable() => Show();
        protected override void OnDisable() => focused = false;

        // The InputField on the current EventSystem's selected object, if any.
        internal static InputField Focused()
        {
            var go = EventSystem.current?.currentSelectedGameObject;
            return go != null ? go.GetComponent<InputField>() : null;
        }

        // One key of typing: a character, '\b' (Backspace), '\n' (Enter ends the edit) or '\x1b' (Escape restores the text).
        internal void Type(char c)
        {
            if (c == '\b') { if (value.Length > 0) SetText(value.Substring(0, value.Length - 1)); return; }
            if (c == '\x1b') { SetText(original); focused = false; return; }
            if (c == '\n' || c == '\r') { focused = false; return; }
            if (c >= ' ' || c == '\t') SetText(value + c);
        }

        void SetText(string input)
        {
            value = (input ?? "").Replace("\n", "").Replace("\r", "");
            Show();
        }

        // What Unity's label shows: the text (asterisks for a password) and the placeholder while empty.
        void Show()
        {
            if (label != null) label.text = content == ContentType.Password ? new string('*', value.Length) : value;
            if (hint != null) hint.enabled = value.Length == 0;
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;

        RectTransform View => viewport != null ? viewport : transform as RectTransform;

        public float verticalNormalizedPosition { get => Get(1); set => Set(value, 1); }

        // A rect's pivot point in its parent's space, from anchors and anchoredPosition.
        static Vector2 Origin(RectTransform r)
        {
            var p = r.parent as RectTransform;
            Rect pr = p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
            Vector2 refMin = pr.min + Vector2.Scale(pr.size, r.anchorMin), refMax = pr.min + Vector2.Scale(pr.size, r.anchorMax);
            return refMin + Vector2.Scale(refMax - refMin, r.pivot) + r.anchoredPosition;
        }

        // Content bounds in the viewport's space; a content shorter than the view counts as view-sized
        // around its pivot, as Unity does.
        bool Bounds(int axis, out float vMin, out float vSize, out float cMin, out float cSize)
        {
            vMin = vSize = cMin = cSize = 0f;
            var view = View;
            if (content == null || view == null) return false;
            Vector2 off = Vector2.zero;
            for (var t = content; t != null && t != view; t = t.parent as RectTransform) off += Origin(t);
            Rect vr = view.rect, cr = content.rect;
            vMin = C(vr.min, axis); vSize = C(vr.size, axis);
            cMin = C(off, axis) + C(cr.min, axis); cSize = C(cr.size, axis);
            float excess = vSize - cSize;
            if (excess > 0f) { cMin -= excess * C(content.pivot, axis); cSize = vSize; }
            return true;
        }

        static float C(Vector2 v, int axis) => axis == 0 ? v.x : v.y;
        void Move(int axis, float d) => content.anchoredPosition += axis == 0 ? new Vector2(d, 0f) : new Vector2(0f, d);

        float Get(int axis)
        {
            if (!Bounds(axis, out float vMin, out float vSize, out float cMin, out float cSize)) return 0f;
            if (cSize <= vSize + 0.0001f) return vMin > cMin + 0.001f ? 1f : 0f;
            return (vMin - cMin) / (cSize - vSize);
        }

        void Set(float value, int axis)
        {
            if (!Bounds(axis, out float vMin, out float vSize, out float cMin, out float cSize)) return;
            float hidden = cSize - vSize;
            float delta = vMin - value * hidden - cMin;
            if (Mathf.Abs(delta) < 0.0001f) return;
            Move(axis, delta);
        }

        // Elastic (the default) keeps the content over the view, settling at once here.
        protected virtual void LateUpdate()
        {
            if (content == null) return;
            for (int axis = 0; axis < 2; axis++)
            {
                if (!Bounds(axis, out float vMin, out float vSize, out float cMin, out float cSize)) return;
                float minOff = vMin - cMin, maxOff = vMin + vSize - (cMin + cSize), d = 0f;
                if (minOff < -0.001f) d = minOff; else if (maxOff > 0.001f) d = maxOff;
                if (d == 0f) continue;
                Move(axis, d);
            }
        }
    }
}
