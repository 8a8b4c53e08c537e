/*
 * Checks chat-driven party and guild commands. Alice types in the game's chat, and Bob answers
 * through GET requests to party.php and guild.php as character 3. The ChatAliceBob fixture is
 * shared by the whole class, so both tests start from the same world, which Ready returns. Results
 * are read from Chat.Log and from the texts and bar widths under the PartyHUD canvas.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// Alice plays through the game; Bob answers over plain HTTP against the same server.
public class PartyGuildTests : IClassFixture<ChatAliceBob>
{
    readonly ChatAliceBob town;
    readonly Play play;
    public PartyGuildTests(ChatAliceBob t) { town = t; play = t.Ready(); }

    /// <summary>
    /// Enter opens the chat, the line is typed, Enter sends it, and then the helper waits the given
    /// time.
    /// </summary>
    void Say(string line, float wait = 0f) => play.Do("press Enter", "type " + line, "press Enter", "wait " + wait);
    string Bob(string php, string query) => town.Get("/events/game/reborn/" + php + "?noCharacter=3&" + query);
    /// <summary>
    /// Counts the log lines containing the text, so a test can check that a message was shown
    /// exactly once.
    /// </summary>
    int Said(string line) => Chat.Log.Count(l => l.Contains(line));
    string[] Rows() => GameObject.Find("/PartyHUD").GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
    /// <summary>
    /// Returns the widths of the health bars, one for each party member shown.
    /// </summary>
    float[] Fills() => GameObject.Find("/PartyHUD").GetComponentsInChildren<RectTransform>()
        .Where(r => r.name == "BarFill").Select(r => r.sizeDelta.x).ToArray();
    // The panel's own Canvas, still there and enabled, with every row under it.
    void RowsUnderCanvas()
    {
        var canvas = GameObject.Find("/PartyHUD").GetComponent<Canvas>();
        Assert.True(canvas != null && canvas.enabled);
        Assert.All(canvas.GetComponentsInChildren<Text>(), t => Assert.Same(canvas, t.GetComponentInParent<Canvas>()));
    }

    [Fact]
    public void InviteJoinBarsAndLeaveOnBothSides()
    {
        Say("/invite");
        // The failure message includes the last chat lines, the typing state and the state dump,
        // which help to find why the usage line is missing.
        Assert.True(Chat.Log.Last().Contains("Usage: /invite nom"), string.Join("\n", Chat.Log.TakeLast(5)) + " typing " + Chat.Typing + " scene " + play.Do("state"));
        Say("/invite Bobby", 1.2f);
        Assert.Equal(1, Said("Invitation envoyee a Bobby."));
        Bob("party.php", "do=join");
        // Bob syncs at 22 hp, so his bar must show 22 out of his 55.
        town.BobSync(hp: 22);   // Bob is hurt
        play.Do("wait 1.2");
        Assert.Equal(new[] { "Bobby   Niv 2" }, Rows());     // the others, not me
        Assert.Equal(48f, Fills()[0]);                       // hp 22/55
        RowsUnderCanvas();
        Bob("party.php", "do=leave");
        play.Do("wait 1.2");
        Assert.Empty(Rows());
        // Each message is expected exactly once, even though the HUD refreshes several times
        // during the 1.2 s waits.
        Assert.Equal(1, Said("Bobby a quitte le groupe."));
        Bob("party.php", "do=invite&name=Alicia");
        // The longer wait of 2.2 s gives the invitation time to arrive in the chat.
        play.Do("wait 2.2");
        Assert.Equal(1, Said("Bobby t'invite dans son groupe. Tape /join pour accepter."));
        Say("/join", 1.2f);
        Assert.Equal(1, Said("Tu as rejoint le groupe de Bobby."));
        Assert.Equal(new[] { "Bobby   Niv 2" }, Rows());
        RowsUnderCanvas();
        Say("/leave", 1.2f);
        Assert.Empty(Rows());
        RowsUnderCanvas();
    }

    [Fact]
    public void CreateApplyAcceptLeaveAndUsages()
    {
        // Each guild command sent with no name answers with its own usage line.
        foreach (string verb in new[] { "guildcreate", "guildjoin", "guildaccept", "guildrefuse" })
        {
            Say("/" + verb);
            Assert.Contains("Usage: /" + verb + " nom", Chat.Log.Last());
        }
        Say("/guild");
        Assert.Contains("Tu n'es dans aucune guilde.", Chat.Log.Last());
        Say("/guildcreate Les Loups", 0.5f);
        Assert.Equal(1, Said("Guilde Les Loups creee. Tu en es le chef."));
        // The guild name is sent in lower case with an encoded space.
        Bob("guild.php", "do=apply&name=les%20loups");
        Say("/guildrefuse Carl", 0.5f);                // any answer brings the applicants, named once
        Say("/guildrefuse Carl", 0.5f);
        Assert.Equal(2, Said("Personne du nom de Carl n'attend de reponse."));
        Assert.Equal(1, Said("Bobby veut rejoindre la guilde. /guildaccept Bobby"));
        Say("/guild");
        // The summary comes in two lines. The guild line is the one before the last, and the
        // applicants line is the last.
        Assert.Contains("Les Loups - chef Alicia - 1 membres", Chat.Log[Chat.Log.Count - 2]);
        Assert.Contains("Candidatures : Bobby (niv 2)", Chat.Log.Last());
        Say("/guildaccept Bobby", 0.5f);
        Assert.Contains("Bobby rejoint la guilde.", Chat.Log.Last());
        Assert.Contains("\"name\":\"Les Loups\"", Bob("guild.php", "do=state"));
        Say("/leaveguild", 0.5f);
        Assert.Contains("Tu as quitte la guilde Les Loups.", Chat.Log.Last());
        Say("/guildjoin Les Loups", 0.5f);
        Say("/guild");
        Assert.Contains("Candidature en attente chez Les Loups.", Chat.Log.Last());
        // Bob refuses Alice's application and leaves the guild, which restores the shared fixture
        // for later tests.
        Bob("guild.php", "do=refuse&name=Alicia");
        Bob("guild.php", "do=leave");

        // Queued before a character is in play, an action waits for one rather than freezing the game.
        int id = RebornSession.charId;
        // With charId set to 0 there is no character in play. The chat command is sent from a pool
        // thread and given 10 s, so a freeze shows as ran being false and does not block the test
        // forever.
        RebornSession.charId = 0;
        bool ran = System.Threading.Tasks.Task.Run(() => Say("/guildcreate Les Ours", 0.5f)).Wait(10000);
        // charId is restored before the assertion so that the queued action can go through in the
        // following wait.
        RebornSession.charId = id;
        Assert.True(ran, "the game froze");
        play.Do("wait 0.5");
        Assert.Equal(1, Said("Guilde Les Ours creee. Tu en es le chef."));
        Say("/leaveguild", 0.5f);
    }
}
