/*
 * Checks the older per-map sync with netVersion set to 1. The test plays Bob itself by sending
 * plain GET requests under his uid for the Town map. saveCharacterData places Bob, and
 * getPlayersData reads back what the server holds. Alicia sees Bob appear, glide to his new place
 * and disappear, and the server sees Alicia's saved position. The newer NetSync stays idle the
 * whole time.
 */
using System.Net.Http;
using UnityEngine;
using Xunit;

/// The older per-map sync (netVersion 1), the other player played by hand against the server.
public class OldSyncTests
{
    const string Bob = "b0b5a5e0f84e2c9d1b7f3a6c0e1d0b02";
    static readonly HttpClient http = new HttpClient();

    // Sent synchronously, so the engine's own requests find the thread pool free.
    static string Ask(Play p, string page, string query)
    {
        var url = p.Server.Url + "/events/game/reborn/" + page + "/?data=1&uid=" + Bob + "&g_map=Town&" + query;
        using var r = http.Send(new HttpRequestMessage(HttpMethod.Get, url));
        return new System.IO.StreamReader(r.Content.ReadAsStream()).ReadToEnd();
    }

    static void BobAt(Play p, float x, float y, string dir)
    {
        // Each call saves Bob's whole character: level, look, full health and the given position
        // and direction.
        Ask(p, "saveCharacterData", "level=2&race=Humain-Homme&skin_head=1&skin_body=1&skin_hairstyle=1&skin_weapon=1&currentHP=55&maxHP=55"
            + "&g_pos_x=" + x + "&g_pos_y=" + y + "&g_pos_dir=" + dir);
    }

    [Fact]
    public void EachSeesTheOtherAtTheSavedPlaceUntilHeLeaves()
    {
        using var p = new Play();
        // The sync version must be set before entering the world, or the game would use the newer
        // sync.
        Globals.netVersion = 1;
        p.Enter("alice", "alice123");
        BobAt(p, 33f, -22f, "up");
        p.Do("wait 0.5");
        var bob = GameObject.Find("/" + Bob);
        var look = bob.GetComponent<OtherPlayerSetup>();
        Assert.Equal("Bobby", look.nickname);
        Assert.Equal("up", look.g_pos_dir);
        Assert.Equal(new Vector3(33f, -22f, 0f), bob.transform.position);

        BobAt(p, 36f, -22f, "right");
        p.Do("wait 0.3");
        // After 0.3 s Bob is somewhere between the two saved places, so he glides there rather
        // than jumping. After 0.8 s more he must stand exactly at x 36.
        Assert.InRange(bob.transform.position.x, 33.01f, 35.99f);
        p.Do("wait 0.8");
        Assert.Equal(new Vector3(36f, -22f, 0f), bob.transform.position);

        p.Do("hold Right 0.5", "wait 0.5");
        var alicia = JsonUtility.FromJson<PlayerDataList>(Ask(p, "getPlayersData", "currentHP=1")).players[0];
        // Only the rounded x is compared, because the distance walked while holding Right can vary
        // a little.
        Assert.Equal(("Alicia", 30f, -25f, "right"), (alicia.name, Mathf.Round(alicia.g_pos_x), alicia.g_pos_y, alicia.g_pos_dir));

        // The newer sync stays idle: no host, no monsters from its roster.
        Assert.False(NetSync.instance.IsHost);
        Assert.Empty(Object.FindObjectsByType<NetEnemy>(FindObjectsSortMode.None));

        // A request with currentHP=0 is enough to make Bob's object disappear from Alicia's world
        // within half a second.
        Ask(p, "getPlayersData", "currentHP=0");
        p.Do("wait 0.5");
        Assert.Null(GameObject.Find("/" + Bob));
    }
}
