using UnityEngine;
using UnityEngine.InputSystem;

/// The keyboard, asked one way everywhere.
///
/// Without a keyboard every key reads as up, so nothing fires.
public static class Keys
{
    /// <summary>True only on the frame the key went down.</summary>
    public static bool Pressed(Key key)
    {
        Keyboard kb = Keyboard.current;
        return kb != null && kb[key].wasPressedThisFrame;
    }

    /// <summary>True for as long as the key is down.</summary>
    public static bool Held(Key key)
    {
        Keyboard kb = Keyboard.current;
        return kb != null && kb[key].isPressed;
    }

    /// Z or Space: talk, read, accept, turn the page.
    public static bool Confirm { get { return Pressed(Key.Z) || Pressed(Key.Space); } }

    /// Escape, unless something already took this frame's press (see Escape).
    public static bool Cancel { get { return Pressed(Key.Escape) && !Escape.Eaten; } }

    /// Escape while typing: the chat sees it even when another listener ate it.
    public static bool CancelTyping { get { return Pressed(Key.Escape); } }
}
