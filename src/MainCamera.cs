using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// The scene's camera: follows the player and stays inside the map's camera area (the floor's
/// bounds, or the box MapConfig sets). A map smaller than the view is centred.
/// </summary>
public class MainCamera : MonoBehaviour
{
    const float ShakeSeconds = 0.12f;
    const float ShakeSize = 0.06f; // world units either way

    /// <summary>Where the camera looks, for whatever places things on screen by hand.</summary>
    public static Vector3 Pos;

    static float shakeUntil = -1f;

    Camera cam;
    Transform player;
    Tilemap floor;

    /// <summary>A short small shake, for a blow given.</summary>
    public static void ShakeGiven()
    {
        shakeUntil = Time.time + ShakeSeconds;
    }

    void Awake()
    {
        cam = GetComponent<Camera>();
        Pos = transform.position;
    }

    void LateUpdate()
    {
        if (player == null)
        {
            var go = GameObject.Find("/Player");
            if (go == null) return;
            player = go.transform;
        }

        Vector3 at = new Vector3(player.position.x, player.position.y, transform.position.z);
        at = Clamp(at);

        if (Time.time < shakeUntil)
            at += new Vector3(Random.Range(-ShakeSize, ShakeSize), Random.Range(-ShakeSize, ShakeSize), 0f);

        transform.position = at;
        Pos = at;
    }

    // Keeps the view inside the camera area, given half the view's height and width.
    Vector3 Clamp(Vector3 at)
    {
        MapConfig map = MapConfig.Current;
        if (map == null || cam == null) return at;
        if (floor == null)
        {
            var go = GameObject.Find("Map/Grid/Floor");
            if (go == null) return at;
            floor = go.GetComponent<Tilemap>();
            if (floor == null) return at;
        }

        Bounds area = map.CameraArea(floor.localBounds);
        float halfH = cam.orthographicSize;
        float halfW = halfH * cam.aspect;
        at.x = Axis(at.x, area.min.x, area.max.x, halfW);
        at.y = Axis(at.y, area.min.y, area.max.y, halfH);
        return at;
    }

    static float Axis(float v, float min, float max, float half)
    {
        if (max - min <= half * 2f) return (min + max) * 0.5f;
        return Mathf.Clamp(v, min + half, max - half);
    }
}
