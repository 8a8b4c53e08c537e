/*
 * Checks two toggles on a freshly entered player, each test in its own Play session: C puts the
 * player in a crate, and L holds a lantern. The scene is read back through GameObject.Find paths,
 * sprite names and positions.
 */
using UnityEngine;
using Xunit;

/// The crate and the lantern.
public class CrateLanternTests
{
    static SpriteRenderer Sprite(string path) => GameObject.Find(path).GetComponent<SpriteRenderer>();

    [Fact]
    public void TheCrateHidesTheBodyWalksAtHalfSpeedAndEscapeOrDeathLeavesIt()
    {
        using var play = new Play();
        play.Enter("alice", "alice123");
        play.Do("press C", "wait 0.1");
        Assert.True(Crate.Active);
        Assert.False(Sprite("/Player/Body").enabled);
        Assert.Null(GameObject.Find("/Player/PlayerName"));
        Assert.True(Sprite("/Player/Crate").enabled);
        Assert.Equal("caisse_25", Sprite("/Player/Crate").sprite.name);   // row down, standing
        float x = GameObject.Find("/Player").transform.position.x;
        play.Do("hold Right 1");
        // One second of holding Right must move the crate 1.7 to 2.3 units, about 2, with room for
        // frame timing.
        Assert.InRange(GameObject.Find("/Player").transform.position.x - x, 1.7f, 2.3f);
        Assert.StartsWith("caisse_1", Sprite("/Player/Crate").sprite.name);   // row right: 12..14

        play.Do("press Escape");
        Assert.True(Escape.Eaten);
        play.Do("wait 0.1");
        Assert.False(Crate.Active);
        Assert.True(Sprite("/Player/Body").enabled);
        Assert.False(Sprite("/Player/Crate").enabled);
        Assert.NotNull(GameObject.Find("/Player/PlayerName"));

        play.Do("press C", "wait 0.1");
        // HP 0 is persisted at once. After the wait the player must be dead and out of the crate,
        // and C must no longer open one.
        Globals.currentHP = 0;
        NetSync.instance.PersistNow();
        play.Do("wait 0.5");
        Assert.False(Globals.alive);
        Assert.False(Crate.Active);
        play.Do("press C", "wait 0.1");
        Assert.False(Crate.Active);
    }

    [Fact]
    public void TheLanternIsHeldAheadOnTheFacingSideUntilPutAway()
    {
        using var play = new Play();
        play.Enter("alice", "alice123");
        play.Do("press L", "wait 0.1");
        Transform player = GameObject.Find("/Player").transform;
        GameObject lantern = GameObject.Find("RebornLantern/Lantern(Clone)");
        Assert.True(RebornLantern.IsOn);
        // Facing down, the lantern sits 0.3 below the player. After walking left it moves to 0.42
        // left and 0.1 below.
        Assert.Equal(player.position + new Vector3(0f, -0.3f, 0f), lantern.transform.position);
        play.Do("hold Left 0.3");
        Assert.Equal(player.position + new Vector3(-0.42f, -0.1f, 0f), lantern.transform.position);
        play.Do("press L", "wait 0.1");
        Assert.False(RebornLantern.IsOn);
        Assert.False(lantern.activeSelf);
    }
}
