// Part of the stand-in for Unity's UI package (UnityEngine.UI.Selectable, Button, InputField,
// ScrollRect). Nothing is drawn or pointed at: the host invokes onClick and selects fields; a
// focused InputField takes the characters typed on the Keyboard stand-in, Backspace, Enter and Escape.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Graphic targetGraphic { get; set; }
        public virtual bool IsInteractable() => m_Interactable;

        /// Makes this the EventSystem's selected object (nothing without an EventSystem, as in Unity).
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
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public class SubmitEvent : UnityEvent<string> { }
        public class EndEditEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }

        string value = "", original = "";
        bool focused;
        Text label;
        Graphic hint;
        ContentType content;

        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public EndEditEvent onEndEdit { get; set; } = new EndEditEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public int characterLimit { get; set; }
        public LineType lineType { get; set; }
        public InputType inputType { get; set; }
        public char asteriskChar { get; set; } = '*';
        public bool readOnly { get; set; }
        public bool wasCanceled { get; private set; }
        public Text textComponent { get => label; set { label = value; Show(); } }
        public Graphic placeholder { get => hint; set { hint = value; Show(); } }
        public ContentType contentType
        {
            get => content;
            set
            {
                content = value;
                if (value == ContentType.Password) { inputType = InputType.Password; lineType = LineType.SingleLine; }
                else if (value != ContentType.Custom) inputType = InputType.Standard;
                Show();
            }
        }

        public string text { get => value; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        /// Focused: selected by the current EventSystem and activated (Select and ActivateInputField do both).
        public bool isFocused => focused && isActiveAndEnabled && Focused() == this;

        /// Selecting a field (the host's click too) also activates it, as clicking does in Unity.
        public override void Select() { base.Select(); ActivateInputField(); }

        public void ActivateInputField()
        {
            if (!isActiveAndEnabled || !IsInteractable()) return;
            var es = EventSystem.current;
            if (es == null) return;
            if (es.currentSelectedGameObject != gameObject) es.SetSelectedGameObject(gameObject);
            if (focused) return;
            focused = true; original = value; wasCanceled = false;
        }

        public void DeactivateInputField()
        {
            if (!focused) return;
            focused = false;
            onEndEdit.Invoke(value);
        }

        internal override void Selected() => ActivateInputField();
        internal override void Deselected() => DeactivateInputField();
        protected override void OnEnable() => Show();
        protected override void OnDisable() => DeactivateInputField();

        /// The InputField on the current EventSystem's selected object, if any.
        internal static InputField Focused()
        {
            var go = EventSystem.current?.currentSelectedGameObject;
            return go != null ? go.GetComponent<InputField>() : null;
        }

        /// One key of typing: a character, '\b' (Backspace), '\n' (Enter) or '\x1b' (Escape).
        internal void Type(char c)
        {
            if (c == '\b') { if (!readOnly && value.Length > 0) SetText(value.Substring(0, value.Length - 1), true); return; }
            if (c == '\x1b') { wasCanceled = true; SetText(original, true); DeactivateInputField(); return; }
            if ((c == '\n' || c == '\r') && lineType != LineType.MultiLineNewline)
            {
                onSubmit.Invoke(value);
                DeactivateInputField();
                return;
            }
            if (readOnly || (c < ' ' && c != '\n' && c != '\t')) return;
            if (characterLimit > 0 && value.Length >= characterLimit) return;
            SetText(value + c, true);
        }

        void SetText(string input, bool notify)
        {
            input = input ?? "";
            if (lineType == LineType.SingleLine) input = input.Replace("\n", "").Replace("\r", "");
            if (characterLimit > 0 && input.Length > characterLimit) input = input.Substring(0, characterLimit);
            if (input == value) { Show(); return; }
            value = input;
            Show();
            if (notify) onValueChanged.Invoke(value);
        }

        // What Unity's label shows: the text (asterisks for a password) and the placeholder while empty.
        void Show()
        {
            if (label != null) label.text = inputType == InputType.Password ? new string(asteriskChar, value.Length) : value;
            if (hint != null) hint.enabled = value.Length == 0;
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public MovementType movementType = MovementType.Elastic;
        public float elasticity = 0.1f;
        public bool inertia = true;
        public float decelerationRate = 0.135f;
        public float scrollSensitivity = 1f;
        public Vector2 velocity;
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public void StopMovement() => velocity = Vector2.zero;

        RectTransform View => viewport != null ? viewport : transform as RectTransform;

        public float horizontalNormalizedPosition { get => Get(0); set => Set(value, 0); }
        public float verticalNormalizedPosition { get => Get(1); set => Set(value, 1); }
        public Vector2 normalizedPosition { get => new Vector2(Get(0), Get(1)); set { Set(value.x, 0); Set(value.y, 1); } }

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
            onValueChanged.Invoke(normalizedPosition);
        }

        // Clamped and Elastic keep the content over the view (Elastic settles at once here).
        protected virtual void LateUpdate()
        {
            if (movementType == MovementType.Unrestricted || content == null) return;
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
