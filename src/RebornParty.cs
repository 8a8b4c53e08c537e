/*
 * Keeps a client-side copy of the server's party state. A holder created before the first scene
 * runs a one-second loop. While a character is selected, each tick sends one request: either the
 * queued invite, join or leave, or a plain state query. Every successful JSON reply overwrites
 * PartyId, Members and InvitedBy, and may post chat lines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class PartyMember {
    public int noCharacter;
    public string name;
    public int level;
    public string race;
    public string classe;
    public int skin_head;
    public int skin_hairstyle;
    public int skin_body;
    public int currentHP;
    public int maxHP;
    public int currentMP;
    public int maxMP;
    public string g_map;
}

/// <summary>
/// JsonUtility reads every party reply into this shape, so the field names must match the JSON
/// keys. Apply guards against invitedBy or members coming back null.
/// </summary>
[System.Serializable]
public class PartyState {
    public int ok;
    public int party_id;
    public string invitedBy;
    public string message;
    public List<PartyMember> members;
}

// Polls the server's party state once a second while a character is in play, and sends the
// pending invite/join/leave with the next poll.
//
// `invitedBy` puts an accept prompt in the chat.
public class RebornParty : MonoBehaviour {
    public static int PartyId; // 0 = not in a party

    public static bool InParty => PartyId > 0;

    public static List<PartyMember> Members = new List<PartyMember>();
    public static string InvitedBy = "";

    private const float PollSeconds = 1f;
    private static string pending = "";     // "" = just poll; otherwise invite/join/leave, sent on
    private static string pendingName = ""; // the next poll done instead

    private static RebornParty instance;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Bootstrap() {
        if (instance != null) return;
        var carrier = new GameObject("RebornParty");
        DontDestroyOnLoad(carrier);
        instance = carrier.AddComponent<RebornParty>();
    }

    /// <summary>
    /// Only one pending action is held, so a second call before the next poll replaces the first.
    /// Poll sends pendingName only with an invite.
    /// </summary>
    public static void Invite(string name) { pending = "invite"; pendingName = name; }
    public static void Join()  { pending = "join"; }
    public static void Leave() { pending = "leave"; }

    private IEnumerator Start() {
        while (true) {
            if (RebornSession.Active && RebornSession.charId > 0)
                yield return Poll();
            yield return new WaitForSeconds(PollSeconds);
        }
    }

    private IEnumerator Poll() {
        string action = pending == "" ? "state" : pending;
        string url    = RebornSession.Base + "party.php?do=" + action
                      + "&noCharacter=" + RebornSession.charId;
        if (action == "invite") url += "&name=" + UnityWebRequest.EscapeURL(pendingName);

        // The queue is cleared before the request goes out, so an action queued while the request
        // is in flight waits for the next poll.
        pending = "";
        pendingName = "";

        using var www = UnityWebRequest.Get(url);
        yield return www.SendWebRequest();
        if (www.result != UnityWebRequest.Result.Success) yield break;

        PartyState state = JsonUtility.FromJson<PartyState>(www.downloadHandler.text);
        if (state == null) yield break;
        Apply(state);
    }

    private void Apply(PartyState state) {
        if (!string.IsNullOrEmpty(state.message))
            Chat.Server(state.message);

        string whoInvited = state.invitedBy ?? "";
        // The prompt fires only when the inviter changes to a new non-empty name, so repeated
        // polls carrying the same invite post it once. A reply with no inviter resets InvitedBy,
        // which lets a later invite from the same person prompt again.
        if (whoInvited != "" && whoInvited != InvitedBy)
            Chat.Server($"{whoInvited} t'invite dans son groupe. Tape /join pour accepter.");
        InvitedBy = whoInvited;

        PartyId = state.party_id;
        // A reply without members yields an empty list rather than null, so Members can be
        // iterated without a check.
        Members = state.members ?? new List<PartyMember>();
    }
}
