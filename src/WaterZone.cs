using UnityEngine;

/// <summary>
/// A trigger over shallow water: while the local player stands in it, their steps sound as water.
/// </summary>
public class WaterZone : MonoBehaviour
{
    /// <summary>Same grace as the other zones, so a missed physics step does not flicker it.</summary>
    const float Grace = 0.15f;

    static float inZoneAt = -1f;

    /// <summary>Whether the local player was in a water zone within the grace period.</summary>
    public static bool Inside { get { return inZoneAt >= 0f && Time.time - inZoneAt < Grace; } }

    /// <summary>Forgets the zone, when a map loads.</summary>
    public static void Off()
    {
        inZoneAt = -1f;
    }

    void OnTriggerStay2D(Collider2D other)
    {
        // Only the player's solid body counts, not a hitbox or another zone.
        if (other == null || other.isTrigger) return;
        if (other.GetComponentInParent<Movement>() == null) return;
        inZoneAt = Time.time;
    }
}
