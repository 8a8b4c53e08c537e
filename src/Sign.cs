using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A readable board. Standing in its trigger zone and facing it, the player
/// can read its lines.
/// </summary>
public class Sign : MonoBehaviour
{
    /// <summary>
    /// The board's words, one page each.
    /// </summary>
    [TextArea]
    public string[] lines = { "" };

    /// <summary>
    /// True for 0.15 s after the last stamp; inZoneAt starts at -1 so a fresh sign reads as empty.
    /// </summary>
    public bool PlayerInZone { get { return Time.time - inZoneAt < 0.15f; } }

    void OnEnable() { all.Add(this); }
    void OnDisable() { all.Remove(this); }

    // Stay, not Enter: the zone is stamped every physics step the player
    // overlaps it, and PlayerInZone reads how recent the stamp is.
    void OnTriggerStay2D(Collider2D other)
    {
        if (other == null || other.isTrigger) return;
        if (other.GetComponentInParent<Movement>() == null) return;
        inZoneAt = Time.time;
    }

    /// <summary>Where the sign stands.</summary>
    Vector2 Middle()
    {
        return transform.position;
    }

    static string Toward(Vector2 v)
    {
        // The larger axis wins; an exact diagonal counts as vertical, and a zero offset reads as
        // "down".
        if (Mathf.Abs(v.x) > Mathf.Abs(v.y)) return v.x > 0 ? "right" : "left";
        return v.y > 0 ? "up" : "down";
    }

    /// <summary>The middle of every solid collider the player is made of, or the
    /// player's position when it has none.</summary>
    static Vector2 Feet(GameObject player)
    {
        Bounds bounds = default(Bounds);
        bool any = false;
        // Only colliders on the player object itself, not children; triggers are skipped so a
        // detection zone does not shift the point.
        foreach (Collider2D c in player.GetComponents<Collider2D>())
        {
            if (c == null || c.isTrigger) continue;
            if (!any) { bounds = c.bounds; any = true; }
            else bounds.Encapsulate(c.bounds);
        }
        return any ? (Vector2)bounds.center : (Vector2)player.transform.position;
    }

    public static bool TryUse()
    {
        if (Dialog.Open) return false;

        // The leading slash finds only a root object named Player.
        GameObject player = GameObject.Find("/Player");
        if (player == null) return false;
        Vector2 me = Feet(player);

        // The first sign with words whose zone holds the player and which the
        // player is facing.
        string dir = Movement.player_anim_direction;
        foreach (Sign s in all)
        {
            if (s == null) continue;
            if (!s.PlayerInZone) continue;
            // A sign with no pages is passed over so another sign in reach can still be read.
            if (s.lines == null || s.lines.Length == 0) continue;
            // Direction from the player's body centre to the sign's position must match the way
            // the player faces.
            if (Toward(s.Middle() - me) != dir) continue;
            Dialog.ShowSign(s.lines);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Enabled signs in enable order; the first one that matches is read.
    /// </summary>
    static readonly List<Sign> all = new List<Sign>();
    float inZoneAt = -1f;
}
