/*
 * Walks Alicia up to the town's NPCs, the sign, the shop and the inn, and presses Z to talk. The
 * tests read dialog text, prompts and money from the screen and the statics. Other tests drive
 * Dialog, MatchPrompt, Lang.Pick and HideWhenDead directly. Tests that change the language or the
 * alive flag reset them in finally blocks, because these statics are shared with later tests. The
 * Die helper kills the player through the sync so that the world reacts as it would in play.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// Talking in the town: the townspeople, the sign, the shop and the inn.
public class TalkTests
{
    /// <summary>
    /// Setting HP to 0 alone is not enough: PersistNow sends it, and the half-second wait lets the
    /// game mark the player dead.
    /// </summary>
    static void Die(Play play)
    {
        Globals.currentHP = 0;
        NetSync.instance.PersistNow();
        play.Do("wait 0.5");
        Assert.False(Globals.alive);
    }

    [Fact]
    public void TheGuardSpeaksWhenFacedAndTheSignShowsItsPagesCentred()
    {
        using var play = new Play();
        play.Enter("alice", "alice123");
        try
        {
            // Below the guard but facing left: Z opens nothing.
            play.Do("hold Left 1.5", "hold Up 1", "hold Left 0.1", "press Z", "wait 0.3");
            // Being near the guard is not enough: the player must face him.
            Assert.False(Dialog.Open);
            // Facing him: his first French line; the opening Z does not turn the page too.
            play.Do("hold Up 0.1", "press Z", "wait 0.1");
            Assert.Contains("Dialog/Box/Text: Halte !", play.Do("screen"));
            Assert.Equal("garde", NetNpc.TalkingId);
            play.Do("press Escape", "wait 0.1");
            // Escape turns the page just as Z does.
            Assert.Contains("Attention aux insectes au sud.", play.Do("screen"));
            play.Do("press Z", "wait 0.1");
            Assert.False(Dialog.Open);
            // Closing the last page clears TalkingId back to empty.
            Assert.Equal("", NetNpc.TalkingId);
            // F9 goes on to QC.
            play.Do("press F9", "press Z", "wait 0.1");
            Assert.Contains("Wo ! La ville est safe", play.Do("screen"));
            play.Do("press Z", "press Z", "wait 0.1");

            play.Do("hold Right 1.6", "hold Up 1", "press Z", "wait 0.1");
            Assert.Contains("Bienvenue en ville !", play.Do("screen"));
            Assert.Equal("barredialoguebois", GameObject.Find("Dialog/Box").GetComponent<Image>().sprite.name);
            Assert.Equal(TextAlignmentOptions.Center, GameObject.Find("Dialog/Box/Text").GetComponent<TextMeshProUGUI>().alignment);
            play.Do("press Z", "wait 0.1");
            Assert.Contains("Les monstres rodent au sud.", play.Do("screen"));
            play.Do("press Z", "wait 0.1");
            Assert.False(Dialog.Open);
        }
        finally { Globals.language = Language.FR; }
    }

    [Fact]
    public void TheShopListsItemsThenEquipmentAndIsGoneWhileDead()
    {
        using var play = new Play();
        play.Enter("alice", "alice123");
        // The first Z opens the keeper's greeting. The shop list appears only after the next Z.
        play.Do("hold Left 2", "hold Up 2.5", "press Z", "wait 0.1");
        Assert.Contains("Nous avons tout ce que vous", play.Do("screen"));
        Assert.DoesNotContain("BOUTIQUE", play.Do("screen"));
        play.Do("press Z", "wait 0.1");
        string shop = play.Do("screen");
        // Items are listed in order, and equipment comes after all of them.
        Assert.True(shop.IndexOf("Objet n°3") > shop.IndexOf("Objet n°1"));
        Assert.True(shop.IndexOf("Equipement n°1") > shop.IndexOf("Objet n°3"));
        play.Do("press Escape", "wait 0.1");
        Assert.False(MenuShop.Open);
        Assert.DoesNotContain("BOUTIQUE", play.Do("screen"));

        // The keeper's facing decides which way the player must look.
        var keeper = GameObject.Find("/ShopKeeper").GetComponent<ShopKeeper>();
        // Facing left, the keeper no longer matches the way the player looks, so Z opens nothing.
        // His facing is then put back for the rest of the test.
        keeper.facing = ShopKeeper.Way.Left;
        play.Do("press Z", "wait 0.1");
        Assert.False(Dialog.Open || MenuShop.Open);
        keeper.facing = ShopKeeper.Way.Down;

        Die(play);
        // Once dead, the keeper is hidden and Z opens neither the dialog nor the shop.
        Assert.False(keeper.GetComponent<SpriteRenderer>().enabled);
        play.Do("press Z", "wait 0.1");
        Assert.False(Dialog.Open || MenuShop.Open);
    }

    [Fact]
    public void TheInnAsksItsPriceRefusesThePoorAndSendsThePayerToTheInnRested()
    {
        using var play = new Play();
        play.Enter("alice", "alice123");
        play.Do("hold Right 2", "hold Up 2.5", "press Z", "wait 0.1");
        Assert.Contains("C'est seulement 20 Kimas la nuit.\n    \n    [Z] Oui      [Echap] Non", play.Do("screen"));
        play.Do("press Escape", "wait 0.1");
        Assert.False(MatchPrompt.Open);
        // Declining the prompt costs nothing: the balance stays at 120.
        Assert.Equal(120, Globals.kimas);

        Globals.kimas = 5;
        // The second Z accepts the price. With 5 Kimas the player is refused and stays in Town.
        play.Do("press Z", "wait 0.1", "press Z", "wait 0.1");
        Assert.Contains("Vous n'avez pas assez de Kimas.", play.Do("screen"));
        Assert.Equal(5, Globals.kimas);
        Assert.Equal("Town", SceneManager.GetActiveScene().name);
        play.Do("press Z", "wait 0.1");

        Globals.kimas = 120;
        Globals.currentHP = 10;
        Globals.currentMP = 0;
        // HP and MP are lowered and sent to the server first, so the full health afterwards shows
        // that resting restored them.
        NetSync.instance.PersistNow();
        play.Do("wait 0.3", "press Z", "wait 0.1", "press Z", "wait 1");
        Assert.Contains("map Inn at (6, 2.5)", play.Do("state"));
        // 120 minus the 20-Kima night leaves 100.
        Assert.Equal(100, Globals.kimas);
        // The server took the rest: its next rosters keep the full health.
        Assert.Equal(Globals.maxHP, Globals.currentHP);
        Assert.Equal(Globals.maxMP, Globals.currentMP);
    }

    [Fact]
    public void AnNpcAnotherPlayerTalksToStaysPut()
    {
        using var play = new Play();
        play.Enter("alice", "alice123");
        using var http = new HttpClient();
        string[] login = play.Login("bob", "bob123");
        // This raw sync request says Bob is talking to the flaneuse.
        string talk = "{\"uid\":\"" + login[0] + "\",\"token\":\"" + login[1] + "\",\"noCharacter\":3,\"map\":\"Town\",\"x\":30,\"y\":-25,\"dir\":\"left\",\"talking\":\"flaneuse\"}";
        bool going = true;
        // It is sent every 100 ms until the finally block stops the thread.
        var bob = new Thread(() => { while (going) { http.Send(new HttpRequestMessage(HttpMethod.Post, play.Server.Url + "/sync.php") { Content = new StringContent(talk, Encoding.UTF8) }); Thread.Sleep(100); } });
        bob.Start();
        try
        {
            play.Do("wait 0.5");
            Assert.True(NetSync.instance.BusyNpc("flaneuse"));
            Assert.False(NetSync.instance.BusyNpc("garde"));
            // She rests at most 6 s between steps; talked to, she takes none.
            var margot = GameObject.Find("Npc flaneuse").transform;
            Vector3 at = margot.position;
            // Thirteen checks 0.5 s apart cover 6.5 s, longer than her longest rest of 6 s, so any
            // step would have been seen.
            for (int i = 0; i < 13; i++) { play.Do("wait 0.5"); Assert.Equal(at, margot.position); }
        }
        finally { going = false; bob.Join(); }
    }

    [Fact]
    public void LinesFallBackQcToFrAndFrToEn()
    {
        try
        {
            Globals.language = Language.QC;
            // An empty line counts as absent: QC falls back to FR, FR to EN, and EN to FR.
            Assert.Equal("fr", Lang.Pick("en", "fr", ""));
            Assert.Equal("qc", Lang.Pick("en", "fr", "qc"));
            Globals.language = Language.FR;
            Assert.Equal("en", Lang.Pick("en", "", "qc"));
            Globals.language = Language.EN;
            Assert.Equal("fr", Lang.Pick("", "fr", "qc"));
        }
        finally { Globals.language = Language.FR; }
    }

    [Fact]
    public void DialogPagesOnConfirmOrCancelAndFreesThePlayerAfterTheLast()
    {
        using var play = new Play();
        Dialog.Show("un", "deux");
        play.Do("wait 0.05");
        Assert.False(Globals.canMove);
        play.Do("press Escape");
        // Escape turns the page and is marked as eaten, so nothing else acts on that press.
        Assert.True(Escape.Eaten);
        Assert.Contains("Dialog/Box/Text: deux", play.Do("screen"));
        play.Do("press Space");
        Assert.False(Dialog.Open);
        // Space on the last page closes the dialog, sets JustClosed, and lets the player move
        // again.
        Assert.True(Dialog.JustClosed);
        Assert.True(Globals.canMove);
    }

    [Fact]
    public void PromptRunsOnlyTheLastYesAndNoOrEscapeDeclines()
    {
        using var play = new Play();
        int first = 0, second = 0;
        MatchPrompt.Ask("?", () => first++);
        // N declines the first prompt without running its action.
        play.Do("press N");
        MatchPrompt.Ask("?", () => first++);
        play.Do("press Escape");
        Assert.True(Escape.Eaten);
        Assert.False(MatchPrompt.Open);
        MatchPrompt.Ask("?", () => first++);
        MatchPrompt.Ask("?", () => second++);
        // Two prompts asked in a row: Z runs only the second one's action and closes the prompt.
        play.Do("press Z");
        Assert.Equal(0, first);
        Assert.Equal(1, second);
        Assert.False(MatchPrompt.Open);
    }

    [Fact]
    public void HiddenWhileDeadShowsAgainOnlyWhatWasShowing()
    {
        using var play = new Play();
        var go = new GameObject("Keeper");
        var on = go.AddComponent<SpriteRenderer>();
        var off = new GameObject("Off").AddComponent<SpriteRenderer>();
        off.transform.SetParent(go.transform, false);
        // This child renderer starts off, so it must stay off when the owner comes back to life.
        off.enabled = false;
        go.AddComponent<HideWhenDead>();
        try
        {
            Globals.alive = false;
            play.Do("wait 0.05");
            Assert.False(on.enabled);
            Globals.alive = true;
            play.Do("wait 0.05");
            Assert.True(on.enabled);
            // Only the renderer that was on before the death is turned back on.
            Assert.False(off.enabled);
        }
        finally { Globals.alive = true; }
    }
}
