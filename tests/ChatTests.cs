/*
 * Drives the in-game chat through one shared session. The fixture enters as alice once, and every
 * ChatTests instance takes that session through Ready, so all tests run on one client and one
 * server. Each test inherits the log, recall history and look that earlier tests left. Keys and
 * text are fed as Play.Do scripts (press, type, hold, wait), and results are read back from Chat,
 * Globals, the scene and the returned look text. A second player, bob, reaches the same server
 * only over HTTP: he logs in and posts one sync whose chat field carries his line and whose reply
 * must carry alice's.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// Alice in town, shared by the chat tests; Bob plays over plain HTTP against the same server.
public sealed class ChatAliceBob : IDisposable
{
    public readonly Play Play = new Play();
    /// <summary>
    /// One static client serves every request, from every fixture instance.
    /// </summary>
    static readonly HttpClient http = new HttpClient();
    public ChatAliceBob() { Play.Enter("alice", "alice123"); }
    /// Each test starts with no draft open, whatever the test before it left.
    public Play Ready() { if (Chat.Typing) Play.Do("press Escape"); return Play; }
    /// <summary>
    /// Result blocks until the server answers. GetStringAsync throws on a failure status, while
    /// Post returns the reply body whatever the status.
    /// </summary>
    public string Get(string path) => http.GetStringAsync(Play.Server.Url + path).Result;
    public string Post(string path, string json) =>
        http.PostAsync(Play.Server.Url + path, new StringContent(json, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
    /// Bob's client: one sync on the town map, saying `chat` as line `seq`; returns the roster.
    public string BobSync(string chat = "", int seq = 0, int hp = 55)
    {
        // t[0] is sent as the uid and t[1] as the token, the two fields the sync body needs.
        string[] t = Play.Login("bob", "bob123");
        // Map Town at position 30, -25 places bob on alice's map; hp defaults to 55 of a maxHp of
        // 55.
        return Post("/events/game/reborn/sync.php", "{\"uid\":\"" + t[0] + "\",\"token\":\"" + t[1] + "\",\"noCharacter\":3,\"map\":\"Town\",\"x\":30,\"y\":-25,"
            + "\"chat\":\"" + chat + "\",\"chatSeq\":" + seq + ",\"save\":1,\"level\":2,\"hp\":" + hp + ",\"maxHp\":55}");
    }
    public void Dispose() { Play.Dispose(); }
}

public class ChatTests : IClassFixture<ChatAliceBob>
{
    readonly ChatAliceBob town;
    readonly Play play;
    /// <summary>
    /// xUnit builds a new ChatTests for each test but hands it the same fixture, so Ready runs
    /// before every test.
    /// </summary>
    public ChatTests(ChatAliceBob t) { town = t; play = t.Ready(); }

    /// <summary>
    /// The first Enter opens a draft, the text is typed, and the second Enter sends it.
    /// </summary>
    void Say(string line) => play.Do("press Enter", "type " + line, "press Enter");
    string Bubbles() => play.Do("look ChatBubbles/ChatBubble/Text");

    [Fact]
    public void ALineIsLoggedAndBubbledHereAndOnTheOtherClient()
    {
        Say("Bonjour Bob");
        Assert.Equal(ChatStyle.Said("Village", "Alicia", "Bonjour Bob"), Chat.Log.Last());
        Assert.Contains("text Bonjour Bob", Bubbles());
        // This wait gives alice's client time to sync her line, so bob's sync reply can carry it;
        // the later wait lets bob's line come back to her.
        play.Do("wait 0.3");
        Assert.Contains("\"chat\":\"Bonjour Bob\"", town.BobSync("Salut Alice", 1));
        play.Do("wait 0.5");
        // Log lines name the speakers Alicia and Bobby rather than their logins, on the Village
        // channel.
        Assert.Equal(ChatStyle.Said("Village", "Bobby", "Salut Alice"), Chat.Log.Last());
        Assert.Contains("text Salut Alice", Bubbles());
    }

    [Fact]
    public void LookCommandsChangeTheLookAtOnceAndAreSaved()
    {
        Say("/hair 3");
        Assert.Equal(3, Globals.skin_hairstyle);
        // The change shows at once: the hairstyle sprite's name starts with the style number and
        // an underscore, here "3_".
        Assert.StartsWith("3_", GameObject.Find("/Player/Hairstyle").GetComponent<SpriteRenderer>().sprite.name);
        Say("/hat 0");
        Assert.Equal(0, Globals.skin_head);
        Assert.Contains("Sans chapeau.", Chat.Log.Last());
        play.Do("wait 0.5");
        // After the wait, the server's character list must show both changes saved: head 0 and
        // hairstyle 3.
        string mine = town.Get("/events/game/reborn/characters.php?uid=" + Globals.uid + "&token=" + Globals.token);
        Assert.Contains("\"skin_head\":0,\"skin_hairstyle\":3", mine);
        // Zero is a bare head only; a number without sprites is refused; neither changes the look.
        Say("/skin 0");
        Assert.Contains("Ce numéro n'existe pas.", Chat.Log.Last());
        Say("/hair 999");
        Assert.Contains("Ce numéro n'existe pas.", Chat.Log.Last());
        // The refused /hair 999 leaves the earlier 3 in place.
        Assert.Equal(3, Globals.skin_hairstyle);
        Say("/foo bar");
        Assert.Contains("Commande inconnue : /foo", Chat.Log.Last());
        int seq = Chat.Seq;
        Say("/exit");
        // /exit only sets Engine.QuitRequested. It is reset at once so the tests that share this
        // session keep running.
        Assert.True(Engine.QuitRequested);
        Engine.QuitRequested = false;
        Assert.Equal(seq, Chat.Seq);   // commands are never said aloud
    }

    [Fact]
    public void DraftIsCappedErasedAndDropped()
    {
        // These counts are taken first, to prove later that nothing was logged or sent.
        int lines = Chat.Log.Count, seq = Chat.Seq;
        play.Do("press Enter", "press Enter");
        Assert.Equal(lines, Chat.Log.Count);            // an empty draft sends nothing
        Assert.False(Chat.Typing);
        // 104 a's and then a b are typed. The draft keeps only the first 100 characters, so the b
        // never lands.
        play.Do("press Enter", "type " + new string('a', 104) + "b");
        Assert.Equal(new string('a', 100), Chat.Draft);
        play.Do("press Backspace");
        Assert.Equal(99, Chat.Draft.Length);            // once per press...
        play.Do("hold Backspace 0.25");
        Assert.Equal(98, Chat.Draft.Length);            // ...not repeating before the delay
        // Starting from 98, a 0.6 s hold deletes one character for the press plus some repeats.
        // Accepting 89 to 94 left, rather than an exact count, keeps frame timing from failing the
        // test.
        play.Do("hold Backspace 0.6");
        Assert.InRange(Chat.Draft.Length, 89, 94);      // then repeating while held
        play.Do("press Escape");
        Assert.Equal("", Chat.Draft);
        Assert.False(Chat.Typing);
        // Escape discarded the draft without sending, so Seq is unchanged.
        Assert.Equal(seq, Chat.Seq);
    }

    [Fact]
    public void UpRecallsEarlierLinesAndDownWalksBackToAnEmptyDraft()
    {
        // Four lines go out, with deux twice in a row, so the newest history entries are /clear,
        // deux, un.
        Say("un"); Say("deux"); Say("deux"); Say("/clear");
        play.Do("press Enter", "press Up");
        Assert.Equal("/clear", Chat.Draft);
        play.Do("press Up");
        Assert.Equal("deux", Chat.Draft);
        play.Do("press Up");
        Assert.Equal("un", Chat.Draft);                 // a repeat is one entry
        // Twenty-two more presses walk further back, through lines that earlier tests in this
        // session may have sent; one more press must then change nothing.
        for (int i = 0; i < 22; i++) play.Do("press Up");
        string oldest = Chat.Draft;
        play.Do("press Up");
        Assert.Equal(oldest, Chat.Draft);               // stops at the oldest
        // Escape drops this draft. A new draft's Up, Up reaches deux, and Down steps back to
        // /clear.
        play.Do("press Escape", "press Enter", "press Up", "press Up", "press Down");
        Assert.Equal("/clear", Chat.Draft);             // each draft walks from the newest
        play.Do("press Down");
        Assert.Equal("", Chat.Draft);
        play.Do("press Escape");
    }

    [Fact]
    public void TheLogHidesWithF1AndDialogsAndScrollsByPages()
    {
        var box = GameObject.Find("/ChatBox/LogBox");
        play.Do("press F1");
        Assert.False(box.activeSelf);
        Say("/help");                                   // the help opens the log
        play.Do("wait 0.1");
        Assert.True(box.activeSelf);
        for (int i = 0; i < 3; i++) Say("/help");
        var scroll = box.GetComponentInChildren<ScrollRect>(true);
        // With four help texts logged, the scroll rests at the bottom, 0 to three decimals, so
        // PageUp has room to move it up.
        Assert.Equal(0f, scroll.verticalNormalizedPosition, 3);
        play.Do("press PageUp", "wait 0.1");
        Assert.True(scroll.verticalNormalizedPosition > 0f);
        play.Do("press PageDown", "wait 0.1");
        Assert.Equal(0f, scroll.verticalNormalizedPosition, 3);
        // A draft holding abc is open when the dialog appears. The dialog must hide the log and
        // the bar and empty the draft.
        play.Do("press Enter", "type abc");
        Dialog.Show("Bonjour.");
        play.Do("wait 0.1");
        Assert.False(box.activeSelf);
        Assert.False(GameObject.Find("/ChatBox").transform.Find("Bar").gameObject.activeSelf);
        Assert.Equal("", Chat.Draft);
        // After Z is pressed with the dialog up, the log box must be shown again.
        play.Do("press Z", "wait 0.1");
        Assert.True(box.activeSelf);
    }
}
