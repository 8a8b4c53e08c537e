using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// The capture-the-flag match seen from a waiting room.
///
/// Once a second, while the player is in a waiting room, it tells ctf.php
/// which side they stand on and keeps the answer in State.
public class CTFMatch : MonoBehaviour {
    private const float PollSeconds = 1f;

    /// The last answer. Null before the first.
    public static CTFState State;

    /// The last side the player signed up for. None before any.
    public static TeamZone.Side LastTeam = TeamZone.Side.None;

    /// Read and cleared by the waiting room, which then puts the player at
    /// their side's entrance. The match itself, which is not among these
    /// scripts, would set it on its way back.
    public static bool pendingEntrance;

    private static CTFMatch instance;

    /// Starts polling, unless it already is.
    public static void Open() {
        if (instance != null) return;
        instance = new GameObject("CTFMatch").AddComponent<CTFMatch>();
    }

    private void Start() {
        StartCoroutine(Poll());
    }

    private IEnumerator Poll() {
        while (WaitingRoom.Current != null) {
            TeamZone.Side side = TeamZone.Mine;
            if (side != TeamZone.Side.None) LastTeam = side;

            using (UnityWebRequest www = UnityWebRequest.Get(RebornSession.Base + "ctf.php?noCharacter=" + RebornSession.charId
                + "&room=" + UnityWebRequest.EscapeURL(WaitingRoom.Current.gameName)
                + "&team=" + (int)side)) {
                yield return www.SendWebRequest();
                if (www.result == UnityWebRequest.Result.Success) {
                    try { State = JsonUtility.FromJson<CTFState>(www.downloadHandler.text); }
                    catch (System.ArgumentException) { Debug.LogWarning("[CTFMatch] ctf.php answered something that is not a state."); }
                }
            }
            yield return new WaitForSeconds(PollSeconds);
        }
        // Out of the waiting room: the next room opens it again.
        if (instance == this) instance = null;
        Destroy(gameObject);
    }

    private void OnDestroy() {
        if (instance == this) instance = null;
    }
}
