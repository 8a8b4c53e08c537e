/*
 * Tick is called every frame. It samples the tile under the feet and plays that surface's clip
 * through Sfx, spacing steps by time, with a shorter gap allowed when the surface changes.
 */
using UnityEngine;

// Plays a footstep sound matching the surface under the character's feet.
public class Footsteps : MonoBehaviour
{
    private const float StepGap = 0.28f; // seconds between ordinary steps
    private const float QuickGap = 0.06f; // second thought when the floor changes
    private StepSurfaces.Surface lastSurface;

    // Called once per frame with whether the character is moving.
    public void Tick(bool moving)
    {
        if (!moving)
        {
            // Stopping resets the timer to far in the past, so the first step after moving again
            // sounds at once.
            lastAt = -99f;
            lastSurface = StepSurfaces.Surface.None;
            return;
        }

        StepSurfaces.Surface surface = Under();
        if (surface == StepSurfaces.Surface.None)
        {
            lastSurface = surface;
            return;
        }

        float now = Time.time;
        float gap = now - lastAt;
        // Either the ordinary step gap has passed, or the surface changed
        // and the shorter gap has passed.
        bool byTime = gap >= StepGap;
        bool bySurface = surface != lastSurface && gap >= QuickGap;
        if (!byTime && !bySurface)
        {
            return;
        }
        lastAt = now;
        lastSurface = surface;
        Sfx.PlayAt(gameObject, StepSurfaces.Clip(surface), (Vector2)transform.position, 1f);
    }

    private StepSurfaces.Surface Under()
    {
        // The feet sit 0.76 below the pivot and are floored to a tile cell. For example, a
        // position of (3.4, 2.5) samples cell (3, 1).
        Vector2 feet = (Vector2)transform.position + new Vector2(0f, -0.76f);
        return StepSurfaces.Ground(new Vector3Int(
            Mathf.FloorToInt(feet.x), Mathf.FloorToInt(feet.y), 0));
    }

    private float lastAt = -99f;
}
