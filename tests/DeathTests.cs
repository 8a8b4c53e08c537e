using System.Net.Http;
using System.Text;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

/// Die and come back (alice's Alicia in the town).
public class DeathTests
{
    /// Bob, on the town too, strikes Alicia through sync.php (both have pvp on) for all her health.
    static void StrikeDown(Play play)
    {
        using var http = new HttpClient();
        string[] login = play.Login("bob", "bob123");
        string body = "{\"uid\":\"" + login[0] + "\",\"token\":\"" + login[1] + "\",\"noCharacter\":3,\"map\":\"Town\",\"x\":40,\"y\":-35,"
            + "\"hits\":[{\"target\":\"" + Globals.uid + "\",\"player\":1,\"dmg\":500}]}";
        http.PostAsync(play.Server.Url + "/sync.php", new StringContent(body, Encoding.UTF8, "application/json")).Wait();
    }

    static bool Shown(string path) => GameObject.Find(path).GetComponent<SpriteRenderer>().enabled;

    [Fact]
    public void DyingGreysTheWorldAndThePortalBringsThePlayerBack()
    {
        using var play = new Play();
        play.Enter("alice", "alice123");
        var floor = GameObject.Find("Map/Grid/Floor").GetComponent<TilemapRenderer>();
        var colour = floor.sharedMaterial;
        StrikeDown(play);
        for (int i = 0; i < 20 && Globals.alive; i++) play.Do("wait 0.1");
        // Past the hurt blink and the music's fade.
        play.Do("wait 1.1");

        Assert.False(Globals.alive);
        Assert.Equal(0, Globals.currentHP);
        Assert.Same(Death.Grey, floor.sharedMaterial);
        var body = GameObject.Find("Player/Body").GetComponent<SpriteRenderer>();
        Assert.Same(Death.Grey, body.sharedMaterial);
        Assert.Equal(0.6f, body.color.a, 2);
        Assert.True(GameObject.Find("DeathMusic").GetComponent<AudioSource>().isPlaying);
        Assert.Equal(0f, MusicPlayer.Master, 2);
        Assert.False(Shown("ShopKeeper") || Shown("Innkeeper") || Shown("Npc garde/Body") || Shown("Enemy bug1"));
        var portal = GameObject.Find("RevivalPoint/Portal").GetComponent<SpriteRenderer>();
        string frame = portal.sprite.name;
        play.Do("wait 0.2");
        Assert.True(portal.enabled);
        Assert.NotEqual(frame, portal.sprite.name);

        // Along the street to the portal at (16, -25).
        play.Do("hold Left 3.2", "wait 0.3");
        Assert.True(Globals.alive);
        Assert.Equal(Globals.maxHP, Globals.currentHP);
        Assert.Contains("Vous avez ressuscité !", play.Do("screen"));
        Assert.Same(colour, floor.sharedMaterial);
        Assert.Null(GameObject.Find("DeathMusic"));
        Assert.True(Shown("ShopKeeper") && Shown("Npc garde/Body"));
        Assert.False(portal.enabled);
        // The server has taken the revive: the following rosters keep her alive.
        play.Do("press Z", "wait 1");
        Assert.True(Globals.alive);
        Assert.Equal(Globals.maxHP, Globals.currentHP);
    }
}
