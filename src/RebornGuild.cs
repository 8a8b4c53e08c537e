/*
 * Keeps the player's guild state in static fields. A single persistent coroutine refreshes it with
 * a web request every ten seconds while a session with a positive character id is active. The
 * static action methods queue one request by setting pending. The wait loop checks pending every
 * quarter second, so a queued action goes out almost at once in place of the plain state request.
 * Each reply replaces every static field, and any server message and each new applicant are
 * reported to chat.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GuildMember
{
    public string name;
    public int level;
    public string classe;
}

[System.Serializable]
public class GuildState
{
    public int ok;
    public int guild_id;
    public string name;
    public string leader;
    public int isLeader;
    public string appliedTo;
    public string message;
    public List<GuildMember> members;
    public List<GuildMember> applicants;
}

// Guild membership for the Reborn game, kept in step with the web portal by polling.
//
// A static accessor rather than an instance, the same pattern as RebornParty, so a
// guild form can reach it without being wired up in the inspector.
public class RebornGuild : MonoBehaviour
{
    public static string Name = "";
    public static string Leader = "";
    public static string AppliedTo = "";
    public static bool IsLeader = false;
    /// <summary>
    /// Each reply replaces these lists rather than changing them, so references taken earlier keep
    /// the old contents.
    /// </summary>
    public static List<GuildMember> Members = new List<GuildMember>();
    public static List<GuildMember> Applicants = new List<GuildMember>();

    private const float PollSeconds = 10f;

    /// <summary>
    /// There is a single slot, so a second action queued before the next poll overwrites the first.
    /// </summary>
    private static string pending = "";
    private static string pendingName = "";

    private static RebornGuild instance;
    public static bool InGuild { get { return Name != ""; } }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Bootstrap()
    {
        if (instance != null) return;

        var go = new GameObject("RebornGuild");
        DontDestroyOnLoad(go);
        instance = go.AddComponent<RebornGuild>();
    }

    public static void Create(string name) { pending = "create"; pendingName = name; }
    public static void Apply(string name) { pending = "apply"; pendingName = name; }
    public static void Accept(string who) { pending = "accept"; pendingName = who; }
    public static void Refuse(string who) { pending = "refuse"; pendingName = who; }
    public static void Leave() { pending = "leave"; pendingName = ""; }

    // Reported as chat lines rather than a panel. /guild alone says what is known
    // without asking the server.
    public static void Describe()
    {
        if (!InGuild)
        {
            // A player can have a pending application without being a member, and AppliedTo holds
            // that guild's name.
            var waiting = AppliedTo != "" ? "Candidature en attente chez " + AppliedTo + "." : "Tu n'es dans aucune guilde.";
            Chat.Server(waiting);
            return;
        }

        Chat.Server(Name + " - chef " + Leader + " - " + Members.Count + " membres");

        if (IsLeader && Applicants.Count > 0)
        {
            var names = "";
            // Names are joined with commas, for example "Ann (niv 3), Bo (niv 5)".
            foreach (var a in Applicants) names += (names == "" ? "" : ", ") + a.name + " (niv " + a.level + ")";
            Chat.Server("Candidatures : " + names);
        }
    }

    private IEnumerator Start()
    {
        while (true)
        {
            if (RebornSession.Active && RebornSession.charId > 0)
                yield return Poll();
            else yield return null;   // a queued action skips the wait below, so this frame is the wait

            var waited = 0f;
            // The wait is at most 40 quarter-second steps and ends early as soon as an action is
            // queued.
            while (waited < PollSeconds && pending == "") { waited += 0.25f; yield return new WaitForSeconds(0.25f); }
        }
    }

    private IEnumerator Poll()
    {
        var action = pending == "" ? "state" : pending;
        var url = "https://www.game-portal.example/events/game/reborn/guild.php?do=" + action
                + "&noCharacter=" + RebornSession.charId;
        if (pendingName != "") url += "&name=" + UnityEngine.Networking.UnityWebRequest.EscapeURL(pendingName);
        // The slot is cleared before sending, so an action queued during the request goes out with
        // the next poll. If this request fails, the cleared action is not sent again.
        pending = "";
        pendingName = "";

        using (var www = UnityEngine.Networking.UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();
            // A failed request leaves every cached field as it was.
            if (www.result != UnityEngine.Networking.UnityWebRequest.Result.Success) yield break;

            var state = JsonUtility.FromJson<GuildState>(www.downloadHandler.text);
            if (state == null) yield break;
            this.Apply(state);
        }
    }

    private void Apply(GuildState s)
    {
        if (!string.IsNullOrEmpty(s.message)) Chat.Server(s.message);

        // Missing fields become empty. An absent name, for example, makes InGuild false.
        Name = s.name ?? "";
        Leader = s.leader ?? "";
        IsLeader = s.isLeader == 1;
        AppliedTo = s.appliedTo ?? "";
        Members = s.members ?? new List<GuildMember>();
        Applicants = s.applicants ?? new List<GuildMember>();

        // Named once, not every poll, so a leader is not spammed while someone waits.
        if (IsLeader) foreach (var a in Applicants) if (!announced.Contains(a.name))
        {
            announced.Add(a.name);
            Chat.Server(a.name + " veut rejoindre la guilde. /guildaccept " + a.name);
        }
        // Names that have stopped applying are dropped, so someone who applies again later is
        // announced again.
        announced.RemoveWhere(n => !Waiting(n));
    }

    private static bool Waiting(string name)
    {
        foreach (var a in Applicants) if (a.name == name) return true;
        return false;
    }

    /// <summary>
    /// Static, so the set of names already reported survives from poll to poll.
    /// </summary>
    private static readonly HashSet<string> announced = new HashSet<string>();
}
