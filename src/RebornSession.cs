/*
 * Holds the login and character state in static fields that outlive scenes. Login posts the
 * credentials, and on an accepted reply stores uid and an optional token here and in Globals.
 * LoadCharacters builds its request from that uid, so it needs Login to have succeeded first; it
 * fills characters. Enter copies the picked character into Globals and sets charId, which gates
 * RebornParty's polling.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

// Holds the account session above any one scene, same reason RebornMusic does: it has to
// outlive the title screen.
public static class RebornSession {
    public const string Base = "https://www.game.example/events/game/reborn/";
    public const string LoginUrl = "https://www.game.example/reborn/login.php";

    /// <summary>
    /// RebornParty, RebornRain and RebornLantern stop working while this is false. The title screen
    /// and Enter set it true.
    /// </summary>
    public static bool Active       = true;
    public static string uid        = "";
    public static int charId        = 0;   // last selected noCharacter
    public static RebornCharacter[] characters = new RebornCharacter[0];

    // onFail's argument is the server's own answer body when it turns the login down, so its
    // wording is what gets shown; a request that doesn't get through gives a fixed message.
    public static IEnumerator Login(string nickname, string password, System.Action<string> onOk, System.Action<string> onFail) {
        // Sent as a form in the body, so the password stays out of the address that logs and caches keep.
        string form = "nickname=" + UnityWebRequest.EscapeURL(nickname)
                    + "&password=" + UnityWebRequest.EscapeURL(password);

        using var www = UnityWebRequest.Post(LoginUrl, form, "application/x-www-form-urlencoded");
        yield return www.SendWebRequest();

        // Any failure, HTTP error statuses included, gives the fixed message, and the body is not
        // read.
        if (www.result != UnityWebRequest.Result.Success) {
            onFail("Connexion impossible");
            yield break;
        }

        // Trimming keeps a trailing newline from landing in the uid or token.
        string body = www.downloadHandler.text.Trim();
        // An accepted reply starts with two underscores. For example, "__42|abc" gives uid 42 and
        // token abc, while "__42" gives uid 42 and an empty token. Any other body counts as a
        // refusal.
        if (body.StartsWith("__")) {
            var parts = body.Substring(2).Split('|'); // uid, or "uid|token" once login issues one
            uid = parts[0];
            Globals.uid = uid;
            Globals.token = parts.Length > 1 ? parts[1] : "";
            onOk(uid);
        } else {
            onFail(body); // the server's own wording, shown verbatim
        }
    }

    public static IEnumerator LoadCharacters(System.Action onDone, System.Action<string> onFail) {
        using var www = UnityWebRequest.Get(
            RebornSession.Base + "characters.php?uid=" + UnityWebRequest.EscapeURL(uid)
            + NetConfig.Token);

        yield return www.SendWebRequest();
        if (www.result != UnityWebRequest.Result.Success) {
            onFail("Connexion impossible");
            yield break;
        }

        // A null result or a missing characters array leaves an empty array, never null, and
        // onDone is still called.
        var parsed = JsonUtility.FromJson<RebornCharacterList>(www.downloadHandler.text);
        characters = parsed != null && parsed.characters != null
            ? parsed.characters
            : new RebornCharacter[0];
        onDone();
    }

    // Folds the picked character into the session globals.
    public static void Enter(RebornCharacter c) {
        Active = true;

        charId = c.noCharacter;
        Globals.uid         = uid;
        Globals.nickname    = c.name;
        Globals.exp         = c.exp;
        Globals.level       = c.level;
        Globals.kimas       = c.kimas;
        Globals.race        = c.race;
        Globals.classe      = c.classe;
        Globals.g_map       = c.g_map;
        Globals.g_pos_x     = c.g_pos_x;
        Globals.g_pos_y     = c.g_pos_y;
        Globals.g_pos_dir   = c.g_pos_dir;
        Globals.skin_sex        = c.skin_sex;
        Globals.skin_head       = c.skin_head;
        Globals.skin_hairstyle  = c.skin_hairstyle;
        Globals.skin_body       = c.skin_body;
        Globals.skin_weapon = c.skin_weapon;
        Globals.currentHP   = c.currentHP;
        Globals.maxHP       = c.maxHP;
        Globals.currentMP   = c.currentMP;
        Globals.maxMP       = c.maxMP;

        // start facing the way the character was saved
        Movement.player_anim_direction = c.g_pos_dir;
    }
}

/// <summary>
/// JsonUtility fills this from the character objects in the reply, so the field names must match
/// the JSON keys.
/// </summary>
[System.Serializable]
public class RebornCharacter {
    public int noCharacter;
    public string name;
    public int level;
    public int exp;
    public int kimas;
    public string race;
    public string classe;
    public string g_map;
    public float g_pos_x;
    public float g_pos_y;
    public string g_pos_dir;
    public int skin_sex;
    public int skin_head;
    public int skin_hairstyle;
    public int skin_body;
    public int skin_weapon;
    public int currentHP;
    public int maxHP;
    public int currentMP;
    public int maxMP;
}

/// <summary>
/// JsonUtility cannot read a top-level array, so the reply has to be an object holding a characters
/// key.
/// </summary>
[System.Serializable]
public class RebornCharacterList {
    public RebornCharacter[] characters;
}
