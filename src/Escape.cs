using UnityEngine;

/// One ESC, one press.
///
/// Keys.Cancel answers for every listener until the frame ends. Whatever
/// owns the screen eats the press; every other listener checks Eaten first.
///
public static class Escape
{
    /// <summary>
    /// True only during the frame Eat ran; -1 means never before the first Eat.
    /// </summary>
    public static bool Eaten { get { return eatenOn == Time.frameCount; } }

    public static void Eat()
    {
        eatenOn = Time.frameCount;
    }

    static int eatenOn = -1;
}
