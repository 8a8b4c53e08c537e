/*
 * Logs in through the title screen and drives the character-select and creation screens, then
 * checks the world the game enters. Every test creates its own Play and uses it to click, type,
 * press, wait and read a text dump of the screen. The Login helper fills the account and password
 * fields, submits, and returns that dump. The tests check the text, the scene names, the player's
 * position and facing direction, and the music that is playing.
 */
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

/// Log in, choose a character, create one.
public class LoginTests
{
    /// <summary>
    /// Clicks each field before typing into it, then waits 1.5 s for the server to answer. It
    /// returns the screen dump, so the caller can read the character list or an error message.
    /// </summary>
    static string Login(Play p, string account, string password) =>
        p.Do("click Nom", "type " + account, "click Mot", "type " + password, "press Enter", "wait 1.5", "screen");

    [Fact]
    public void TitleToWorld()
    {
        using var p = new Play();
        Assert.Contains("[Alicia Niveau 3   Guerrier]", Login(p, "alice", "alice123"));
        // Alicia is listed first and is already selected, so her preview is shown before any row
        // is clicked.
        Assert.Contains("image 2_7", p.Do("look CharacterSelect/Body"));
        p.Do("click LOG IN", "wait 1");
        Assert.Equal(new Vector3(28, -25, 0), GameObject.Find("/Player").transform.position);
        Assert.Equal("down", Movement.player_anim_direction);
        Assert.Contains("text Alicia", p.Do("look PlayerName/Text"));
        string music = p.Do("look Music");
        Assert.DoesNotContain("RebornTitleMusic", music);
        // The title music has to stop, and the town track plays by day or the night track
        // otherwise, as GameClock.IsDay decides.
        Assert.Contains("sound " + (GameClock.IsDay ? "town" : "night") + " playing", music);
    }

    [Fact]
    public void TitleRefusesEmptyWrongAndUnreachable()
    {
        using var p = new Play();
        // Submitting with both fields empty gives this message without any request to the server.
        string s = p.Do("press Enter", "screen");
        Assert.Contains("Entre un nom de compte et un mot de passe.", s);
        s = Login(p, "alice", "nope");
        Assert.Contains("Mot de passe incorrect.", s);
        // After a wrong password the connect button is on again, so the player can retry.
        Assert.Contains("[SE CONNECTER] [on]", s);
        UnityWebRequest.ServerOverride = "http://127.0.0.1:5219";
        // The four Backspaces erase "nope" letter by letter before the right password is typed.
        // The only thing that changed is the server the request is sent to.
        s = p.Do("click Mot", "press Backspace", "press Backspace", "press Backspace", "press Backspace", "type alice123", "click SE CONNECTER", "wait 1", "screen");
        Assert.Contains("Connexion impossible", s);
        // A failed connection leaves the game on the Title scene.
        Assert.Contains("scene Title", s);
    }

    [Fact]
    public void ARowSelectsItsPreviewAndADoubleClickEntersItsMap()
    {
        using var p = new Play();
        Login(p, "alice", "alice123");
        Assert.Contains("image 1_7", p.Do("click Aline", "look CharacterSelect/Body"));
        // A single click only changes the preview; half a second later the scene is still
        // CharacterSelect.
        Assert.Contains("scene CharacterSelect", p.Do("wait 0.5", "screen"));
        // Two clicks on the same row count as a double click and enter that character's map.
        p.Do("click Aline", "click Aline", "wait 1");
        Assert.Equal("WaitingRoom", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(new Vector3(0, -2, 0), GameObject.Find("/Player").transform.position);
        Assert.Equal("up", Movement.player_anim_direction);
    }

    [Fact]
    public void CreationRefusesAnEmptyOrTakenNameThenCreatesAndGoesBack()
    {
        using var p = new Play();
        Login(p, "bob", "bob123");
        p.Do("click CREER", "wait 0.3");
        // The first CREER opens the creation form. Clicking it again with no name typed gives the
        // empty-name message.
        Assert.Contains("Entre un nom pour ton personnage.", p.Do("click CREER", "wait 0.5", "screen"));
        Assert.Contains("Ce nom est deja pris.", p.Do("click Nom", "type Alicia", "click CREER", "wait 0.5", "screen"));
        // The name field still holds "Alicia" from the refused attempt, so typing x makes it
        // "Aliciax", and that new character is created at level 1.
        string s = p.Do("click Nom", "type x", "click Homme", "click CREER", "wait 1", "screen");
        Assert.Contains("[Aliciax Niveau 1", s);
        p.Do("click CREER UN", "wait 0.3", "click RETOUR", "wait 0.3");
        Assert.Contains("scene CharacterSelect", p.Do("screen"));
    }
}
