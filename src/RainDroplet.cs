/*
 * Moves a pooled drop along a fixed direction at a constant speed until it has covered its
 * distance, then hands it back to the manager. Init must run before the first Update.
 */
using UnityEngine;

// One drop falling to the ground, pooled rather than destroyed.
public class RainDroplet : MonoBehaviour
{
    private RebornRain manager;
    private Vector2 direction;
    private float speed;
    private float remaining;

    public void Init(RebornRain manager, Vector2 direction, float speed, float distance)
    {
        this.manager = manager;
        this.direction = direction;
        this.speed = speed;
        this.remaining = distance;
    }

    private void Update()
    {
        var step = speed * Time.deltaTime;
        // Clamping the step makes the drop land exactly on its distance. For example, 0.1
        // remaining and a 0.3 step moves only 0.1.
        if (step > remaining) step = remaining;

        transform.position += (Vector3)(direction * step);
        remaining -= step;

        if (remaining <= 0f) manager.ReturnDroplet(gameObject);
    }
}
