using UnityEngine;

/// A room in a map where players wait for a mini-game.
///
/// While somebody is in it, the waiting-room roster and the ready display are
/// on screen, and the match is opened so it is there as soon as it starts.
public class WaitingRoom : MonoBehaviour {
    public string gameName = "Mini-jeu";
    public string leftLabel = "Bleu";
    public string rightLabel = "Rouge";
    public bool teams;

    [Header("Coming back from a match")]
    [Tooltip("Inside the red room, where its door drops you. Coming back from a match puts you here, which signs you straight up for the next one - that is the rule, not an accident. The way to stop taking part is the teleport out of the map.")]
    public Transform entranceRed;
    [Tooltip("Inside the blue room, where its door drops you.")]
    public Transform entranceBlue;

    public static WaitingRoom Current;

    private void Awake() {
        // The flag is cleared before the entrance lookup, so a room with no entrance set still
        // consumes it and a later room does not reposition the player.
        if (!CTFMatch.pendingEntrance) return;
        CTFMatch.pendingEntrance = false;

        Transform spot = Entrance(CTFMatch.LastTeam);
        if (spot == null) {
            Debug.LogWarning("[WaitingRoom] no entrance set, so somebody coming back from a match lands wherever the map put them.");
            return;
        }

        // The next match's spawn comes from the save position, so point it back here.
        Globals.g_pos_x_save   = spot.position.x;
        Globals.g_pos_y_save   = spot.position.y;
        Globals.g_pos_dir_save = "down";

        // And the current position too, so the player is placed at the entrance now.
        Globals.g_pos_x   = spot.position.x;
        Globals.g_pos_y   = spot.position.y;
    }

    /// <summary>
    /// Falls back to the other entrance when the side's own is unset, so a side of None lands at
    /// red if set, else blue; null only when neither is set.
    /// </summary>
    public Transform Entrance(TeamZone.Side side) {
        if (side == TeamZone.Side.Red  && entranceRed  != null) return entranceRed;
        if (side == TeamZone.Side.Blue && entranceBlue != null) return entranceBlue;
        return entranceRed != null ? entranceRed : entranceBlue;
    }

    private void OnDrawGizmos() {
        Mark(entranceRed,  TeamZone.Colour(TeamZone.Side.Red));
        Mark(entranceBlue, TeamZone.Colour(TeamZone.Side.Blue));
    }

    private static void Mark(Transform t, Color c) {
        if (t == null) return;
        Gizmos.color = c;
        Gizmos.DrawWireSphere(t.position, 0.4f);
        Gizmos.DrawLine(t.position + Vector3.up * 0.6f, t.position);
    }

    private void OnEnable() {
        // Current is set before the panels open because their Update reads it to decide what to
        // show.
        Current = this;

        WaitingRoomUI.Open();

        // The match is opened while waiting, so it is already there once it starts.
        CTFMatch.Open();
        CTFReadyHUD.Open();
    }

    private void OnDisable() {
        // Guards against a second room that enabled after this one: only the current room may shut
        // the shared panels.
        if (Current != this) return;
        Current = null;
        WaitingRoomUI.Shut();
        // CTFMatch is left open here, unlike the two panels.
        CTFReadyHUD.Shut();
    }
}
