/*
 * Keeps a lantern object following the player, a little ahead of him on the side he faces. Toggle
 * flips a static flag and, the first time, creates a persistent holder carrying this component.
 * Refresh instantiates the prefab once, as the holder's child, and shows or hides it. LateUpdate
 * then moves it every frame to the player's position plus an offset chosen from
 * Movement.player_anim_direction.
 */
using UnityEngine;

// A lantern that follows the player around, held a little ahead of him on the side he faces.
// It lives on its own DontDestroyOnLoad object, created the first time it is toggled.
public class RebornLantern : MonoBehaviour {
    public const string PrefabPath = "Prefabs/Lantern"; // from Resources/

    public static bool IsOn => on;
    private static bool on;

    private static RebornLantern instance;

    private static readonly Vector3 OffsetUp    = new Vector3(0f, 0.25f, 0f);
    private static readonly Vector3 OffsetRight = new Vector3(0.42f, -0.1f, 0f);
    private static readonly Vector3 OffsetDown  = new Vector3(0f, -0.3f, 0f);
    private static readonly Vector3 OffsetLeft  = new Vector3(-0.42f, -0.1f, 0f);

    private GameObject lantern;
    private Movement player;

    /// <summary>
    /// Ignored while RebornSession.Active is false. Otherwise the flag is flipped before anything
    /// is created, so the first call turns the lantern on.
    /// </summary>
    public static void Toggle() {
        if (!RebornSession.Active) return;

        on = !on;
        if (instance == null) {
            var holder = new GameObject("RebornLantern");
            DontDestroyOnLoad(holder);
            instance = holder.AddComponent<RebornLantern>();
        }
        instance.Refresh();
    }

    private void Refresh() {
        // The prefab is instantiated only once, under the persistent holder. Later toggles just
        // activate or deactivate that same instance.
        if (on && lantern == null) {
            var prefab = Resources.Load<GameObject>(PrefabPath);
            if (prefab == null) {
                Debug.LogWarning($"[RebornLantern] no prefab at Resources/{PrefabPath}");
                // Resetting the flag makes IsOn report false when the load fails. The next Toggle
                // then flips it back to true and tries the load again.
                on = false;
                return;
            }
            lantern = Instantiate(prefab, transform);
        }

        if (lantern != null)
            lantern.SetActive(on);
    }

    private void LateUpdate() {
        if (!on || lantern == null) return;

        // The player is looked up again whenever the reference is null, for example after a scene
        // load destroys the old Movement. Until one is found the lantern stays hidden.
        if (player == null) player = FindFirstObjectByType<Movement>();
        if (player == null) {
            lantern.SetActive(false);
            return;
        }

        lantern.SetActive(true);
        lantern.transform.position = player.transform.position + Offset(Movement.player_anim_direction);
    }

    /// <summary>
    /// Any direction other than up, right or left falls back to the downward offset, and a null
    /// string does too.
    /// </summary>
    private static Vector3 Offset(string dir) {
        switch (dir) {
            case "up":    return OffsetUp;
            case "right": return OffsetRight;
            case "left":  return OffsetLeft;
            default:      return OffsetDown;
        }
    }
}
