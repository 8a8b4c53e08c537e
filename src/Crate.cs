/*
 * Holds the global on/off state of crate mode on a hidden object that persists across scenes.
 * Update switches the mode off when the player dies, and toggles it when Cancel is pressed while
 * chat isn't being typed in. Draw is called with a character's direction and frame and forwards
 * the current state to that character's CrateBody, adding one if the character lacks it.
 */
using UnityEngine;

// Crate mode: the character is drawn as a wooden crate instead of its body.
// Only the look changes; stats, items and everything else stay untouched.
public class Crate : MonoBehaviour
{
    // How slow the crate is, as a multiplier on the movement speed.
    public const float SpeedFactor = 0.5f;

    public static bool Active { get; private set; }

    // Attaches this script to a scene object the moment the game starts.
    [RuntimeInitializeOnLoadMethod]
    private static void Bootstrap()
    {
        GameObject host = new GameObject("CrateMode");
        host.AddComponent<Crate>();
        Object.DontDestroyOnLoad(host);
    }

    public static void Toggle()
    {
        Active = !Active;
    }

    private void Update()
    {
        if (!Active)
        {
            return;
        }
        if (!Globals.alive)
        {
            Active = false; // dead: leave the crate
            return;
        }
        if (!Chat.Typing && Keys.Cancel)
        {
            Escape.Eat();
            Toggle();
        }
    }

    // Hands the current crate state, direction and frame to the character's CrateBody.
    public static void Draw(Transform who, string dir, int frame)
    {
        if (who == null)
        {
            return;
        }

        // The Transform and its CrateBody are cached, so the component lookup runs only when a
        // different character is drawn.
        if (player != who)
        {
            player = who;
            body = who.GetComponent<CrateBody>();
            if (body == null)
            {
                body = who.gameObject.AddComponent<CrateBody>();
            }
        }

        if (body != null)
        {
            body.Set(Active, dir, frame);
        }
    }

    private static Transform player;
    private static CrateBody body;
}
