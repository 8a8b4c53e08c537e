/*
 * Logs a client into the waiting room and checks the team rosters and the ready corners as shown
 * on screen. Each test starts from EnterRoom and moves the character into or out of a side's zone
 * by holding arrow keys. Each position depends on the one before, so the order of the held keys
 * matters. The first test also checks, through a second client's Sync reply, what team the server
 * gives Aline.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class WaitingRoomTests
{
    /// Alice with her waiting-room character, Aline, at (0, -2).
    static Play EnterRoom()
    {
        var play = new Play();
        // The fixed waits let the login answer and the room load arrive before the first screen
        // read.
        play.Do("click Nom", "type alice", "click Mot", "type alice123", "press Enter", "wait 2", "click Aline", "click LOG IN", "wait 1.5");
        return play;
    }

    [Fact]
    public void TheRosterListsEachSideAndThoseOnNone()
    {
        using var play = EnterRoom();
        var bob = new OtherClient(play, "bob", "bob123");
        bob.Sync(-5f, 2f, map: "WaitingRoom", team: (int)TeamZone.Side.Blue);
        // Until polls the screen, so the reads below only run once Bob's sync has reached this
        // client, where he is listed as Bobby.
        OtherPlayersTests.Until(play, () => play.Do("screen").Contains("Bleu\n    1 joueur\n    \n    Bobby"));
        string s = play.Do("screen");
        // A count of one reads joueur, while zero on the red side below reads joueurs.
        Assert.Contains("WaitingRoomUI/Left/Text: Bleu\n    1 joueur\n    \n    Bobby\n    \n    Sans équipe\n    1 joueur\n    \n    Aline", s);
        Assert.Contains("WaitingRoomUI/Right/Text: Rouge\n    0 joueurs", s);

        // Into the red zone: Rouge on this screen and on Bob's (the team his roster gives Aline).
        play.Do("hold Right 1.25", "hold Up 1", "wait 0.3");
        s = play.Do("screen");
        Assert.Contains("WaitingRoomUI/Right/Text: Rouge\n    1 joueur\n    \n    Aline", s);
        Assert.DoesNotContain("Sans équipe", s);
        // Each Sync call sends Bob's own place and team again, and its reply carries Aline's team
        // as players[0].
        Assert.Equal((int)TeamZone.Side.Red, bob.Sync(-5f, 2f, map: "WaitingRoom", team: (int)TeamZone.Side.Blue).players[0].team);

        // One second back down leaves the red zone, and both views drop her to Side.None.
        play.Do("hold Down 1", "wait 0.3");
        Assert.Contains("Sans équipe\n    1 joueur\n    \n    Aline", play.Do("screen"));
        Assert.Equal((int)TeamZone.Side.None, bob.Sync(-5f, 2f, map: "WaitingRoom", team: (int)TeamZone.Side.Blue).players[0].team);
    }

    [Fact]
    public void TheCornersCountASideDownOnceSomeoneStandsOnItAndHideInPlayAndOffTheMap()
    {
        using var play = EnterRoom();
        string s = play.Do("screen");
        Assert.Contains("CTFReadyHUD/Left/Text: <color=#4C80F2>Bleu</color>\n    <color=#D35F5F>X</color> Pas pret", s);
        Assert.Contains("CTFReadyHUD/Right/Text: <color=#D94040>Rouge</color>\n    <color=#D35F5F>X</color> Pas pret", s);

        play.Do("hold Right 1.25", "hold Up 1", "wait 1.2");
        s = play.Do("screen");
        Assert.Contains("Bleu</color>\n    <color=#D35F5F>X</color> Pas pret", s);
        // The countdown is matched as 9 or 10 because the time since the zone was entered is not
        // exact, and two more seconds bring it to 7 or 8.
        Assert.Matches(@"Rouge</color>\n    <color=#5FD35F>V</color> Pret \((9|10)\)", s);
        play.Do("wait 2");
        Assert.Matches(@"Rouge</color>\n    <color=#5FD35F>V</color> Pret \((7|8)\)", play.Do("screen"));

        // The match under way (its state held, the polling stopped): the corners hide, the rosters stay.
        Object.Destroy(Object.FindFirstObjectByType<CTFMatch>().gameObject);
        // The short waits let a frame pass, so the destroy takes effect before State is set and
        // before the screen is read.
        play.Do("wait 0.05");
        CTFMatch.State = new CTFState { state = "playing" };
        play.Do("wait 0.05");
        s = play.Do("screen");
        Assert.DoesNotContain("CTFReadyHUD", s);
        Assert.Contains("WaitingRoomUI/Right/Text: Rouge", s);

        // Once Town is loaded, neither UI component is found among the scene's active objects.
        SceneManager.LoadScene(Scenes.Town);
        play.Do("wait 0.1");
        Assert.Null(Object.FindFirstObjectByType<WaitingRoomUI>());
        Assert.Null(Object.FindFirstObjectByType<CTFReadyHUD>());
    }
}
