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

    public class KeyControl
    {
        internal int pressFrame = int.MinValue, releaseFrame = int.MinValue;
        internal bool down;
        public bool isPressed { get { int f = Time.frameCount; return down ? f >= pressFrame : f < releaseFrame && f >= pressFrame && releaseFrame != pressFrame; } }
        public bool wasPressedThisFrame => Time.frameCount == pressFrame;
    }

    public class Keyboard
    {
        static Keyboard instance;
        public static Keyboard current => instance ??= new Keyboard();

        readonly KeyControl[] keys = new KeyControl[(int)Key.IMESelected + 1];
        readonly List<char> typed = new List<char>();
        float nextRepeat;

        // A character typed: every TypeText character, during the next frame.
        public event Action<char> onTextInput;

        Keyboard()
        {
            for (int i = 0; i < keys.Length; i++) keys[i] = new KeyControl();
            Engine.BeforeFrame += Tick;
        }

        public KeyControl this[Key key] => keys[(int)key];

        // Host API: down (or up) from the next frame on.
        public void Press(Key key)
        {
            var k = keys[(int)key];
            if (k.down) return;
            k.down = true; k.pressFrame = Time.frameCount + 1;
        }
        public void Release(Key key)
        {
            var k = keys[(int)key];
            if (!k.down) return;
            k.down = false; k.releaseFrame = Time.frameCount + 1;
        }

        // During the next frame each character goes to onTextInput and to the selected InputField.
        public void TypeText(string s) { if (s != null) typed.AddRange(s); }

        // Start of a frame: hands out the typed characters and the editing keys of the focused field
        // (Backspace repeats after 0.5 s, 30 times a second).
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
            if (back.wasPressedThisFrame) nextRepeat = Time.unscaledTime + 0.5f;
            if (field == null || !field.isFocused) return;
            if (back.wasPressedThisFrame) field.Type('\b');
            else if (back.isPressed && Time.unscaledTime >= nextRepeat) { field.Type('\b'); nextRepeat += 1f / 30f; }
            if (this[Key.Enter].wasPressedThisFrame || this[Key.NumpadEnter].wasPressedThisFrame) field.Type('\n');
            else if (this[Key.Escape].wasPressedThisFrame) field.Type('\x1b');
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    // The Input System's UI module: it only has to exist on the EventSystem here.
    public class InputSystemUIInputModule : UnityEngine.EventSystems.BaseInputModule { }
}
