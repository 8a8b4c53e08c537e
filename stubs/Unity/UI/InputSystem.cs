// Part of the stand-in for Unity's Input System package (UnityEngine.InputSystem): the keyboard the
// host presses keys on and types text into. Edges follow Time.frameCount: a key pressed between
// frames is wasPressedThisFrame during the next frame only and isPressed until released.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    // Same names and numbers as the Input System's Key.
    public enum Key
    {
        None = 0, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash,
        LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu,
        Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End,
        Insert, Delete, CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        OEM1, OEM2, OEM3, OEM4, OEM5, IMESelected
    }

    public class InputControl
    {
        public string name { get; internal set; }
    }

    public class ButtonControl : InputControl
    {
        internal int pressFrame = int.MinValue, releaseFrame = int.MinValue;
        internal bool down;
        internal float downSince;
        public bool isPressed { get { int f = Time.frameCount; return down ? f >= pressFrame : f < releaseFrame && f >= pressFrame && releaseFrame != pressFrame; } }
        public bool wasPressedThisFrame => Time.frameCount == pressFrame;
        public bool wasReleasedThisFrame => Time.frameCount == releaseFrame;
        public float ReadValue() => isPressed ? 1f : 0f;
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; internal set; }
    }

    public abstract class InputDevice : InputControl { }

    public class Keyboard : InputDevice
    {
        public const int KeyCount = (int)Key.IMESelected;
        static Keyboard instance;
        public static Keyboard current { get { if (instance == null) instance = new Keyboard(); return instance; } }

        readonly KeyControl[] keys = new KeyControl[KeyCount + 1];
        readonly List<char> typed = new List<char>();
        float nextRepeat;

        /// A character typed: every TypeText character, during the next frame.
        public event Action<char> onTextInput;

        Keyboard()
        {
            name = "Keyboard";
            for (int i = 0; i <= KeyCount; i++) keys[i] = new KeyControl { keyCode = (Key)i, name = ((Key)i).ToString().ToLowerInvariant() };
            Engine.BeforeFrame += Tick;
            Engine.AfterReset += Clear;
        }

        public KeyControl this[Key key] => keys[(int)key];

        // --- Host API -----------------------------------------------------------------------------
        /// Down from the next frame on (wasPressedThisFrame during exactly that frame).
        public void Press(Key key)
        {
            var k = keys[(int)key];
            if (k.down) return;
            k.down = true; k.pressFrame = Time.frameCount + 1;
        }

        /// Up from the next frame on.
        public void Release(Key key)
        {
            var k = keys[(int)key];
            if (!k.down) return;
            k.down = false; k.releaseFrame = Time.frameCount + 1;
        }

        public void ReleaseAll() { for (int i = 0; i <= KeyCount; i++) Release((Key)i); }

        /// During the next frame each character goes to onTextInput and to the selected InputField.
        public void TypeText(string s) { if (s != null) typed.AddRange(s); }

        // A reset of the stand-in forgets every key and pending character.
        void Clear()
        {
            typed.Clear();
            foreach (var k in keys) { k.down = false; k.pressFrame = k.releaseFrame = int.MinValue; }
        }

        // Start of a frame: hands out the typed characters and the editing keys of the focused field.
        void Tick()
        {
            var chars = typed.ToArray();
            typed.Clear();
            var field = UnityEngine.UI.InputField.Focused();
            foreach (char c in chars)
            {
                onTextInput?.Invoke(c);
                if (field != null && field.isFocused) field.Type(c);
            }
            var back = this[Key.Backspace];
            if (back.wasPressedThisFrame) { back.downSince = Time.unscaledTime; nextRepeat = back.downSince + 0.5f; }
            if (field == null || !field.isFocused) return;
            if (back.wasPressedThisFrame) field.Type('\b');
            else if (back.isPressed && Time.unscaledTime >= nextRepeat) { field.Type('\b'); nextRepeat += 1f / 30f; }
            if (this[Key.Enter].wasPressedThisFrame || this[Key.NumpadEnter].wasPressedThisFrame) field.Type('\n');
            else if (this[Key.Escape].wasPressedThisFrame) field.Type('\x1b');
        }

        public KeyControl spaceKey => this[Key.Space]; public KeyControl enterKey => this[Key.Enter]; public KeyControl tabKey => this[Key.Tab];
        public KeyControl backquoteKey => this[Key.Backquote]; public KeyControl quoteKey => this[Key.Quote]; public KeyControl semicolonKey => this[Key.Semicolon];
        public KeyControl commaKey => this[Key.Comma]; public KeyControl periodKey => this[Key.Period]; public KeyControl slashKey => this[Key.Slash];
        public KeyControl backslashKey => this[Key.Backslash]; public KeyControl minusKey => this[Key.Minus]; public KeyControl equalsKey => this[Key.Equals];
        public KeyControl aKey => this[Key.A]; public KeyControl bKey => this[Key.B]; public KeyControl cKey => this[Key.C]; public KeyControl dKey => this[Key.D];
        public KeyControl eKey => this[Key.E]; public KeyControl fKey => this[Key.F]; public KeyControl gKey => this[Key.G]; public KeyControl hKey => this[Key.H];
        public KeyControl iKey => this[Key.I]; public KeyControl jKey => this[Key.J]; public KeyControl kKey => this[Key.K]; public KeyControl lKey => this[Key.L];
        public KeyControl mKey => this[Key.M]; public KeyControl nKey => this[Key.N]; public KeyControl oKey => this[Key.O]; public KeyControl pKey => this[Key.P];
        public KeyControl qKey => this[Key.Q]; public KeyControl rKey => this[Key.R]; public KeyControl sKey => this[Key.S]; public KeyControl tKey => this[Key.T];
        public KeyControl uKey => this[Key.U]; public KeyControl vKey => this[Key.V]; public KeyControl wKey => this[Key.W]; public KeyControl xKey => this[Key.X];
        public KeyControl yKey => this[Key.Y]; public KeyControl zKey => this[Key.Z];
        public KeyControl digit0Key => this[Key.Digit0]; public KeyControl digit1Key => this[Key.Digit1]; public KeyControl digit2Key => this[Key.Digit2];
        public KeyControl digit3Key => this[Key.Digit3]; public KeyControl digit4Key => this[Key.Digit4]; public KeyControl digit5Key => this[Key.Digit5];
        public KeyControl digit6Key => this[Key.Digit6]; public KeyControl digit7Key => this[Key.Digit7]; public KeyControl digit8Key => this[Key.Digit8];
        public KeyControl digit9Key => this[Key.Digit9];
        public KeyControl leftShiftKey => this[Key.LeftShift]; public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl leftAltKey => this[Key.LeftAlt]; public KeyControl rightAltKey => this[Key.RightAlt];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl]; public KeyControl rightCtrlKey => this[Key.RightCtrl];
        public KeyControl escapeKey => this[Key.Escape]; public KeyControl backspaceKey => this[Key.Backspace];
        public KeyControl leftArrowKey => this[Key.LeftArrow]; public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl upArrowKey => this[Key.UpArrow]; public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl pageUpKey => this[Key.PageUp]; public KeyControl pageDownKey => this[Key.PageDown];
        public KeyControl homeKey => this[Key.Home]; public KeyControl endKey => this[Key.End];
        public KeyControl insertKey => this[Key.Insert]; public KeyControl deleteKey => this[Key.Delete];
        public KeyControl numpadEnterKey => this[Key.NumpadEnter];
        public KeyControl f1Key => this[Key.F1]; public KeyControl f2Key => this[Key.F2]; public KeyControl f3Key => this[Key.F3]; public KeyControl f4Key => this[Key.F4];
        public KeyControl f5Key => this[Key.F5]; public KeyControl f6Key => this[Key.F6]; public KeyControl f7Key => this[Key.F7]; public KeyControl f8Key => this[Key.F8];
        public KeyControl f9Key => this[Key.F9]; public KeyControl f10Key => this[Key.F10]; public KeyControl f11Key => this[Key.F11]; public KeyControl f12Key => this[Key.F12];
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// The Input System's UI module: it only has to exist on the EventSystem here.
    public class InputSystemUIInputModule : UnityEngine.EventSystems.BaseInputModule
    {
        public override void Process() { }
    }
}
