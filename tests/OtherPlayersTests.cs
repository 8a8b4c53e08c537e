/*
 * Tests the newer sync. OtherClient plays a second client by posting the JSON requests to sync.php
 * that Bob's game would send, and it reads back his roster. The tests read the game's "state" and
 * "look" dumps and the remote player's GameObject, which is named after Bob's uid. They cover
 * appearance, gliding, one-shot events and music, taking over the host role for monsters, and PvP
 * hits. One test drives RemotePlayerV2 directly, with no requests involved.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using UnityEngine;
using Xunit;

/// A second client played straight on the server stand-in: the sync requests its game would send.
public sealed class OtherClient
{
    static readonly HttpClient http = new HttpClient();
    /// <summary>
    /// IncludeFields is needed because the request and roster types are serialized through their
    /// fields.
    /// </summary>
    static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };
    readonly string url;
    public readonly string Uid, Token;

    public OtherClient(Play play, string account, string password)
    {
        // The login returns the uid first and the token second. Every later sync request carries
        // both.
        string[] p = play.Login(account, password);
        Uid = p[0]; Token = p[1];
        url = play.Server.Url + "/events/game/reborn/sync.php";
    }

    /// One request as bob's game (Bobby, character 3) sends it; returns his roster.
    public NetRoster Sync(float x, float y, string map = "Town", int mx = 0, string music = "", int team = 0, List<SyncEnemy> enemies = null)
    {
        // The direction comes from mx: a positive mx means "right", and zero or a negative mx
        // means "left". Passing a monster list also sets host to 1, so Bob claims to be the host.
        var q = new SyncRequest { uid = Uid, token = Token, noCharacter = 3, map = map, name = "Bobby", race = "Humain-Homme",
            head = 1, hairstyle = 1, body = 1, weapon = 1, x = x, y = y, dir = mx > 0 ? "right" : "left", mx = mx,
            state = "idle", maxHp = 55, music = music, team = team, host = enemies != null ? 1 : 0 };
        if (enemies != null) q.enemies = enemies;
        var body = new StringContent(JsonSerializer.Serialize(q, Json), Encoding.UTF8, "application/json");
        return JsonSerializer.Deserialize<NetRoster>(Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = body }), Json);
    }

    // Synchronous all the way, so no thread of the pool the server and the game's requests use waits on it.
    static string Send(HttpRequestMessage m)
    {
        using var resp = http.Send(m);
        return new System.IO.StreamReader(resp.Content.ReadAsStream()).ReadToEnd();
    }
}

public class OtherPlayersTests
{
    const string Bob = "b0b5a5e0f84e2c9d1b7f3a6c0e1d0b02";

    static GameObject Remote() => GameObject.Find("/" + Bob);

    /// Runs frames until the thing is seen (a roster or two away), 3 s at most.
    internal static void Until(Play play, System.Func<bool> seen)
    {
        // At most 60 steps of 0.05 s, which is the 3 s limit. The loop stops at the first step
        // where the check is true.
        for (int i = 0; i < 60 && !seen(); i++) play.Do("wait 0.05");
    }

    [Fact]
    public void AnotherPlayerAppearsWithTheirLookAndGlidesWalkingToWhereTheyGo()
    {
        using var play = new Play();
        play.Enter("alice", "alice123");
        var bob = new OtherClient(play, "bob", "bob123");
        bob.Sync(30f, -25f);
        Until(play, () => Remote() != null);
        play.Do("wait 0.1");
        // The extra 0.1 s lets the roster's values settle before the state dump is read.
        Assert.Contains("player " + Bob + " Bobby at (30, -25) hp 55/55", play.Do("state"));
        Assert.Contains("/PlayerName/Text (30, -23.9) | text Bobby", play.Do("look " + Bob));
        // Same height as Alicia: drawn behind her.
        Assert.Contains("group order 3", play.Do("look " + Bob));

        bob.Sync(31f, -26f, mx: 1);
        var xs = new List<float>();
        var bodies = new HashSet<string>();
        // 45 frames of 0.016 s is about 0.72 s. That is enough time to catch Bob partway, see him
        // arrive, and see his body sprite change.
        for (int i = 0; i < 45; i++)
        {
            play.Do("wait 0.016");
            xs.Add(Remote().transform.position.x);
            bodies.Add(Remote().transform.Find("Body").GetComponent<SpriteRenderer>().sprite.name);
        }
        // At least one sample between the two places shows a glide. Every x being at least the one
        // before shows that he never steps back.
        Assert.Contains(xs, x => x > 30.05f && x < 30.95f);
        for (int i = 1; i < xs.Count; i++) Assert.True(xs[i] >= xs[i - 1]);
        Assert.Equal(31f, xs.Last(), 3);
        Assert.True(bodies.Count > 1, "walking frames cycle");
        // Lower on the map than Alicia: drawn in front of her.
        Assert.Contains("group order 5", play.Do("look " + Bob));
    }

    /// Straight on the remote player, so the wire's timing plays no part.
    [Fact]
    public void SnapsOverLongGapsAndFiresOnlyEventsNewSinceTheyWereFirstSeen()
    {
        using var play = new Play();
        var rp = Object.Instantiate(Resources.Load<GameObject>("Prefabs/OtherPlayer")).GetComponent<RemotePlayerV2>();
        var a = new NetAppearance { name = "Bobby", race = "Humain-Homme", body = 1 };
        // Bob arrives already in an attack state, with seq 4 and dmgSeq 2. These mark what had
        // happened before he was first seen.
        var p = new NetPlayer { uid = "x", x = 10f, y = 0f, state = "attack", seq = 4, hp = 50, maxHp = 55, dmg = 7, dmgSeq = 2 };
        rp.Receive(p, a);
        play.Do("wait 0.1");
        // Events from before he was first seen are not replayed: there is no swing and no damage
        // number.
        Assert.False(rp.Attacking);
        Assert.Null(Object.FindFirstObjectByType<DamageNumber>());

        // Raising seq and dmgSeq by one marks a new attack and new damage. The 2-unit move is
        // short enough to be glided.
        p.x = 12f; p.seq = 5; p.dmgSeq = 3;
        rp.Receive(p, a);
        play.Do("wait 0.05");
        Assert.True(rp.Attacking);
        var sword = rp.transform.Find("Hitbox").GetComponent<BoxCollider2D>();
        Assert.True(sword.enabled);                              // the swing's first frames strike
        Assert.NotNull(Object.FindFirstObjectByType<DamageNumber>());
        Assert.True(rp.GetComponent<AudioSource>().isPlaying);
        Assert.True(rp.transform.position.x < 11.5f);            // 2 units: glided to, not jumped

        play.Do("wait 0.3");
        // Nine frames of 0.0324 s come to about 0.29 s. After 0.05 s plus 0.3 s the swing is over
        // and the sword hitbox is off again.
        Assert.False(rp.Attacking);                              // nine frames of 0.0324 s
        Assert.False(sword.enabled);
        p.state = "hurt"; p.seq = 6;
        rp.Receive(p, a);
        play.Do("wait 0.05");
        var body = rp.transform.Find("Body").GetComponent<SpriteRenderer>();
        Assert.Equal(0f, body.color.a);                          // the hurt blink
        rp.gameObject.SetActive(false);                          // put away mid-blink, then dead
        rp.gameObject.SetActive(true);
        p.hp = 0;
        rp.Receive(p, a);
        // Even when the object is switched off and on in the middle of the blink, a dead remote
        // player ends at alpha 0.6 right after Receive. The result does not depend on the blink.
        Assert.Equal(0.6f, body.color.a);

        p.x = 16f; p.state = "attack"; p.seq = 7;
        rp.Receive(p, a);
        play.Do("wait 0.05");
        // From 12 to 16 is more than 3 units, so he snaps there in one frame.
        Assert.Equal(16f, rp.transform.position.x);              // past 3 units: jumped
        Assert.False(rp.Attacking);                              // and what came with the jump is not replayed
        Object.Destroy(rp.gameObject);
    }

    [Fact]
    public void TheirMusicPlaysEachNewNoteWithTheIconAndStopsWhenTheyWalk()
    {
        using var play = new Play();
        play.Enter("alice", "alice123");
        var bob = new OtherClient(play, "bob", "bob123");
        // The music string carries the instrument, the note and a number; the test expects a pitch
        // of five semitones up, 2^(5/12).
        bob.Sync(29f, -24f, music: "1:1:5");
        play.Do("wait 0.3");
        Until(play, () => Remote() != null);
        var source = Remote().GetComponent<AudioSource>();
        Assert.True(source.isPlaying);
        Assert.Equal(Mathf.Pow(2f, 5f / 12f), source.pitch, 3);   // the ocarina's one sample, shifted
        Assert.Contains("MusicIcon (29, -23.1) | sprite instruments_1 alpha", play.Do("look " + Bob + "/MusicIcon"));

        play.Do("wait 0.5");
        // Sending the same string again does not start the note again. Only a changed string plays
        // a new note.
        Assert.False(source.isPlaying);                           // the same note held on the wire: once
        bob.Sync(29f, -24f, music: "0:2:0");
        play.Do("wait 0.3");
        Assert.True(source.isPlaying);
        Assert.Contains("sprite instruments_0 alpha", play.Do("look " + Bob + "/MusicIcon"));

        // Moving with mx set turns the icon off, even though the music string is the same.
        bob.Sync(30f, -24f, mx: 1, music: "0:2:0");
        play.Do("wait 0.3");
        Assert.Contains("sprite instruments_0 off", play.Do("look " + Bob + "/MusicIcon"));
    }

    [Fact]
    public void WhenTheHostLeavesTheOtherTakesOverTheMonstersWhereTheyWereAndTheLeaverGoes()
    {
        using var play = new Play();
        var bob = new OtherClient(play, "bob", "bob123");
        // Bob's monster list holds one bug with seq 1, placed where the test later looks for it.
        var bug = new List<SyncEnemy> { new SyncEnemy { id = "bug1", x = 34f, y = -28f, dir = "up", state = "idle", seq = 1 } };
        // Bob's game, there first, walks the monsters while Alicia comes in.
        bool going = true;
        // A background thread keeps Bob's game syncing as host every 200 ms, so he is already host
        // before Alicia enters.
        var bobsGame = new System.Threading.Thread(() =>
        {
            try { while (going) { bob.Sync(30f, -25f, enemies: bug); System.Threading.Thread.Sleep(200); } }
            catch (System.Exception) { }   // the server stopped under a failed test
        }) { IsBackground = true };
        bobsGame.Start();
        play.Enter("alice", "alice123");
        Until(play, () => Remote() != null);
        play.Do("wait 0.3");
        string s = play.Do("state");
        // While Bob keeps syncing, Alicia is not host and sees his bug at the place he reports.
        Assert.True(s.Contains("not host") && s.Contains("enemy bug1 at (34, -28)"), s);
        going = false;
        bobsGame.Join();

        // Once Bob's thread has stopped and 2.5 s have passed, Alicia's game takes over. The bug
        // is then within one unit of where Bob last had it.
        play.Do("wait 2.5");
        s = play.Do("state");
        // Removing "not host" first keeps the " host" check from matching that phrase.
        Assert.Contains(" host", s.Replace("not host", ""));
        var e = Object.FindObjectsByType<NetEnemy>(FindObjectsSortMode.None).First(x => x.enemyId == "bug1");
        Assert.True(Vector2.Distance(e.transform.position, new Vector2(34f, -28f)) < 1f, s);
        // Bob is still listed at this point. He is dropped only after the three further seconds
        // below.
        Assert.Contains("player " + Bob, s);

        play.Do("wait 3");
        Assert.DoesNotContain("player " + Bob, play.Do("state"));
    }

    [Fact]
    public void ASwingHurtsTheOtherPlayerOnlyWithPvpOnBothSides()
    {
        using var play = new Play();
        play.Enter("alice", "alice123");
        var bob = new OtherClient(play, "bob", "bob123");
        bob.Sync(28f, -26f);
        Until(play, () => Remote() != null);
        play.Do("press Z");
        NetRoster r = null;
        // Bob's sync is repeated until his own roster shows the first damage from Alicia's Z
        // swing.
        Until(play, () => (r = bob.Sync(28f, -26f)).me.dmgSeq > 0);
        int hurt = 55 - r.me.hp;
        // The damage must hurt Bob without killing him: his 55 hp lose between 1 and 54. The
        // dmgSeq of 1 counts exactly one hit.
        Assert.InRange(hurt, 1, 54);
        Assert.Equal(1, r.me.dmgSeq);
        play.Do("wait 0.3");
        Assert.Contains("Bobby at (28, -26) hp " + r.me.hp + "/55", play.Do("state"));
        // The damage number is drawn at Bob's x of 28, to within one unit.
        Assert.Equal(28f, Object.FindFirstObjectByType<DamageNumber>().transform.position.x, 1);

        var hitbox = GameObject.Find("/Player/Hitbox").GetComponent<BoxCollider2D>();
        // The sword hitbox is placed on Bob and turned on by hand, so that SwingHit.Apply can be
        // called directly, with no swing involved.
        hitbox.transform.position = new Vector3(28f, -26.7f, 0f);
        hitbox.enabled = true;
        var struck = new HashSet<string>();
        Pvp.Mine = false;
        // With Pvp.Mine off the set of struck uids stays empty. Once it is turned on, Bob's uid is
        // added.
        SwingHit.Apply(hitbox, Globals.uid, struck);
        Assert.Empty(struck);
        Pvp.Mine = true;
        SwingHit.Apply(hitbox, Globals.uid, struck);
        Assert.Contains(Bob, struck);
        hitbox.enabled = false;
    }
}
