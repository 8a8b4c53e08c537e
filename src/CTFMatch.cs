using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The capture-the-flag match seen from a waiting room: once a second, while the player is in a
/// waiting room, tells ctf.php which side they stand on and keeps the answer in State.
/// </summary>
public class CTFMatch : MonoBehaviour
{
    const float PollSeconds = 1f;

    /// <summary>The last answer; null before the first.</summary>
    public static CTFState State;

    /// <summary>The last side the player signed up for, None before any.</summary>
    public static TeamZone.Side LastTeam = TeamZone.Side.None;

    /// <summary>Set by the match's return, so the waiting room puts the player at their side's entrance.</summary>
    public static bool pendingEntrance;

    static CTFMatch instance;

    /// <summary>Starts polling, unless it already is.</summary>
    public static void Open()
    {
        if (instance != null) return;
        instance = new GameObject("CTFMatch").AddComponent<CTFMatch>();
    }

    void Start()
    {
        StartCoroutine(Poll());
    }

    IEnumerator Poll()
    {
        while (WaitingRoom.Current != null)
        {
            TeamZone.Side side = TeamZone.Mine;
            if (side != TeamZone.Side.None) LastTeam = side;

            using (var www = UnityWebRequest.Get(RebornSession.Base + "ctf.php?noCharacter=" + RebornSession.charId
                + "&room=" + UnityWebRequest.EscapeURL(WaitingRoom.Current.gameName)
                + "&team=" + (int)side))
            {
                yield return www.SendWebRequest();
                if (www.result == UnityWebRequest.Result.Success)
                {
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

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}
