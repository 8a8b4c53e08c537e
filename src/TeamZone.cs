using UnityEngine;

/// A room that knows which team you want to be on.
///
/// Goes on a trigger over the place you should stand to pick a side. Whoever
/// is standing there is signed up for that side.
public class TeamZone : MonoBehaviour {
    public enum Side { None, Red, Blue }

    [Tooltip("Which side standing on this puts you on. Red or Blue - None does nothing.")]
    public Side side = Side.Red;

    /// The room the local player is standing in. Null when they are in none.
    public static TeamZone Current;

    /// How long after the last touch someone still counts as being in the
    /// zone, so a missed frame does not flicker them out.
    private const float Grace = 0.15f;

    /// <summary>
    /// Starting at -1 keeps PlayerInside false until the first touch, given Grace is well under one
    /// second from start.
    /// </summary>
    private float inZoneAt = -1f;

    /// Which team my room puts me on, for as long as I am standing in one.
    /// None when I am not in one.
    public static Side Mine {
        get { return Current != null ? Current.side : Side.None; }
    }

    /// Whether I am standing in a team room at all.
    public static bool Signed {
        get { return Current != null; }
    }

    /// Whether the player was in this room within the grace period.
    public bool PlayerInside { get { return Time.time - inZoneAt < Grace; } }

    private void OnDisable() {
        if (Current == this) Current = null;
    }

    // Refreshed every physics step while a player's solid collider overlaps the trigger.
    private void OnTriggerStay2D(Collider2D other) {
        // Trigger colliders are skipped so only a body with Movement somewhere above its solid
        // collider signs up.
        if (other == null || other.isTrigger) return;
        Movement m = other.GetComponentInParent<Movement>();
        if (m == null) return;

        inZoneAt = Time.time;
        // The last zone touched wins; overlapping zones take turns being Current.
        Current  = this;
    }

    private void Update() {
        // Drop the sign-up once the player has not been seen inside for the grace period.
        if (Current == this && !PlayerInside) Current = null;
    }

    public static Color Colour(Side s) {
        if (s == Side.Red)  return new Color(0.85f, 0.25f, 0.25f);
        if (s == Side.Blue) return new Color(0.30f, 0.50f, 0.95f);
        return new Color(0.85f, 0.85f, 0.85f);
    }

    private void OnDrawGizmos() {
        Collider2D c = GetComponent<Collider2D>();
        if (c == null) return;

        Color col = Colour(side);
        Gizmos.color = new Color(col.r, col.g, col.b, 0.25f);
        Gizmos.DrawCube(c.bounds.center, c.bounds.size);
        Gizmos.color = col;
        Gizmos.DrawWireCube(c.bounds.center, c.bounds.size);
    }
}
